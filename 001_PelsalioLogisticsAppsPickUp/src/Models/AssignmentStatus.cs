/*
 * Names the numeric Assignment.Status value that marks a job complete.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public static class AssignmentStatus
    {
        public const int Complete = 2;
    }
}
