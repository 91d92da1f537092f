/*
 * Gives the driver user type its numeric value of one.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Enums
{
    public enum UserTypeEnum
    {
        Driver = 1
    }
}
