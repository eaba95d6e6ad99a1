/*
 * Declares the multicast transport modes and the callback signatures for membership changes,
 * errors and completed operations.
 */
namespace EvtaFen.Network
{
    public enum MulticastTransportMethod
    {
        Receive,
        SendAll,
        SendTo
    }

    public delegate void GroupMemberShipEventArgs(object sender);

    public delegate void GroupMemberShipErrorArgs(object sender, string error);

    public delegate void MulticastOperationCompleteArgs(object sender, MulticastTransportCompletionParameters parameters);
}
