using Pelsalio.Logistics.Apps.PickUp.Models;

using Newtonsoft.Json;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Extensions
{
    public static class AssignmentExtensions
    {
        /// <summary>
        /// A deep copy of the job, so barcodes can be removed from the copy only.
        /// </summary>
        public static Assignment Clone(this Assignment assignment)
        {
            return JsonConvert.DeserializeObject<Assignment>(JsonConvert.SerializeObject(assignment));
        }
    }
}
