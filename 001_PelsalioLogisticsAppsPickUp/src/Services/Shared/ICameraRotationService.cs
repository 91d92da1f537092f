namespace Pelsalio.Logistics.Apps.PickUp.Services.Shared
{
    /// <summary>
    /// The camera sensor's orientation in degrees; each platform supplies it through DependencyService.
    /// </summary>
    public interface ICameraRotationService
    {
        int GetRotation();
    }
}
