/*
 * Holds a transporter's id and display name.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public class Transporter
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
