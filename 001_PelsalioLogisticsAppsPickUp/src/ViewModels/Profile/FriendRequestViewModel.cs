/*
 * Lets a user send a friend request to a transporter chosen by name. Loading fetches the current
 * user and all transporters, fills the name list and preselects the transporter named by the
 * user's first link with Status 1. Sending validates the selection, maps the chosen name back to
 * an id and calls the user service with the loaded user's id. The loaded user and transporter list
 * are kept in private fields that the send step reads.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Transporters;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile
{
    public class FriendRequestViewModel : BaseViewModel
    {
        private IEnumerable<Transporter> _internalTransporters;

        private User _internalUser;

        private ITransporterService _transporterService => DependencyService.Get<ITransporterService>();

        private IUserService _userService =>  DependencyService.Get<IUserService>();

        /// <summary>
        /// Maps the displayed name back to an id using the first transporter with that name, so
        /// duplicate names resolve to the earliest entry; the result is null when no name matches.
        /// </summary>
        public string SelectedTransporterId => _internalTransporters.FirstOrDefault(r => r.Name == _selectedTransporter)?.Id; 

        public string SelectedTransporter
        {
            get => _selectedTransporter;
            set => SetProperty(ref _selectedTransporter, value);
        }

        private string _selectedTransporter;
        public bool SelectedTransporterValid
        {
            get => _selectedTransporterValid;
            set => SetProperty(ref _selectedTransporterValid, value);
        }

        private bool _selectedTransporterValid;
        public ObservableCollection<string> Transporters
        {
            get => _transporters;
            set => SetProperty(ref _transporters, value);
        }

        private ObservableCollection<string> _transporters;
        public ICommand LoadFriendRequestCommand { get; }

        public ICommand SendFriendRequestCommand { get; }

        public ICommand ForceSelectedTransporterValidateCommand { get; set; }

        public FriendRequestViewModel()
        {
            Transporters = new ObservableCollection<string>();

            LoadFriendRequestCommand = new AsyncCommand(OnLoadFriendRequest);
            SendFriendRequestCommand = new AsyncCommand(OnSendFriendRequestCommand);

            SelectedTransporterValid = true;
        }

        private async Task OnSendFriendRequestCommand()
        {
            if (!IsValid())
            {
                return;
            }

            IsBusy = true;

            // _internalUser is set only by loading; before loading, or after GetAsync returned
            // null, nothing is sent.
            var isRequestSent = _internalUser != null && await _userService.SendFriendRequestAsync(_internalUser.UserId, SelectedTransporterId);

            if (isRequestSent)
            {
                await Shell.Current.GoToAsync($"ModalPage?ModalType={ModalTypeEnum.FriendRequest}");
            }
            
            IsBusy = false;
        }

        /// <summary>
        /// The IsBusy check makes a second load that starts while one is running return at once.
        /// </summary>
        private async Task OnLoadFriendRequest()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            _internalUser = await _userService.GetAsync();
           
            _internalTransporters = await _transporterService.GetAllAsync();

            // The list is cleared first, so a second completed load lists each transporter once.
            Transporters.Clear();
            foreach (var transporter in _internalTransporters)
            {
                Transporters.Add(transporter.Name);
            }

            // Example: transporters {a, North} and {b, South}, with a user link to b whose Status
            // is 1, select South, and SelectedTransporterId then yields b; with no such link or no
            // matching id the selection becomes null.
            SelectedTransporter = _internalTransporters.FirstOrDefault(tx => tx.Id == (_internalUser?.Transporters?.FirstOrDefault(t => t.Status == 1)?.TransporterId ?? ""))?.Name;

            IsBusy = false;
        }

        /// <summary>
        /// A null force command is skipped, and the flag from the constructor or from the last
        /// validation decides.
        /// </summary>
        private bool IsValid()
        {
            ForceSelectedTransporterValidateCommand?.Execute(null);
            return SelectedTransporterValid;
        }
    }
}
