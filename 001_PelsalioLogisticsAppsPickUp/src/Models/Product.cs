/*
 * Describes a product and the prefix and length of its barcodes.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public class Product
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string BarcodePrefix { get; set; }
        public int BarcodeLength { get; set; }
    }
}
