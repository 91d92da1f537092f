namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Enums
{
    /// <summary>
    /// The job list tabs. Assigned, Collected and Open are the job statuses the server knows;
    /// Future is a tab only and is asked of the server as Assigned.
    /// </summary>
    public enum TabAssignmentStatusEnum
    {
        Assigned = 1,
        Collected = 2,
        Open = 3,
        Future = 4
    }
}
