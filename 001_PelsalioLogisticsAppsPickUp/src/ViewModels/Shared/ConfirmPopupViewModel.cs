/*
 * Holds the title, message and three button captions that a confirmation popup binds to, all set
 * once by the constructor through SetProperty. Because it derives from BaseViewModel, creating one
 * also makes it the active connectivity listener in place of the previous view model.
 */
namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared
{
    public class ConfirmPopupViewModel : BaseViewModel
    {
        private string _message;
        private string _confirmButtonText;
        private string _cancelButtonText;
        private string _deleteButtonText;

        public string Message { get { return _message; } set { SetProperty(ref _message, value); } }
        public string ConfirmButtonText { get { return _confirmButtonText; } set { SetProperty(ref _confirmButtonText, value); } }
        public string CancelButtonText { get { return _cancelButtonText; } set { SetProperty(ref _cancelButtonText, value); } }
        public string DeleteButtonText { get { return _deleteButtonText; } set { SetProperty(ref _deleteButtonText, value); } }

        public ConfirmPopupViewModel(string title, string message, string confirmButtonText, string cancelButtonText, string deleteButtonText)
        {
            Title = title;
            Message = message;
            ConfirmButtonText = confirmButtonText;
            CancelButtonText = cancelButtonText;
            DeleteButtonText = deleteButtonText;
        }
    }
}
