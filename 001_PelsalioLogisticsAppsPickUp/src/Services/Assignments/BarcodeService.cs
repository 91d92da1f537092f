/*
 * Stores scanned barcodes and looks up products, along with the barcode rules that decide whether
 * a scan may repeat. Products and rules are downloaded from the server at most once an hour,
 * tracked by static timestamps shared by every instance, and saved to the local database. When
 * offline, within that hour, on an empty reply or on any error, the stored copies are used
 * instead. Adding or deleting a barcode also moves the owning assignment's NumberOfBinsScanned by
 * one, keeping the count in step with the stored rows.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Assignments
{
	public class BarcodeService : Service, IBarcodeService
	{
		/// <summary>
		/// MinValue makes the first call in the process download.
		/// </summary>
		private static DateTime _lastProductsDownloadDate = DateTime.MinValue;
		private static DateTime _lastBarcodeRulesDownloadDate = DateTime.MinValue;

		private ILocalDatabaseService _localDatabaseService => Xamarin.Forms.DependencyService.Get<ILocalDatabaseService>() ?? default;

		public async Task AddBarcodeAsync(Barcode barcode)
		{
			await _localDatabaseService.AddBarcodeAsync(barcode);

			var assignment = await _localDatabaseService.GetAssignmentAsync(barcode.AssignmentId);
			assignment.NumberOfBinsScanned++;

			await _localDatabaseService.UpdateAssignmentAsync(assignment);
		}

		public async Task<bool> BarcodeExistsAsync(string id)
		{
			// A barcode whose bag number falls inside an active rule's range is reported as not
			// existing, so it can be scanned again.
			if (await AllowDuplicatesAsync(id))
			{
				return false;
			}

			return await _localDatabaseService.BarcodeExistsAsync(id);
		}

		public async Task<Product> GetProductFromBarcodeAsync(string id)
		{
			var products = await GetProductsAsync();

			var barcodeLength = id.Trim().Length;

			// Only products with the trimmed barcode's length are kept, and the longest prefix is
			// tried first. With prefixes "12" and "123", the barcode "12345" picks "123". Returns
			// null if nothing matches.
			var product = products.Where(p => p.BarcodeLength == barcodeLength).OrderByDescending(p => p.BarcodePrefix.Length).FirstOrDefault(p => id.StartsWith(p.BarcodePrefix));
			return product;
		}

		private async Task<bool> AllowDuplicatesAsync(string barcode)
		{
			IEnumerable<BarcodeRule> barcodeRules = await GetBarcodeRulesAsync(barcode);

			if (barcodeRules == null || !barcodeRules.Any())
			{
				return false;
			}

			// The bag number is the tail of the barcode, as many characters long as the largest
			// EndBagnumber has digits. For example, 9999 gives 4, so trimmed "AB001234" (length 8)
			// is sliced from index 4 to "1234". Duplicates are allowed if any rule's range covers
			// 1234. A non-numeric tail makes int.Parse throw FormatException to the caller.
			int prefixLength = barcodeRules.Max(p => (int?)p.EndBagnumber)?.ToString().Length ?? 0;
			var barcodeBagNumberString = barcode[(barcode.Trim().Length - prefixLength)..];
			var bagNumber = int.Parse(barcodeBagNumberString);

			return barcodeRules.Any(p => p.StartBagnumber <= bagNumber && p.EndBagnumber >= bagNumber);
		}

		private async Task<IEnumerable<Product>> GetProductsAsync()
		{
			try
			{
				// The timestamp is set even when the reply is empty, so an empty reply still
				// blocks another download for an hour.
				var canDownloadNewProducts = DateTime.Now - _lastProductsDownloadDate > new TimeSpan(1, 0, 0);

				if (!HasInternet || !canDownloadNewProducts)
				{
					return await _localDatabaseService.GetAllProductsAsync();
				}

				var result = await _httpClient.GetStringAsync($"/api/products");

				IEnumerable<Product> products = JsonConvert.DeserializeObject<IEnumerable<Product>>(result);

				_lastProductsDownloadDate = DateTime.Now;

				// A null body makes Any throw, which the catch turns into the local list.
				if (!products.Any())
				{
					return await _localDatabaseService.GetAllProductsAsync();
				}

				await _localDatabaseService.AddProductsAsync(products);

				return products;
			}
			catch (Exception)
			{
				return await _localDatabaseService.GetAllProductsAsync();
			}
		}

		public async Task<IEnumerable<BarcodeRule>> GetBarcodeRulesAsync(string barcode)
		{
			try
			{
				bool canDownloadNewProducts = DateTime.Now - _lastBarcodeRulesDownloadDate > new TimeSpan(1, 0, 0);

				if (!HasInternet || !canDownloadNewProducts)
				{
					return GetFilteredBarcodeRules(barcode, await _localDatabaseService.GetAllBarcodeRulesAsync());
				}

				string result = await _httpClient.GetStringAsync($"/api/BarcodeRules");

				IEnumerable<BarcodeRule> barcodeRules = JsonConvert.DeserializeObject<IEnumerable<BarcodeRule>>(result);

				_lastBarcodeRulesDownloadDate = DateTime.Now;

				// When the server returns no rules, the stored rules that match the barcode come back.
				if (barcodeRules.Any() != true)
				{
					return GetFilteredBarcodeRules(barcode, await _localDatabaseService.GetAllBarcodeRulesAsync());
				}

				await _localDatabaseService.AddBarcodeRulesAsync(barcodeRules);

				return GetFilteredBarcodeRules(barcode, barcodeRules);
			}
			catch (Exception)
			{
				return GetFilteredBarcodeRules(barcode, await _localDatabaseService.GetAllBarcodeRulesAsync());
			}
		}

		/// <summary>
		/// Keeps rules whose length equals the trimmed barcode's length, whose prefix matches, and
		/// whose period includes now, with both ends inclusive. The query is lazy, so the time is
		/// read when it is enumerated. A null input gives null, which AllowDuplicatesAsync treats
		/// as no rules.
		/// </summary>
		private static IEnumerable<BarcodeRule> GetFilteredBarcodeRules(string barcode, IEnumerable<BarcodeRule> barcodeRules)
		{
			if (barcodeRules == null)
			{
				return null;
			}

			return barcodeRules.Where(p =>
						p.BarcodeLength == barcode.Trim().Length &&
						barcode.StartsWith(p.BarcodePrefix) &&
						p.StartPeriod <= DateTime.Now &&
						p.EndPeriod >= DateTime.Now);
		}

		public async Task<IEnumerable<Barcode>> GetBarcodesByAssignmentIdAsync(string id)
		{
			return await _localDatabaseService.GetBarcodesByAssignmentIdAsync(id);
		}

		public async Task DeleteBarcodeAsync(string id, string barcode)
		{
			// The barcode must exist locally. Its assignment's count is decremented before the row
			// is deleted.
			var localBarcode = await _localDatabaseService.GetBarcodeAsync(id, barcode);
			var assignment = await _localDatabaseService.GetAssignmentAsync(localBarcode.AssignmentId);
			assignment.NumberOfBinsScanned--;

			await _localDatabaseService.UpdateAssignmentAsync(assignment);

			await _localDatabaseService.DeleteBarcodeAsync(id, barcode);
		}
	}
}
