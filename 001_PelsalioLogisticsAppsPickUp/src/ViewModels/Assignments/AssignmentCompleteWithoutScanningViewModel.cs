/*
 * Completes an assignment from a page where nothing has to be scanned, with an optional comment.
 * AppearingCommand must run first, because it loads the assignment into _assignment, copies its
 * comment and sets the title. The complete command reads _assignment, so it depends on that
 * earlier load. If the assignment has no scanned bins and no bags without barcode, the user must
 * confirm in a popup before anything happens. The assignment service is then asked whether to move
 * the assignment instead. Only if it returns false is the comment stored, the assignment completed
 * and navigation sent two levels back.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// Shell navigation fills AssignmentId from the query parameter of the same name before the
    /// page appears.
    /// </summary>
    [QueryProperty(nameof(AssignmentId), nameof(AssignmentId))]
    public class AssignmentCompleteWithoutScanningViewModel : BaseViewModel
    {
        #region Properties and Backing Fields

        private IAssignmentService _assignmentService => DependencyService.Get<IAssignmentService>(DependencyFetchTarget.GlobalInstance);

        public ICommand AppearingCommand { get; }
        public ICommand CompleteAssignmentWithoutScanningCommand { get; }

        private string _assignmentId;
        /// <summary>
        /// Gets or sets the id of the assignment that should be completed without scanning.
        /// </summary>
        public string AssignmentId
        {
            get => _assignmentId;
            set => SetProperty(ref _assignmentId, value);
        }

        private string _comment;
        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        /// <summary>
        /// Loaded by OnAppearingCommand and reused by the complete command, so that command needs
        /// the page to have appeared first.
        /// </summary>
        private Assignment _assignment;

        #endregion

        #region Constructors

        public AssignmentCompleteWithoutScanningViewModel()
        {
            AppearingCommand = new AsyncCommand(OnAppearingCommand);
            CompleteAssignmentWithoutScanningCommand = new AsyncCommand(OnCompleteAssignmentWithoutScanningCommand);
        }

        #endregion

        #region Helper Methods

        private async Task OnAppearingCommand()
        {
            _assignment = await _assignmentService.GetAssignmentAsync(AssignmentId, false);
            Comment = _assignment.Comment;
            // A count above zero in either field gives the normal title; both at zero gives the
            // title for completing without bags.
            if (_assignment.NumberOfBagsWithoutBarcode > 0 || _assignment.NumberOfBinsScanned > 0)
            {
                Title = new LocalizedString(() => AppResources.CompleteAssignmentText).Localized;
            } 
            else
            {
                Title = new LocalizedString(() => AppResources.CompleteAssignmentWithoutBagsText).Localized;
            }           
        }

        private async Task OnCompleteAssignmentWithoutScanningCommand()
        {
            IsBusy = true;
            try
            {
                // Stays true when there is something to complete, so the popup is only shown for
                // an empty assignment.
                bool complete = true;

                if(_assignment.NumberOfBagsWithoutBarcode == 0 && _assignment.NumberOfBinsScanned == 0)
                {
                    // The popup returns true only when the user confirms; cancelling leaves
                    // complete false and nothing more happens.
                    complete = await Application.Current.MainPage.Navigation.ShowPopupAsync<bool>(new ConfirmPopup(
                     new LocalizedString(() => AppResources.ConfirmCompletionText).Localized,
                     new LocalizedString(() => AppResources.DoYouWantToCompleteTheAssignmentWithoutBagsText).Localized,
                     new LocalizedString(() => AppResources.ConfirmText).Localized,
                     new LocalizedString(() => AppResources.CancelText).Localized,
                     ""));
                }

                if (complete)
                {
                    // The edited comment is passed along with the assignment id and store number,
                    // so the move path gets the text the user typed.
                    var moved = await _assignmentService.PromptForMoveAsync(_assignment.Id, _assignment.StoreNo, Comment, "../..", true);

                    if (moved)
                    {
                        // When PromptForMoveAsync reports true, the assignment is not completed
                        // and no navigation is done here.
                        return;
                    }

                    // The comment is copied into the assignment just before completion, so
                    // CompleteAssignment receives the edited text.
                    _assignment.Comment = Comment;
                    await _assignmentService.CompleteAssignment(_assignment);
                    await Shell.Current.GoToAsync("../..");
                }
            }
            catch (Exception exc)
            {
                // Errors from the popup, the move prompt, completion or navigation end up here and
                // are shown with their message.
                Crashes.TrackError(exc);
                await ErrorNotification.ShowAsync(exc.Message);
            }
            // Reached after a normal completion, after cancelling, and after a caught error, so
            // the busy state clears in each of those cases.
            IsBusy = false;
        }

        #endregion
    }
}
