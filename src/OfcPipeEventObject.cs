using System.IO;

namespace libUtilCommon
{
    /// <summary>
    /// One client connection of the pipe server: the read chunk, the bytes received so far, the
    /// state of the read, the server and the user object.
    /// </summary>
    public class OfcPipeEventObject : IOfcPipeEventObject
    {
        private readonly byte[] m_buffer = new byte[OfcPipeConst.PIP_BUFFER_SIZE_FOR_READ];
        private readonly MemoryStream m_receiveData = new MemoryStream(OfcPipeConst.PIP_MEMORYSTRAM_DEFAULT_CAPACITY);
        private readonly InternalOfcPipeServer m_pipeServer;
        private readonly object m_userObject;
        private OfcPipeState m_state = OfcPipeState.STATE_CONNECTING;

        public OfcPipeEventObject(InternalOfcPipeServer pipeServer, object userObject)
        {
            m_pipeServer = pipeServer;
            m_userObject = userObject;
        }

        public byte[] GetBuffer()
        {
            return m_buffer;
        }

        public int GetBufferSize()
        {
            return m_buffer.Length;
        }

        public bool IsEventCompleted()
        {
            return m_state == OfcPipeState.STATE_READ_COMPLETED;
        }

        public InternalOfcPipeServer GetPipeSrvInstance()
        {
            return m_pipeServer;
        }

        public void AppendData(byte[] buffer, int offset, int count)
        {
            m_receiveData.Write(buffer, offset, count);
        }

        public void SetEventState(OfcPipeState state)
        {
            m_state = state;
        }

        public byte[] GetReceiveData()
        {
            return m_receiveData.ToArray();
        }

        public long GetReceiveDataSize()
        {
            return m_receiveData.Length;
        }

        public object GetUserObject()
        {
            return m_userObject;
        }
    }
}
