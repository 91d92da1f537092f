/*
 * Names the user-transporter status value zero as unassigned.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Enums
{
    public enum UserTransporterStatusTypeEnum
    {
        Unassigned = 0
    }
}
