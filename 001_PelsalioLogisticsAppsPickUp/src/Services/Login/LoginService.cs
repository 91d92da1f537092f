/*
 * Signs a user in by posting the username and password as JSON to the token endpoint and returning
 * the deserialized Token. Before returning, it compares the token's UserId with the one in
 * SecureStorage. If they differ, all local assignments, barcodes and ApiExecution rows are
 * deleted, so data stored under another user does not carry over.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Storage;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Login
{
	public class LoginService : Service, ILoginService
	{
		private ILocalDatabaseService _localDatabaseService => Xamarin.Forms.DependencyService.Get<ILocalDatabaseService>() ?? default;

		/// <summary>
		/// Returns null both for rejected credentials and after any exception, which is logged and
		/// shown through ErrorNotification, so null alone does not tell the two apart.
		/// </summary>
		public async Task<Token> LoginAsync(string username, string password)
		{
			try
			{
				var content = new StringContent(JsonConvert.SerializeObject(new { username, password }), Encoding.UTF8, "application/json");

				var response = await _httpClient.PostAsync($"/api/jwt", content);

				// 401 and 400 mean rejected credentials, so they return null without showing an
				// error; other failure codes throw and are shown as an error below.
				if (response == null || response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.BadRequest)
				{
					return null;
				}

				response.EnsureSuccessStatusCode();

				var result = await response.Content.ReadAsStringAsync();

				var token = JsonConvert.DeserializeObject<Token>(result);

				await CheckAndCleanPreviouslyLoggedInUserDataAsync(token.UserId);

				return token;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				await ErrorNotification.ShowAsync("");
			}

			return default;
		}

		private async Task CheckAndCleanPreviouslyLoggedInUserDataAsync(string userId)
		{
			// The ids are compared as exact strings. The stored value is only read here, never
			// updated.
			var secureStorageUserId = await SecureStorage.GetAsync("UserId");

			if (secureStorageUserId != userId)
			{
				await _localDatabaseService.DeleteAllAsync<Assignment>();
				await _localDatabaseService.DeleteAllAsync<Barcode>();
				await _localDatabaseService.DeleteAllAsync<ApiExecution>();
			}
		}
	}
}
