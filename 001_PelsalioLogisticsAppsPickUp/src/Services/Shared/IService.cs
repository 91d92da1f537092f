/*
 * Empty marker interface: it declares no members for implementers to supply.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Services.Shared
{
    public interface IService
    {
    }
}
