using System;

namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    /// <summary>
    /// A range of bag numbers that may be scanned more than once while the period lasts.
    /// </summary>
    public class BarcodeRule
    {
        public string BarcodePrefix { get; set; }
        public int BarcodeLength { get; set; }
        public int StartBagnumber { get; set; }
        public int EndBagnumber { get; set; }
        public DateTime StartPeriod { get; set; }
        public DateTime EndPeriod { get; set; }
    }
}
