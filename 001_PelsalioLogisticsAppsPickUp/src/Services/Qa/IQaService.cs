/*
 * Contract for fetching the whole list of QA items asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Qa
{
    public interface IQaService
    {
        Task<IEnumerable<Models.QA>> GetQaAsync();
    }
}
