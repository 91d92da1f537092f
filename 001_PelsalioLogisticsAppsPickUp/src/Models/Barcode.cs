/*
 * Stores one scan as a local SQLite row, keyed by a Guid and linked to its job through
 * AssignmentId.
 */
using SQLite;

using System;
using System.Globalization;

namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public class Barcode
    {
        [PrimaryKey]
        public Guid LocalId { get; set; }
        public string AssignmentId { get; set; }
        public string StoreName { get; set; }
        public string BarCode { get; set; }
        public string ScanType { get; set; }
        public string TimeStampScanned { get; set; }
        public SentToServerStatus SentToServerStatus { get; set; }

        /// <summary>
        /// Parsed on each read with the invariant culture; text that does not parse gives
        /// DateTime.MinValue instead of an error.
        /// </summary>
        [Ignore]
        public DateTime TimeStampScannedDate => DateTime.TryParse(TimeStampScanned, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : default;
    }
}
