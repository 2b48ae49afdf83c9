/*
 * A product feature's internal name paired with its display name.
 */
namespace SelmeTix.WebFrontend
{
    public class ProductFeature
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
