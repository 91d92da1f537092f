using System;

namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    /// <summary>
    /// When an API method was last run.
    /// </summary>
    public class ApiExecution
    {
        public string Method { get; set; }
        public DateTimeOffset LastRun { get; set; }
    }
}
