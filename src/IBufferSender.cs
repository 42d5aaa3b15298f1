namespace libUtilCommon
{
    /// <summary>
    /// Abstraction for sending a finished serialized buffer.
    /// </summary>
    public interface IBufferSender
    {
        /// <summary>
        /// Send buffer.
        /// </summary>
        bool SendBuffer(byte[] pbBuffer);    
    }
}
