/*
 * Lists the job list sort choices: collected, order or pick-up date, or postal number, each with a
 * direction.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Enums
{
    public enum SortOrderEnum
    {
        CollectedDateDescending,
        CollectedDateAscending,
        OrderDateDescending,
        OrderDateAscending,
        PickUpDateDescending,
        PickUpDateAscending,
        PostalNumberAscending,
        PostalNumberDescending
    }
}
