/*
 * Fetches the list at the server's qa endpoint through the shared HTTP client inherited from
 * Service and deserializes the JSON into QA models. Any failure is sent to crash tracking and
 * shown to the user as an error notice.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Qa
{
    public class QaService : Service, IQaService
    {
        public async Task<IEnumerable<Models.QA>> GetQaAsync()
        {
            try
            {
                var response = await _httpClient.GetStringAsync("/api/qa");

                var result = JsonConvert.DeserializeObject<IEnumerable<Models.QA>>(response);

                return result;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            // Reached only after an exception, so null means a request or parse failure; a body
            // that is the JSON literal null also deserializes to null.
            return null;
        }
    }
}
