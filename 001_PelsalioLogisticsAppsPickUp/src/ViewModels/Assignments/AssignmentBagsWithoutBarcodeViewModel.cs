/*
 * Lets a user record how many bags without a barcode belong to an assignment, with a comment,
 * after Shell navigation supplies the assignment id in the query string. The add command validates
 * the count and re-runs comment validation, shows a confirmation popup quoting the entered number,
 * and only on confirmation calls the assignment service and navigates back. Failures from the
 * popup, the service or navigation are sent to crash tracking and shown as a generic error.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;

using Microsoft.AppCenter.Crashes;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// Shell copies the AssignmentId query parameter of the route into the AssignmentId property
    /// when this page is navigated to.
    /// </summary>
    [QueryProperty(nameof(AssignmentId), nameof(AssignmentId))]
    public class AssignmentBagsWithoutBarcodeViewModel : BaseViewModel
    {
        #region Fields
        private string _assignmentId;
        private string _numberOfBagsWithoutBarcode;
        private bool _numberOfBagsWithoutBarcodeValid;
        private string _comment;
        private bool _commentValid;
        #endregion

        #region Services
        private IAssignmentService _assignmentService => DependencyService.Get<IAssignmentService>();
        #endregion

        #region Properties
        public ICommand ForceNumberOfBagsWithoutBarcodeCommand { get; }

        /// <summary>
        /// Settable from outside; while null, the ?. call in IsAddBagsWithoutBarcodeValid skips it
        /// and CommentValid stays true.
        /// </summary>
        public ICommand ForceCommentValidateCommand { get; set; }

        public ICommand AddBagsWithoutBarcodeCommand { get; }

        public string AssignmentId
        {
            get { return _assignmentId; }
            set { SetProperty(ref _assignmentId, value); }
        }

        public string NumberOfBagsWithoutBarcode
        {
            get { return _numberOfBagsWithoutBarcode; }
            set { SetProperty(ref _numberOfBagsWithoutBarcode, value); }
        }

        public bool NumberOfBagsWithoutBarcodeValid
        {
            get { return _numberOfBagsWithoutBarcodeValid; }
            set { SetProperty(ref _numberOfBagsWithoutBarcodeValid, value); }
        }

        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }

        public bool CommentValid
        {
            get { return _commentValid; }
            set { SetProperty(ref _commentValid, value); }
        }
        #endregion

        public AssignmentBagsWithoutBarcodeViewModel()
        {
            // allowsMultipleExecutions false keeps a second tap from starting another add while
            // one is still running.
            AddBagsWithoutBarcodeCommand = new AsyncCommand(OnAddBagsWithoutBarcodeCommand, allowsMultipleExecutions: false);
            NumberOfBagsWithoutBarcodeValid = true;
        }

        private async Task OnAddBagsWithoutBarcodeCommand()
        {
            if (!IsAddBagsWithoutBarcodeValid())
            {
                return;
            }

            IsBusy = true;
            try
            {
                if (await Application.Current.MainPage.Navigation.ShowPopupAsync(new ConfirmPopup(new LocalizedString(() => AppResources.ConfirmNumberOfBagsText).Localized, string.Format(new LocalizedString(() => AppResources.YouHaveEnteredNumberOfBagsText).Localized, NumberOfBagsWithoutBarcode), new LocalizedString(() => AppResources.ConfirmText).Localized, new LocalizedString(() => AppResources.CancelText).Localized)))
                {
                    // The count already passed the 1 to 99 check before the popup, so int.Parse
                    // gets text that parses, for example "12" becomes 12.
                    await _assignmentService.AddBagsWithoutBarcodeAsync(AssignmentId, int.Parse(NumberOfBagsWithoutBarcode), Comment);
                    // ".." goes back one level in Shell navigation after a successful save; on
                    // Cancel nothing is sent and the page stays open.
                    await Shell.Current.GoToAsync("..");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await ErrorNotification.ShowAsync(AppResources.OperationFailedText);
            }
            // Reached after success, cancel or a caught exception, because the catch swallows the
            // error, so the busy state is cleared in each case.
            IsBusy = false;
        }

        private bool IsAddBagsWithoutBarcodeValid()
        {
            NumberOfBagsWithoutBarcodeValid = true;
            // A failed parse leaves the out value at 0, so "abc" or an empty field is invalid just
            // like "0"; "100" fails the upper bound and "5" passes.
            int.TryParse(NumberOfBagsWithoutBarcode, out int numberOfBagsWithoutBarcode);
            if(numberOfBagsWithoutBarcode <= 0 || numberOfBagsWithoutBarcode > 99)
            {
                NumberOfBagsWithoutBarcodeValid = false;
            }
            
            CommentValid = true;

            ForceNumberOfBagsWithoutBarcodeCommand?.Execute(null);
            ForceCommentValidateCommand?.Execute(null);

            // True only when the count is in range and CommentValid is still true after the forced
            // comment validation.
            return NumberOfBagsWithoutBarcodeValid && CommentValid;
        }
    }
}
