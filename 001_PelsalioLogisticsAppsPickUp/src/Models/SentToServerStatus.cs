/*
 * Marks each stored barcode as local, not yet sent, or sent to the server.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public enum SentToServerStatus
    {
        Local,
        NotSentToServer,
        SentToServer
    }
}
