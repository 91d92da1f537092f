/*
 * Holds one question together with its answer.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public class QA
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
