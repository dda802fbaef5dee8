/*
 * Pairs an item name with a brand picture string, both plain settable properties.
 */
namespace wxWebAPI.Models
{
    public class CarsInfo
    {
        public string itemname { get; set; }
        public string brandpicture { get; set; }
    }
}
