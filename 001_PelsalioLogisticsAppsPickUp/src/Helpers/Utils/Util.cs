using System;
using System.Globalization;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Utils
{
    public static class Util
    {
        /// <summary>
        /// The time as ISO 8601 text, in UTC with a Z unless toUniversalTime is false.
        /// </summary>
        public static string GetISODateTimeString(DateTime dateTime, bool toUniversalTime = true)
        {
            return toUniversalTime
                ? dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
                : dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
