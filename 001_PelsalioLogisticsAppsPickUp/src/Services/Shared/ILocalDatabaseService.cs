/*
 * Contract for the on-device store of assignments, barcodes, products, barcode rules and a
 * per-method record of API calls, all reached through asynchronous calls.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Shared
{
    public interface ILocalDatabaseService
    {
        Task<Assignment> GetAssignmentAsync(string id);
        /// <summary>
        /// The filter is optional and defaults to an empty string; how it matches assignments is
        /// left to the implementation.
        /// </summary>
        Task<IEnumerable<Assignment>> GetAssignmentsAsync(TabAssignmentStatusEnum assignmentStatus, string filter = "");
        Task<int> AddAssignmentAsync(Assignment assignment);
        Task<int> UpdateAssignmentAsync(Assignment assignment);
        Task<int> DeleteAssignmentAsync(string id);
        /// <summary>
        /// Keyed by a method name string, which AddLastApiCall records under the same key.
        /// </summary>
        Task<ApiExecution> GetLastApiCall(string method);
        Task<int> AddLastApiCall(string method);
        Task<bool> BarcodeExistsAsync(string id);
        Task AddBarcodeAsync(Barcode barcode);
        Task<IEnumerable<Product>> GetAllProductsAsync();
        Task AddProductsAsync(IEnumerable<Product> products);
        Task<IEnumerable<BarcodeRule>> GetAllBarcodeRulesAsync();
        Task AddBarcodeRulesAsync(IEnumerable<BarcodeRule> barcodeRules);
        Task<IEnumerable<Barcode>> GetBarcodesByAssignmentIdAsync(string assignmentId);
        /// <summary>
        /// Takes one SentToServerStatus for the whole list rather than one per barcode.
        /// </summary>
        Task UpdateBarcodesAsync(IList<Barcode> barcodes, SentToServerStatus sentToServerStatus);
        /// <summary>
        /// Needs both an id and the barcode value, whereas DeleteBarcodesAsync takes only an
        /// assignment id.
        /// </summary>
        Task DeleteBarcodeAsync(string id, string barcode);
        Task<Barcode> GetBarcodeAsync(string id, string barcode);
        Task DeleteBarcodesAsync(string assignmentId);
        Task UpdateBarcodesAssignmentIdAsync(IEnumerable<Barcode> barcodes);
        Task DeleteAllAsync<T>();
    }
}
