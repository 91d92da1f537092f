/*
 * Holds one assignment row's display data: its Id, name, address, a flag for whether it has a
 * comment, icon and color, bin counts, and a pickup date that may be null.
 */
using System;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    public class AssignmentItemViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostalNo { get; set; }
        public string PostalAddress { get; set; }
        public bool HasComment { get; set; }
        public string GlypIcon { get; set; }
        public Color IconColor { get; set; }
        public int NumberOfBins { get; set; }
        public int NumberOfBinsScanned { get; set; }
        public DateTime? PickupDate { get; set; }
    }
}
