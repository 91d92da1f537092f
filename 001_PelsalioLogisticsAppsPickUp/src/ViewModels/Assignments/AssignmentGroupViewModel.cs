/*
 * A named list of assignment items, used as one group of rows. The base constructor copies the
 * given items into the list.
 */
using System.Collections.Generic;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    public class AssignmentGroupViewModel : List<AssignmentItemViewModel>
    {
        public string Name { get; set; }

        public AssignmentGroupViewModel(string name, List<AssignmentItemViewModel> assignments)
            : base(assignments)
        {
            Name = name;
        }
    }
}
