/*
 * Base for view models that raise PropertyChanged through SetProperty. On creation, each instance
 * takes over a single static connectivity subscription from the previous one. When connectivity
 * changes and NetworkAccess is not Internet, it shows a snackbar whose action runs the same check
 * again, so the prompt keeps returning until a check finds internet. The language list and command
 * come from BaseLanguageViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared
{
    public class BaseViewModel : BaseLanguageViewModel, INotifyPropertyChanged
    {
		private bool isBusy;
		private string title = string.Empty;
		/// <summary>
		/// Holds the one instance currently subscribed to ConnectivityChanged; the constructor
		/// unsubscribes it before putting itself here.
		/// </summary>
		private static BaseViewModel listening;
		public BaseViewModel() : base()
		{
			// Only the newest instance, popups included, listens for connectivity changes, so the
			// offline prompt shows once and the static event keeps no older instance alive.
			if (listening != null)
				Connectivity.ConnectivityChanged -= listening.Connectivity_ConnectivityChanged;
			listening = this;
			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
		}

		~BaseViewModel()
        {
			Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
		}
        
		private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			await CheckConnectivity();
		}

		private async Task CheckConnectivity()
        {
			if (!HasInternet)
            {
				// With TimeSpan.MaxValue the snackbar stays up until it is acted on; its action
				// runs the check again, which shows a fresh snackbar if there is still no
				// internet.
				var res = await Application.Current.MainPage.DisplaySnackBarAsync("No Internet", "Tap to retry", action: async () =>
				{
					await CheckConnectivity();
				}, System.TimeSpan.MaxValue);
				// When the snackbar call returns false, the check is repeated as well.
				if (!res)
					await CheckConnectivity();
			}
        }

		public bool IsBusy
		{
			get { return isBusy; }
			set { SetProperty(ref isBusy, value); }
		}

		public string Title
		{
			get { return title; }
			set { SetProperty(ref title, value); }
		}

		public bool HasInternet { get => Connectivity.NetworkAccess == NetworkAccess.Internet; }

		protected bool SetProperty<T>(ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			// Equal values return false and raise no event, so bindings are not refreshed for an
			// unchanged value. When the value differs, onChanged runs before PropertyChanged.
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			// Copying the delegate first means a handler removed on another thread after the null
			// check cannot lead to invoking null.
			var changed = PropertyChanged;
			if (changed == null)
				return;

			changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
