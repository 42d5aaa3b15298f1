using System.IO;

namespace libUtilCommon
{
    public interface IIPCMsgBuffer
    {
        /// <summary>
        /// Release buffer, close mem stream, release all resources.
        /// </summary>
        MemoryStream Release();
        /// <summary>
        /// Reset current writing position. Re-calculate the HEADER for each writting request, 
        /// m_dwPrevPos must be zero, the new header will over-write the previous headers.
        /// </summary>
        void ResetPosition();
        /// <summary>
        /// Clear the HEADERS and Reset current position to zero, for next memory buffer writting request.
        /// </summary>
        void ResetBuffer();
        /// <summary>
        /// Ensures capacity for size more bytes before a write.
        /// </summary>
        void CheckBuffer(int size);

        /// <summary>
        /// Read data from memory stream, set the position and HEADER
        /// </summary>
        void Get(ref byte[] bs, int nLen);

    }
}
