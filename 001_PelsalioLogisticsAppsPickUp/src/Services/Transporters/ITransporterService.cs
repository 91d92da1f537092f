/*
 * Contract for fetching all transporters as one collection, taking no filter or paging arguments.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Transporters
{
    public interface ITransporterService
    {
        Task<IEnumerable<Transporter>> GetAllAsync();
    }
}
