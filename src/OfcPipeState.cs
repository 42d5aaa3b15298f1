/*
 * Pipe event states, which IOfcPipeEventObject.SetEventState assigns.
 */
namespace libUtilCommon
{
    public enum OfcPipeState
    {
        STATE_CONNECTING,
        STATE_CONNECTED,
        STATE_READING,
        STATE_READ_COMPLETED,
        STATE_DISCONNECTED,
    }
}
