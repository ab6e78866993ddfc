/*
 * A plain data holder that pairs a region name with its Ajax and API region codes.
 */
namespace VALNOTRA.Ajax.Supplier.AjaxComm
{
    public class RegionMappingEntity
    {
        public string Name { get; set; }
        public string AjaxRegionCode { get; set; }
        public string ApiRegionCode { get; set; }        
    }   
}
