/*
 * Reads, completes, moves and deletes pickup assignments by combining the server API, reached
 * through the inherited _httpClient, with the local database, which is resolved from Xamarin.Forms
 * DependencyService on each access. Server reads log failures to App Center Crashes and return
 * null, an empty list or true instead of throwing, while CompleteAssignment throws wrapped
 * exceptions. Barcodes are stored locally by assignment id and are attached to an assignment only
 * when it is read through GetAssignmentAsync. Their SentToServerStatus decides which ones
 * CompleteAssignment uploads. PromptForMoveAsync builds on AssignmentExistsAsync: when the server
 * no longer has an assignment, the user either opens the store's assignment list or lets the local
 * copy be deleted.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Extensions;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Assignments
{
	public class AssignmentService : Service, IAssignmentService
	{
		/// <summary>
		/// Resolved anew on every access rather than cached.
		/// </summary>
		private ILocalDatabaseService _localDatabaseService => Xamarin.Forms.DependencyService.Get<ILocalDatabaseService>() ?? default;

		public async Task<IEnumerable<Assignment>> GetAssignmentsAsync(TabAssignmentStatusEnum assignmentStatus)
		{
			// The Future tab has no server type of its own, so it queries the Assigned list.
			if (assignmentStatus == TabAssignmentStatusEnum.Future)
			{
				assignmentStatus = TabAssignmentStatusEnum.Assigned;
			}

			try
			{
				return JsonConvert.DeserializeObject<IEnumerable<Assignment>>(await _httpClient.GetStringAsync($"/api/assignments/user?type={assignmentStatus}"));
			}
			catch (System.Exception exception)
			{
				Crashes.TrackError(exception);
			}

			// On failure this is null, not an empty list, so callers must check for null, unlike
			// GetAssignmentsForStoreAsync.
			return default;
		}

		public async Task<Assignment> GetAssignmentAsync(string id, bool fromApi = false)
		{
			// Null when the assignment is not stored locally; the barcode steps are then skipped
			// and null is returned.
			var assignment = await _localDatabaseService.GetAssignmentAsync(id);

			if (assignment != null)
			{
				assignment.Barcodes = (await _localDatabaseService.GetBarcodesByAssignmentIdAsync(id)).ToList();

				// A completed assignment with no local barcodes gets its list from the server.
				// Each downloaded barcode is marked as already sent and saved, so a later
				// completion does not post it again.
				if (assignment.Status == AssignmentStatus.Complete && !assignment.Barcodes.Any())
				{
					var result = await _httpClient.GetStringAsync($"/api/assignments/barcodes/{id}");
					var newBarcodes = JsonConvert.DeserializeObject<IEnumerable<Barcode>>(result);

					if (newBarcodes != null)
					{
						foreach (var barcode in newBarcodes)
						{
							barcode.SentToServerStatus = SentToServerStatus.SentToServer;
						}

						assignment.Barcodes = newBarcodes.ToList();
						await _localDatabaseService.UpdateBarcodesAsync(assignment.Barcodes, SentToServerStatus.SentToServer);
					}
				}

				// The count is recomputed from the attached barcodes instead of trusting the
				// stored value.
				assignment.NumberOfBinsScanned = assignment.Barcodes?.Count() ?? 0;
			}

			return assignment;
		}

		public async Task<bool> CompleteAssignment(Assignment assignment)
		{
			try
			{
				// With no connection this returns false without throwing; every other failure
				// below throws.
				if (!HasInternet)
				{
					return false;
				}

				// The upload is built from the clone, and barcodes already marked SentToServer are
				// dropped from it so only new scans are posted.
				var assignmentClone = assignment.Clone();

				foreach (var barcode in assignmentClone.Barcodes.Where(b => b.SentToServerStatus == SentToServerStatus.SentToServer).ToList())
				{
					assignmentClone.Barcodes.Remove(barcode);
				}

				var content = new StringContent(JsonConvert.SerializeObject(assignmentClone), Encoding.UTF8, "application/json");
				var assignmentCompleteResponse = await _httpClient.PostAsync("/api/Assignments/complete", content);
				assignmentCompleteResponse.EnsureSuccessStatusCode();

				// The server answers with barcodes for the assignment. Each is marked as sent, and
				// those with scan type "SUK" get a new LocalId.
				var newBarcodes = JsonConvert.DeserializeObject<IList<Barcode>>(await assignmentCompleteResponse.Content.ReadAsStringAsync());

				foreach (var newBarcode in newBarcodes)
				{
					if (newBarcode.ScanType == "SUK")
					{
						newBarcode.LocalId = Guid.NewGuid();
					}

					newBarcode.SentToServerStatus = SentToServerStatus.SentToServer;
				}

				// Server barcodes whose trimmed text matches a local one are skipped, so local "A1
				// " and server "A1" count as the same and only unknown barcodes are appended. The
				// cast needs Barcodes to be a List<Barcode>; otherwise the InvalidCastException
				// lands in the catch below.
				var filteredNewBarcodes = newBarcodes.Where(b => !assignment.Barcodes.Any(a => a.BarCode.Trim() == b.BarCode.Trim())).ToList();
				((List<Barcode>)assignment.Barcodes).AddRange(filteredNewBarcodes);

				foreach (var barcode in assignment.Barcodes.Where(b => b.SentToServerStatus != SentToServerStatus.Local))
				{
					barcode.SentToServerStatus = SentToServerStatus.SentToServer;
				}

				await _localDatabaseService.UpdateBarcodesAsync(assignment.Barcodes, SentToServerStatus.SentToServer);

				// The count becomes the merged barcode total, bags without barcode reset to 0, and
				// the pickup time is the device's local time.
				assignment.NumberOfBinsScanned = assignment.Barcodes.Count;
				assignment.NumberOfBagsWithoutBarcode = 0;
				assignment.PickupDate = DateTime.Now;
				assignment.Status = AssignmentStatus.Complete;

				await _localDatabaseService.UpdateAssignmentAsync(assignment);

				return true;
			}
			catch (Exception ex)
			{
				// Timeouts become a TimeoutException with a suffix on the message. Anything else,
				// including a failure status from EnsureSuccessStatusCode, is wrapped in a plain
				// Exception that keeps the inner exception.
				if (ex is WebException webException && webException.Status == WebExceptionStatus.Timeout)
				{
					throw new TimeoutException(AppResources.CouldNotCompleteTheAssignmentText + ". Timeout exception.", ex);
				}
				else
				{
					throw new Exception(AppResources.CouldNotCompleteTheAssignmentText, ex);
				}
			}
		}

		public async Task AddBagsWithoutBarcodeAsync(string id, int numberOfBagsWithoutBarcode, string comment)
		{
			// The assignment must be stored locally; otherwise the next line throws
			// NullReferenceException.
			var localAssignment = await _localDatabaseService.GetAssignmentAsync(id);
			localAssignment.NumberOfBagsWithoutBarcode = numberOfBagsWithoutBarcode;
			localAssignment.Comment = comment;
			await _localDatabaseService.UpdateAssignmentAsync(localAssignment);
		}

		/// <summary>
		/// A network or JSON failure is logged and reported as true, meaning the assignment exists,
		/// unless throwException is set. In that case it throws HttpRequestException with the
		/// connection message.
		/// </summary>
		public async Task<bool> AssignmentExistsAsync(string id, bool throwException = false)
		{
			try
			{
				var result = await _httpClient.GetStringAsync($"/api/assignments/exists/{id}");
				return JsonConvert.DeserializeObject<bool>(result);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);

				if (throwException)
				{
					throw new HttpRequestException(AppResources.CheckInternetConnectionText);
				}
			}

			return true;
		}

		public async Task<IEnumerable<Assignment>> GetAssignmentsForStoreAsync(string storeNo)
		{
			try
			{
				// NullValueHandling.Ignore leaves properties at their defaults where the JSON
				// holds null.
				return JsonConvert.DeserializeObject<IEnumerable<Assignment>>(await _httpClient.GetStringAsync($"/api/assignments/store/{storeNo}"), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
			}

			return new List<Assignment>();
		}

		public async Task DeleteAssignmentAsync(string id)
		{
			await _localDatabaseService.DeleteAssignmentAsync(id);
			await _localDatabaseService.DeleteBarcodesAsync(id);
		}

		public async Task DeleteBarcodesAsync(string assignmentId)
		{
			await _localDatabaseService.DeleteBarcodesAsync(assignmentId);
		}

		public async Task<Assignment> UpdateAssignmentAsync(string oldAssignmentId, string newAssignmentId, string comment = null)
		{
			// Read through this service's GetAssignmentAsync, which adds the job's stored
			// barcodes; the row alone holds none.
			var oldAssignment = await GetAssignmentAsync(oldAssignmentId);
			// Both ids must exist locally or a NullReferenceException follows. The barcodes are
			// re-pointed to newAssignmentId, the bag count is copied, and a blank comment keeps
			// the old one. The old assignment row is left in place.
			var newAssignment = await _localDatabaseService.GetAssignmentAsync(newAssignmentId);

			var barcodes = oldAssignment.Barcodes ?? new List<Barcode>();

			if (barcodes != null && barcodes.Any())
			{
				foreach (var barcode in barcodes)
				{
					barcode.AssignmentId = newAssignmentId;
				}

				await _localDatabaseService.UpdateBarcodesAssignmentIdAsync(barcodes);
			}

			newAssignment.Barcodes = barcodes;
			newAssignment.NumberOfBagsWithoutBarcode = oldAssignment.NumberOfBagsWithoutBarcode;
			newAssignment.Comment = string.IsNullOrWhiteSpace(comment) ? oldAssignment.Comment : comment;

			await _localDatabaseService.UpdateAssignmentAsync(newAssignment);

			return newAssignment;
		}

		/// <summary>
		/// Returns true when the server reports the id gone and the popup was handled. Confirming
		/// opens AssignmentsForStorePage with the id, store number and escaped comment. Cancelling
		/// deletes the local assignment and its barcodes, then navigates to
		/// deleteAssignmentReturnUrl. Returns false when the assignment exists, which includes a
		/// failed check without throwException.
		/// </summary>
		public async Task<bool> PromptForMoveAsync(string id, string storeNo, string comment, string deleteAssignmentReturnUrl = "..", bool throwException = false)
		{
			var assignmentExists = await AssignmentExistsAsync(id, throwException);

			if (!assignmentExists)
			{
				if (await Application.Current.MainPage.Navigation.ShowPopupAsync(new ConfirmPopup(AppResources.AssignmentHasBeenDeletedText, AppResources.DoYouWantToMoveBarcodesAndCompleteAnotherAssignmentText, AppResources.ChooseAssignmentText, AppResources.CancelText, "")))
				{
					await Shell.Current.GoToAsync($"AssignmentsForStorePage?Id={id}&StoreNo={storeNo}&Comment={Uri.EscapeDataString(comment ?? "")}");
				}
				else
				{
					await DeleteAssignmentAsync(id);
					await Shell.Current.GoToAsync(deleteAssignmentReturnUrl);
				}

				return true;
			}

			return false;
		}
	}
}
