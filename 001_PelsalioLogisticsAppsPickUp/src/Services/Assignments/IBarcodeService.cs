/*
 * Contract for scanned barcodes of an assignment: storing, listing and deleting them, checking
 * whether one is already stored, and resolving products and barcode rules from a code.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Assignments
{
	public interface IBarcodeService
	{
		Task AddBarcodeAsync(Barcode barcode);
		Task<bool> BarcodeExistsAsync(string id);
		Task<Product> GetProductFromBarcodeAsync(string id);
		Task<IEnumerable<BarcodeRule>> GetBarcodeRulesAsync(string barcode);
		Task<IEnumerable<Barcode>> GetBarcodesByAssignmentIdAsync(string id);
		Task DeleteBarcodeAsync(string id, string barcode);
	}
}
