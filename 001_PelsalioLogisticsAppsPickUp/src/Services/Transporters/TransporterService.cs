/*
 * Fetches all transporters from the api/Transporters endpoint with the shared client and
 * deserializes the JSON list. Unlike QaService and UserService it catches nothing, so network and
 * parse errors reach the caller.
 */
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;
using Pelsalio.Logistics.Apps.PickUp.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Transporters
{
    public class TransporterService : Service, ITransporterService
    {
        public async Task<IEnumerable<Transporter>> GetAllAsync()
        {
            var response = await _httpClient.GetStringAsync("api/Transporters");

            var result = JsonConvert.DeserializeObject<IEnumerable<Transporter>>(response);

            return result;
        }
    }
}
