/*
 * Declares the job operations: listing by tab or store, loading one job, completing it, adding
 * bags without barcodes, moving a job to another id, and deleting jobs or their barcodes.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Assignments
{
	public interface IAssignmentService
	{
		/// <summary>
		/// Takes a tab rather than a server status, since the Future tab is asked of the server as
		/// Assigned.
		/// </summary>
		Task<IEnumerable<Assignment>> GetAssignmentsAsync(TabAssignmentStatusEnum assignmentStatus);
		Task<Assignment> GetAssignmentAsync(string id, bool fromApi = false);
		Task<bool> CompleteAssignment(Assignment assignment);
		Task AddBagsWithoutBarcodeAsync(string id, int numberOfBagsWithoutBarcode, string comment);
		Task<bool> AssignmentExistsAsync(string id, bool throwException = false);
		Task<IEnumerable<Assignment>> GetAssignmentsForStoreAsync(string storeNo);
		Task DeleteAssignmentAsync(string id);
		Task DeleteBarcodesAsync(string assignmentId);
		Task<Assignment> UpdateAssignmentAsync(string oldAssignmentId, string newAssignmentId, string comment = null);
		Task<bool> PromptForMoveAsync(string id, string storeNo, string comment, string deleteAssignmentReturnUrl = "..", bool throwException = false);
	}
}
