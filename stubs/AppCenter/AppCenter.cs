// Stand-in for Microsoft.AppCenter and Microsoft.AppCenter.Crashes (not served here): Start only
// records that it was called; TrackError writes the exception to standard error.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services) => Configured = true;
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception) => Console.Error.WriteLine($"Crashes.TrackError: {exception}");
    }
}
