/*
 * Product record holding its IDs, name, company, creator, creation and estimated release dates,
 * description and website. DateReleased alone is nullable, so it can be absent while the estimated
 * date always holds a value.
 */
using System;

namespace SelmeTix.WebFrontend.Models
{
    public class ProductInfo
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public int CompanyID { get; set; }
        public int CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime EstimatedReleaseDate { get; set; }
        public DateTime? DateReleased { get; set; }
        public string Description { get; set; }
        public string Website { get; set; }
        public string CompanyName { get; set; }
    }
}
