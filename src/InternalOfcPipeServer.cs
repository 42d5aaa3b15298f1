using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using libLogClient4Net;

namespace libUtilCommon
{
    /// <summary>
    /// Read-only server of a named pipe on the local machine. Each client connection is one
    /// IOfcPipeEventObject, read until the client closes its end and then handed to the handler.
    /// While one client is read, another instance waits for the next, up to PIP_INSTANCE_LIMIT.
    /// </summary>
    public class InternalOfcPipeServer : COfcBasePipe
    {
        private readonly string m_pipeName;
        private readonly Action<IOfcPipeEventObject> m_handler;
        private readonly object m_userObject;
        private SemaphoreSlim m_instances;
        private CancellationTokenSource m_cancel;
        private Task m_listenTask;

        public InternalOfcPipeServer(string pipeName, Action<IOfcPipeEventObject> handler, object userObject)
        {
            m_pipeName = pipeName;
            m_handler = handler;
            m_userObject = userObject;
        }

        /// <summary>
        /// Starts listening; Start returns once the first instance waits for a client.
        /// </summary>
        public void Start()
        {
            m_cancel = new CancellationTokenSource();
            m_instances = new SemaphoreSlim(OfcPipeConst.PIP_INSTANCE_LIMIT);
            var listening = new TaskCompletionSource<bool>();
            m_listenTask = Task.Run(() => Listen(m_cancel.Token, listening));
            listening.Task.Wait();
        }

        /// <summary>
        /// Stops listening and the reads under way, and returns once every instance is released; the
        /// handler gets no event after that, and must not call it.
        /// </summary>
        public void Close()
        {
            if (m_cancel == null)
            {
                return;
            }
            m_cancel.Cancel();
            m_listenTask.Wait();
            // Each instance gives its slot back once it is released, so this waits for all of them.
            for (int i = 0; i < OfcPipeConst.PIP_INSTANCE_LIMIT; i++)
            {
                m_instances.Wait();
            }
            m_cancel = null;
            OfcDbg.DLOGEX(ofc.ENetLogLevel.DEBUG_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[InternalOfcPipeServer] close");
        }

        private async Task Listen(CancellationToken token, TaskCompletionSource<bool> listening)
        {
            NamedPipeServerStream pipe = null;
            OfcPipeEventObject eventObject = null;
            try
            {
                while (true)
                {
                    await m_instances.WaitAsync(token);
                    // The next instance exists before the connected one is read and released: once the
                    // last instance is gone, the pipe is gone, and so are the clients that still wait.
                    NamedPipeServerStream next;
                    try
                    {
                        next = new NamedPipeServerStream(m_pipeName, PipeDirection.In, OfcPipeConst.PIP_INSTANCE_LIMIT,
                            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    }
                    catch
                    {
                        m_instances.Release();
                        throw;
                    }
                    if (pipe != null)
                    {
                        _ = Read(pipe, eventObject, token);
                    }
                    pipe = next;
                    eventObject = new OfcPipeEventObject(this, m_userObject);
                    listening.TrySetResult(true);
                    await pipe.WaitForConnectionAsync(token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException e)
            {
                OfcDbg.DLOGEX(ofc.ENetLogLevel.ERROR_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[InternalOfcPipeServer] IOException: {0}", e.Message);
            }
            finally
            {
                if (pipe != null)
                {
                    Release(pipe, eventObject);
                }
                listening.TrySetResult(false);
            }
        }

        private async Task Read(NamedPipeServerStream pipe, IOfcPipeEventObject eventObject, CancellationToken token)
        {
            try
            {
                // Reads on the thread pool, so that the listener waits for the next client at once.
                await Task.Yield();
                eventObject.SetEventState(OfcPipeState.STATE_CONNECTED);
                eventObject.SetEventState(OfcPipeState.STATE_READING);
                int nRead;
                while ((nRead = await pipe.ReadAsync(eventObject.GetBuffer(), 0, eventObject.GetBufferSize(), token)) > 0)
                {
                    eventObject.AppendData(eventObject.GetBuffer(), 0, nRead);
                }
                eventObject.SetEventState(OfcPipeState.STATE_READ_COMPLETED);
                m_handler(eventObject);
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException e)
            {
                OfcDbg.DLOGEX(ofc.ENetLogLevel.ERROR_LEVEL, debug.strLogTag, OfcDbg.GetCallerInfo(), "[InternalOfcPipeServer] IOException: {0}", e.Message);
            }
            finally
            {
                Release(pipe, eventObject);
            }
        }

        private void Release(NamedPipeServerStream pipe, IOfcPipeEventObject eventObject)
        {
            pipe.Dispose();
            eventObject.SetEventState(OfcPipeState.STATE_DISCONNECTED);
            m_instances.Release();
        }
    }
}
