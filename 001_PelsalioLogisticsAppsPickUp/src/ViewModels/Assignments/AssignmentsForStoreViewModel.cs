/*
 * Loads and shows the assignments of one store, grouped by order date, and lets the user close the
 * current assignment. Shell navigation supplies Id, StoreNo and Comment. OnLoadItems fetches the
 * store's assignments through the assignment service, adds any not yet stored through
 * App.Database, and hands them to GroupAssignments, which fills AssignmentGroups. CurrentState
 * switches the loading layout on and off. When the store has no assignments, or once a pickup is
 * confirmed or cancelled, the assignment Id is deleted and navigation goes back to the open
 * assignments page.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Pelsalio.Logistics.Apps.PickUp.Views;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// Shell copies query parameters named Id, StoreNo and Comment into the properties of the same
    /// names.
    /// </summary>
    [QueryProperty(nameof(Id), nameof(Id))]
    [QueryProperty(nameof(StoreNo), nameof(StoreNo))]
    [QueryProperty(nameof(Comment), nameof(Comment))]
    public class AssignmentsForStoreViewModel : BaseViewModel
    {
        #region Private Variables

        private string _id;
        private string _storeNo;
        private string _comment;

        private ObservableRangeCollection<AssignmentGroupViewModel> _assignmentGroups;
        private LayoutState _currentState;

        /// <summary>
        /// Resolved from DependencyService on every access rather than kept in a field.
        /// </summary>
        private IAssignmentService _assignmentService => DependencyService.Get<IAssignmentService>();

        #endregion Private Variables

        #region ICommand

        public ICommand LoadItemsCommand { get; }
        public ICommand PickupTapped { get; }


        #endregion ICommand

        /// <summary>
        /// Id, StoreNo and Comment use plain setters, so setting them does not notify the view.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string StoreNo
        {
            get { return _storeNo; }
            set { _storeNo = value; }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public ObservableRangeCollection<AssignmentGroupViewModel> AssignmentGroups
        {
            get { return _assignmentGroups; }
            set { SetProperty(ref _assignmentGroups, value); }
        }

        public LayoutState CurrentState
        {
            get { return _currentState; }
            set { SetProperty(ref _currentState, value); }
        }

        public AssignmentsForStoreViewModel()
        {
            AssignmentGroups = new ObservableRangeCollection<AssignmentGroupViewModel>();
            // Both commands report that they cannot execute while IsBusy is true, and OnLoadItems
            // keeps it true for its whole run.
            LoadItemsCommand = new AsyncCommand(OnLoadItems, () => !IsBusy);
            PickupTapped = new AsyncCommand<string>(OnPickupTapped, () => !IsBusy);
        }

        #region Methods

        /// <summary>
        /// The tapped argument goes to UpdateAssignmentAsync together with Id and Comment. The
        /// returned assignment is completed before the record is deleted. Id is deleted in both
        /// branches.
        /// </summary>
        private async Task OnPickupTapped(string arg)
        {
            // Ask the user if the Assignment should be completed.
            var result = await Application.Current.MainPage.Navigation.ShowPopupAsync(
                new ConfirmPopup(new LocalizedString(() => AppResources.CompleteAssignmentText).Localized,
                    new LocalizedString(() => AppResources.DoYouWantToCompleteTheAssignmentText).Localized,
                    new LocalizedString(() => AppResources.ConfirmText).Localized,
                    new LocalizedString(() => AppResources.CancelText).Localized, ""));


            // If confirmed, the current Assignment and the additional assignments should be handled as complete.
            if (result)
            {
                // Update the current Assignment to be complete.
                Assignment assignment = await _assignmentService.UpdateAssignmentAsync(Id, arg, Comment);

                // Complete the Assignment.
                await _assignmentService.CompleteAssignment(assignment);

                // Delete the Assignment from the SQLite database.
                await _assignmentService.DeleteAssignmentAsync(Id);
            }
            else
            {
                // If canceled, only the current Assignment should be deleted.
                await _assignmentService.DeleteAssignmentAsync(Id);
            }

            // The triple-slash prefix makes this an absolute Shell route, so navigation replaces
            // the current stack instead of pushing onto it.
            await Shell.Current.GoToAsync($"///{nameof(OpenAssignmentsPage)}");
        }

        private async Task OnLoadItems()
        {
            // Set before the try block, so the commands' can-execute checks already see the busy
            // flag while the fetch is awaited.
            IsBusy = true;

            try
            {
                CurrentState = LayoutState.Loading;

                var assignments = await _assignmentService.GetAssignmentsForStoreAsync(StoreNo);

                if (!assignments.Any())
                {
                    // Show no other assignments message on screen.
                    await Application.Current.MainPage.Navigation.ShowPopupAsync(
                        new ConfirmPopup(
                            new LocalizedString(() => AppResources.NoOtherAssignmentsText).Localized,
                            new LocalizedString(() => AppResources.ThereAreNoOtherAssignmentsForThisPickUpLocationText).Localized,
                            new LocalizedString(() => AppResources.OKText).Localized, "", ""));

                    // With nothing else to pick up at this store, the current assignment is
                    // removed as well.
                    await _assignmentService.DeleteAssignmentAsync(Id);

                    await Shell.Current.GoToAsync($"///{nameof(OpenAssignmentsPage)}");

                    // The return skips the final resets below, so they are made here.
                    CurrentState = LayoutState.None;
                    IsBusy = false;
                    return;
                }

                // Add missing assignments to db
                foreach (var assignment in assignments)
                {
                    // Only assignments for which this lookup returns null are added to the
                    // database. The false argument is passed through unchanged.
                    var dbAssignment = await _assignmentService.GetAssignmentAsync(assignment.Id, false);
                    if (dbAssignment == null)
                        await App.Database.AddAssignmentAsync(assignment);
                }

                // Hide the loading state when assignments are already on screen.
                if (AssignmentGroups.Any())
                {
                    CurrentState = LayoutState.None;
                }

                await GroupAssignments(assignments);
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center Crashes, and the user sees a generic
                // error notification. The list keeps whatever groups it held before.
                Crashes.TrackError(ex);

                // Show error message on screen.
                await ErrorNotification.ShowAsync("");
            }

            // This runs after both success and a caught error, so the screen always leaves the
            // loading state; the early return above does the same.
            CurrentState = LayoutState.None;

            IsBusy = false;
        }

        internal async Task GroupAssignments(IEnumerable<Assignment> assignments)
        {
            var date = AppResources.OrderDateText;
            // Sorting comes first and the cap applies to assignments, not groups. For example,
            // with a cap of 3, two orders on one day and two on the previous day yield a group of
            // two for the newer day and a group of one for the older day. GroupBy keeps the order
            // in which keys first appear, so the groups stay newest first.
            var groupedAssignments = assignments.OrderByDescending(a => a.OrderDate).Take(Settings.MaxAssignments).GroupBy(a => a.OrderDate.ToString("dd.MM.yyyy"));
            var tempAssignmentGroups = new List<AssignmentGroupViewModel>();

            foreach (var group in groupedAssignments)
            {
                var assignmentGroup = new List<AssignmentItemViewModel>();
                foreach (var assignment in group)
                {
                    var assignmentViewModel = AssignmentsViewModel.MapAssignmentToViewModel(assignment);
                    assignmentGroup.Add(assignmentViewModel);
                }

                // Each group header is the localized order date label, a colon, and the day
                // formatted as dd.MM.yyyy.
                tempAssignmentGroups.Add(new AssignmentGroupViewModel($"{date}: {group.Key}", assignmentGroup));
            }

            // Both branches clear the list, and only the second refills it. Both are queued on the
            // main thread because the collection is bound to the view. Because they are queued,
            // this method can return before the collection has changed.
            if (!AssignmentGroups.Any() && !tempAssignmentGroups.Any())
            {
                Device.BeginInvokeOnMainThread(() => { AssignmentGroups.Clear(); });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AssignmentGroups.Clear();
                    AssignmentGroups.AddRange(tempAssignmentGroups);
                });
            }

            // The method has no other await, so this keeps it asynchronous without doing any
            // further work.
            await Task.CompletedTask;
        }

        #endregion Methods
    }
}
