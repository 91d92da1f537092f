using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Storage
{
    /// <summary>
    /// The signed-in driver's credentials and token, kept in the device's secure storage.
    /// </summary>
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Xamarin.Essentials.SecureStorage.GetAsync(key);

        public static Task SetAsync(string key, string value) => Xamarin.Essentials.SecureStorage.SetAsync(key, value);

        public static Task<bool> RemoveAsync(string key) => Task.FromResult(Xamarin.Essentials.SecureStorage.Remove(key));
    }
}
