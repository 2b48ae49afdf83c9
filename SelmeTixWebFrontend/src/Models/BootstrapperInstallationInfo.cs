/*
 * Holds the URL that WebClientProducts downloads the installation bootstrapper from.
 */
namespace SelmeTix.WebFrontend.Models
{
    public class BootstrapperInstallationInfo
    {
        public string Url { get; set; }
    }
}
