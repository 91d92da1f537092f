using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Shared
{
    /// <summary>
    /// Plays the scan sounds; each platform supplies it through DependencyService.
    /// </summary>
    public interface ISoundService
    {
        Task PlaySound(string fileName);
    }
}
