/*
 * Holds one job both as a row of the local SQLite table and as the object read from the API. Id is
 * the table's primary key, so each job is stored as a single row.
 */
using SQLite;

using System;
using System.Collections.Generic;

namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    /// <summary>
    /// A pick-up job. The barcodes are stored in their own table and are not a column here.
    /// </summary>
    public class Assignment
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int Status { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime? PlannedPickupDate { get; set; }
        public DateTime? PickupDate { get; set; }
        public string StoreName { get; set; }
        public string StoreNo { get; set; }
        public string Address { get; set; }
        public string PostalNo { get; set; }
        public string PostalAddress { get; set; }
        public int NumberOfBins { get; set; }
        public int NumberOfBinsScanned { get; set; }
        public int NumberOfBagsWithoutBarcode { get; set; }
        public string Comment { get; set; }
        public string OrderInfo { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Ignore keeps the list out of the table; it starts empty rather than null, so barcodes
        /// can be added right after construction.
        /// </summary>
        [Ignore]
        public IList<Barcode> Barcodes { get; set; } = new List<Barcode>();
    }
}
