using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using libLogClient4Net;

namespace libUtilCommon
{
    /// <summary>
    /// Write-only client for a named pipe on the local machine. It owns one NamedPipeClientStream,
    /// and Close() releases it and sets the field to null, so the instance can't reconnect after
    /// Close.
    /// </summary>
    public class COfcPipeClient : COfcBasePipe
    {
        // <summary> the name of NamedPipeClientStream, the client side for Windows named pipes.
        protected NamedPipeClientStream m_clientPipeStream;

        protected string m_pipeName;

        public COfcPipeClient(string pipeName)
        {
            this.m_pipeName = pipeName;

            // The PipeDirection.Out means: The pipe is only for writting data into / send message.
            m_clientPipeStream = new NamedPipeClientStream(
                ".", this.m_pipeName, PipeDirection.Out, PipeOptions.Asynchronous
                );

        }

        /// <summary>
        /// The finalizer only disposes the stream: it doesn't flush or wait for the pipe to drain,
        /// so it never blocks the finalizer thread while the server isn't reading.
        /// </summary>
        ~COfcPipeClient()
        {
            m_clientPipeStream?.Dispose();
        }

        /// <summary>
        /// close ofc named pipe client
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_clientPipeStream != null)
                {
                    // Flush and drain are only valid on a connected pipe. On a pipe that was never
                    // connected, only Close and Dispose run.
                    if (m_clientPipeStream.IsConnected)
                    {
                        // Clears the internal buffer for this stream, causing the bytes that are stored in the buffer to be immediately written to the named pipe.
                        m_clientPipeStream.Flush();
                        // Waits for the pipe reader to read all written data on named pipe server; only Windows has it.
                        if (OperatingSystem.IsWindows())
                        {
                            m_clientPipeStream.WaitForPipeDrain();
                        }
                    }
                    // Closes the stream, the internal buffer, and prevent any more reading or writing from that stream.
                    m_clientPipeStream.Close();
                    //* The Flush(), WaitForPipeDrain(), Close(), and Dispose() methods are sequentially called. Skip the flushing if only the Dispose() method is called
                    m_clientPipeStream.Dispose();
                    // Setting the field to null makes a second Close(), and the finalizer after
                    // Close, a no-op.
                    m_clientPipeStream = null;

                    OfcDbg.DLOGEX(ofc.ENetLogLevel.DEBUG_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[COfcPipeClient] close");
                }

            }
            catch (ObjectDisposedException e)
            {
                OfcDbg.DLOGEX(ofc.ENetLogLevel.DEBUG_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[COfcPipeClient] ObjectDisposedException: {0}", e.Message);
            }
            catch (NotSupportedException e)
            {
                OfcDbg.DLOGEX(ofc.ENetLogLevel.DEBUG_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[COfcPipeClient] NotSupportedException: {0}", e.Message);
            }
            catch (IOException e)
            {
                OfcDbg.DLOGEX(ofc.ENetLogLevel.DEBUG_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[COfcPipeClient] IOException: {0}", e.Message);
            }            
        }

        /// <summary>
        /// Connects the client to a server.Connects the current NamedPipeClientStream to the pipe server with a specified time - out.
        /// Provide the wzPipeName and call this method to creates a named pipe client stream and build connection, ready to send message.
        /// </summary>
        /// <param name="defaultTimeout">time-out in milliseconds for the connection</param>
        /// <returns>true if connected</returns>
        public bool Connect(int defaultTimeout = OfcPipeConst.PIP_CONNECITON_TIMEOUT)
        {
            var rs = false;

            try
            {
                // The wait always uses the constant timeout, not defaultTimeout, so the worst case
                // is that wait plus defaultTimeout. With the default value that is 20000 + 20000
                // ms.
                if (DLLAPI.WaitNamedPipe(@"\\.\pipe\" + this.m_pipeName, OfcPipeConst.PIP_CONNECITON_TIMEOUT))
                {
                    // Connects the current NamedPipeClientStream to the pipe server with a specified time-out.
                    m_clientPipeStream.Connect(defaultTimeout);
                    rs = true;
                }
                else
                {
                    OfcDbg.DLOGEX(ofc.ENetLogLevel.ERROR_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[COfcPipeClient] Connect to the pipe server, but the pipe server was not available.");
                }
            }
            catch (TimeoutException e)
            {
                OfcDbg.DLOGEX(ofc.ENetLogLevel.ALERT_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[COfcPipeClient] Connect time out, because the pipe server did not response or pipe server was not available. Error={0}", e.Message);
            }

            // Returns false when no server instance became available or the connect timed out.
            // Other exceptions from Connect propagate to the caller.
            return rs;
        }


        public Task WriteBytesAsync(byte[] bytes)
        {
            // Throws if called after Close(), because the stream field is null by then.
            return m_clientPipeStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public void WriteBytes(byte[] bytes)
        {
            m_clientPipeStream.Write(bytes, 0, bytes.Length);
        }
    }
}
