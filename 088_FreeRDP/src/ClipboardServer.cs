/*
 * Bridges a native clipboard-redirection server context to managed code. Start creates the
 * context, writes seven managed Receive* handlers into its callback slots and then starts it, and
 * each Send* method calls a send function pointer read from the same context. Incoming format
 * lists, lock and unlock notices and requests go to the listener. Incoming data and file-contents
 * responses go to callers blocked in GetClipboardServerData or GetClipboardServerFileContents.
 * Those callers and the receive handlers share m_transactionMutex, handing results across threads
 * with Monitor.Wait and PulseAll under TransactionTimeout. Start must run before any Send or Get
 * call, and Stop frees the context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FreeRDP
{
    public class ClipboardServer
    {
        /// <summary>
        /// Field order must match the native context exactly. Start, Stop and the Send* slots are
        /// read back as function pointers, and the Receive* slots are overwritten in Start, so
        /// moving a field would make a call jump through the wrong pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public unsafe struct CliprdrServerContext
        {
            public IntPtr vcm;
            public IntPtr Start;
            public IntPtr Stop;
            public IntPtr SendMonitorReady;
            public IntPtr SendFormatList;
            public IntPtr SendLockClipData;
            public IntPtr SendUnlockClipData;
            public IntPtr SendDataRequest;
            public IntPtr SendDataResponse;
            public IntPtr SendFileContentsRequest;
            public IntPtr SendFileContentsResponse;
            public IntPtr ReceiveFormatList;
            public IntPtr ReceiveLockClipData;
            public IntPtr ReceiveUnlockClipData;
            public IntPtr ReceiveDataRequest;
            public IntPtr ReceiveDataResponse;
            public IntPtr ReceiveFileContentsRequest;
            public IntPtr ReceiveFileContentsResponse;
            public IntPtr priv;
        }

        /// <summary>
        /// One format entry as exchanged with native code: name points to length bytes of ASCII
        /// text, and neither direction here writes or relies on a terminating zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public unsafe struct CLIPRDR_FORMAT_NAME
        {
            public uint id;
            public byte* name;
            public int length;
        }

        /// <summary>
        /// Guards the transaction fields below and is also the monitor that waiting callers sleep
        /// on and that receive handlers pulse.
        /// </summary>
        private readonly object m_transactionMutex = new object();
        /// <summary>
        /// True while a GetClipboardServerData call has a data request outstanding; at most one
        /// such request is in flight at a time.
        /// </summary>
        private bool m_transactionInProgress = false;
        /// <summary>
        /// Stream ids with a file-contents request outstanding; different ids may be in flight
        /// together, while a repeated id waits for the earlier call to finish.
        /// </summary>
        private HashSet<uint> m_fileContentsStreamInProgress = new HashSet<uint>();

        private readonly IntPtr m_virtualChannelManager;
        private readonly IClipboardServerListener m_clipboardServerListener;

        /// <summary>
        /// Null until Start and again after Stop; every Send and Get method dereferences it.
        /// </summary>
        private unsafe CliprdrServerContext* m_clipboardContext;

        /// <summary>
        /// The delegates behind the callback pointers given to native code live in these fields so
        /// the garbage collector does not reclaim them while the native context can still call
        /// them.
        /// </summary>
        private pCliprdrFormatList hCliprdrFormatList;
        private pCliprdrLockClipData hCliprdrLockClipData;
        private pCliprdrUnlockClipData hCliprdrUnlockClipData;
        private pCliprdrDataRequest hCliprdrDataRequest;
        private pCliprdrDataResponse hCliprdrDataResponse;
        private pCliprdrFileContentsRequest hCliprdrFileContentsRequest;
        private pCliprdrFileContentsResponse hCliprdrFileContentsResponse;

        /// <summary>
        /// Filled by ReceiveDataResponse for the outstanding data request; null means no response
        /// has arrived yet.
        /// </summary>
        private byte[] m_dataResponse;
        /// <summary>
        /// Responses keyed by stream id, filled by ReceiveFileContentsResponse and removed by the
        /// waiting caller.
        /// </summary>
        private Dictionary<uint, byte[]> m_fileContentsResponse = new Dictionary<uint, byte[]>();

        [DllImport("libcliprdr-server", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe CliprdrServerContext* cliprdr_server_context_new(IntPtr vcm);
        [DllImport("libcliprdr-server", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe CliprdrServerContext* cliprdr_server_context_free(CliprdrServerContext* context);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate int pCliprdrStart(CliprdrServerContext* context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrStop(CliprdrServerContext* context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrMonitorReady(CliprdrServerContext* context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrFormatList(CliprdrServerContext* context, CLIPRDR_FORMAT_NAME* formatList, uint formatCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrLockClipData(CliprdrServerContext* context, uint clipDataId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrUnlockClipData(CliprdrServerContext* context, uint clipDataId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrDataRequest(CliprdrServerContext* context, uint formatId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrDataResponse(CliprdrServerContext* context, byte* data, uint dataLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrFileContentsRequest(CliprdrServerContext* context, uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void pCliprdrFileContentsResponse(CliprdrServerContext* context, uint streamId, byte* data, uint dataLength);

        /// <summary>
        /// Bounds each single wait, not a whole call. A Get call waits once for the previous
        /// transaction and once for its own response, so with the 15-second default it can block
        /// for about 30 seconds before throwing.
        /// </summary>
        public TimeSpan TransactionTimeout { get; set; }
        private readonly TimeSpan DefaultTransactionTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Only stores the handle and listener; no native call happens until Start. The listener
        /// may be null, and every use of it is checked.
        /// </summary>
        public ClipboardServer(IntPtr virtualChannelManager, IClipboardServerListener clipboardServerListener)
        {
            m_virtualChannelManager = virtualChannelManager;
            m_clipboardServerListener = clipboardServerListener;
            this.TransactionTimeout = DefaultTransactionTimeout;
        }

        public unsafe void Start()
        {
            Log(LogLevel.Debug, "Start");
            // The context must exist before its slots can be filled, and all handlers are
            // installed before the native Start runs, so incoming messages find them in place.
            m_clipboardContext = cliprdr_server_context_new(m_virtualChannelManager);

            hCliprdrFormatList = ReceiveFormatList;
            m_clipboardContext->ReceiveFormatList = Marshal.GetFunctionPointerForDelegate(hCliprdrFormatList);

            hCliprdrLockClipData = ReceiveLockClipData;
            m_clipboardContext->ReceiveLockClipData = Marshal.GetFunctionPointerForDelegate(hCliprdrLockClipData);

            hCliprdrUnlockClipData = ReceiveUnlockClipData;
            m_clipboardContext->ReceiveUnlockClipData = Marshal.GetFunctionPointerForDelegate(hCliprdrUnlockClipData);

            hCliprdrDataRequest = ReceiveDataRequest;
            m_clipboardContext->ReceiveDataRequest = Marshal.GetFunctionPointerForDelegate(hCliprdrDataRequest);

            hCliprdrDataResponse = ReceiveDataResponse;
            m_clipboardContext->ReceiveDataResponse = Marshal.GetFunctionPointerForDelegate(hCliprdrDataResponse);

            hCliprdrFileContentsRequest = ReceiveFileContentsRequest;
            m_clipboardContext->ReceiveFileContentsRequest = Marshal.GetFunctionPointerForDelegate(hCliprdrFileContentsRequest);

            hCliprdrFileContentsResponse = ReceiveFileContentsResponse;
            m_clipboardContext->ReceiveFileContentsResponse = Marshal.GetFunctionPointerForDelegate(hCliprdrFileContentsResponse);

            // Start is called through the pointer found in the native context; any nonzero return
            // code becomes an exception.
            var cliprdrStart = (pCliprdrStart)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->Start, typeof(pCliprdrStart));
            int rc = cliprdrStart(m_clipboardContext);
            if (rc != 0)
            {
                throw new Exception("Unable to start clipboard server");
            }
        }

        public unsafe void Stop()
        {
            Log(LogLevel.Debug, "Stop");
            // The native Stop runs before the context is freed; afterwards the field stays null
            // until Start runs again.
            var cliprdrStop = (pCliprdrStop)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->Stop, typeof(pCliprdrStop));
            cliprdrStop(m_clipboardContext);

            cliprdr_server_context_free(m_clipboardContext);
            m_clipboardContext = null;
        }

        public unsafe void SendClipboardServerMonitorReady()
        {
            Log(LogLevel.Debug, "SendClipboardServerMonitorReady");

            var cliprdrMonitorReady = (pCliprdrMonitorReady)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendMonitorReady, typeof(pCliprdrMonitorReady));
            cliprdrMonitorReady(m_clipboardContext);
        }

        public unsafe void SendClipboardServerFormats(ClipboardFormatList clipboardFormats)
        {
            // A null or empty list is rejected before any native memory is allocated.
            if (clipboardFormats == null || clipboardFormats.Count == 0) throw new ArgumentException("clipboardFormats null or empty", "clipboardFormats");
            Log(LogLevel.Debug, "SendClipboardServerFormats: {0}", clipboardFormats);

            // Builds a native entry array with Memory.Malloc, copying each name as ASCII into its
            // own buffer of exactly its byte length. A null or empty name gives length 0, and
            // "HTML Format" gives length 11.
            CLIPRDR_FORMAT_NAME* formatNames = (CLIPRDR_FORMAT_NAME*)Memory.Malloc(Marshal.SizeOf(typeof(CLIPRDR_FORMAT_NAME)) * clipboardFormats.Count);
            for (int i = 0; i < clipboardFormats.Count; i++)
            {
                byte[] nameBytes = (!string.IsNullOrEmpty(clipboardFormats[i].Name)) ? Encoding.ASCII.GetBytes(clipboardFormats[i].Name) : new byte[0];

                formatNames[i].id = clipboardFormats[i].Id;
                formatNames[i].length = nameBytes.Length;
                formatNames[i].name = (byte*)Memory.Malloc(formatNames[i].length);
                Marshal.Copy(nameBytes, 0, (IntPtr)formatNames[i].name, formatNames[i].length);
            }

            var cliprdrFormatList = (pCliprdrFormatList)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendFormatList, typeof(pCliprdrFormatList));
            cliprdrFormatList(m_clipboardContext, formatNames, (uint)clipboardFormats.Count);
        }

        public unsafe void SendClipboardServerLockClipData(uint clipDataId)
        {
            Log(LogLevel.Debug, "SendClipboardServerLockClipData: {0}", clipDataId);

            var cliprdrLockClipData = (pCliprdrLockClipData)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendLockClipData, typeof(pCliprdrLockClipData));
            cliprdrLockClipData(m_clipboardContext, clipDataId);
        }

        public unsafe void SendClipboardServerUnlockClipData(uint clipDataId)
        {
            Log(LogLevel.Debug, "SendClipboardServerUnlockClipData: {0}", clipDataId);

            var cliprdrUnlockClipData = (pCliprdrUnlockClipData)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendUnlockClipData, typeof(pCliprdrUnlockClipData));
            cliprdrUnlockClipData(m_clipboardContext, clipDataId);
        }

        /// <summary>
        /// Sends a data request for one format and blocks until ReceiveDataResponse supplies the
        /// bytes, throwing on timeout. A zero-length response counts as an answer, because the
        /// empty array is non-null.
        /// </summary>
        public unsafe byte[] GetClipboardServerData(ClipboardFormat format)
        {
            Log(LogLevel.Debug, "GetClipboardServerData: {0}", format);

            lock (m_transactionMutex)
            {
                // Monitor.Wait inside WaitForCondition releases the lock while sleeping, which
                // lets an earlier transaction finish and lets the receive handler store its
                // response.
                if (WaitForCondition(() => !m_transactionInProgress))
                {
                    throw new Exception("Timed out waiting for pending transaction to compelete");
                }

                try
                {
                    Log(LogLevel.VerboseDebug, "GetClipboardServerData: sending data request");
                    // The flag is raised and any stale response cleared before the request goes
                    // out. A response that arrives at once is therefore accepted by
                    // ReceiveDataResponse rather than dropped.
                    m_transactionInProgress = true;
                    m_dataResponse = null;

                    var cliprdrDataRequest = (pCliprdrDataRequest)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendDataRequest, typeof(pCliprdrDataRequest));
                    cliprdrDataRequest(m_clipboardContext, (uint)format);

                    if (WaitForCondition(() => m_dataResponse != null))
                    {
                        throw new Exception("Timed out waiting for response");
                    }

                    // The return value is read before the finally block clears the field, so the
                    // caller still gets the array.
                    return m_dataResponse;
                }
                finally
                {
                    // Runs on success and on timeout alike. Clearing the flag and pulsing wakes
                    // the next caller waiting in the first WaitForCondition, and any response
                    // arriving after a timeout is then ignored.
                    m_dataResponse = null;
                    m_transactionInProgress = false;
                    Monitor.PulseAll(m_transactionMutex);
                }
            }
        }

        /// <summary>
        /// Uses the same request-and-wait pattern as GetClipboardServerData, but keyed by streamId.
        /// Calls with different ids can wait concurrently, while a second call for the same id
        /// waits until the first call's finally block removes it.
        /// </summary>
        public unsafe byte[] GetClipboardServerFileContents(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId)
        {
            Log(LogLevel.Debug, "GetClipboardServerFileContents: {0}, {1}, {2}, {3}, {4}, {5}", streamId, lindex, flags, position, requestedSize, clipDataId);

            lock (m_transactionMutex)
            {
                if (WaitForCondition(() => !m_fileContentsStreamInProgress.Contains(streamId)))
                {
                    throw new Exception("Timed out waiting for pending transaction to compelete");
                }

                try
                {
                    Log(LogLevel.VerboseDebug, "GetClipboardServerFileContents: sending file contents request");
                    m_fileContentsStreamInProgress.Add(streamId);
                    // Drops any response left under this id, so the wait below cannot succeed on
                    // old data.
                    m_fileContentsResponse.Remove(streamId);

                    var cliprdrFileContentsRequest = (pCliprdrFileContentsRequest)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendFileContentsRequest, typeof(pCliprdrFileContentsRequest));
                    cliprdrFileContentsRequest(m_clipboardContext, streamId, lindex, flags, position, requestedSize, clipDataId);

                    if (WaitForCondition(() => m_fileContentsResponse.ContainsKey(streamId)))
                    {
                        throw new Exception("Timed out waiting for response");
                    }

                    // Read before the finally block removes the entry.
                    return m_fileContentsResponse[streamId];
                }
                finally
                {
                    // Removing both entries and pulsing releases any caller waiting to reuse this
                    // stream id.
                    m_fileContentsResponse.Remove(streamId);
                    m_fileContentsStreamInProgress.Remove(streamId);
                    Monitor.PulseAll(m_transactionMutex);
                }
            }
        }

        /// <summary>
        /// Pins the managed array only for the length of the native call, so its address stays
        /// valid. byteData must not be null, since its Length is read for the log line first.
        /// </summary>
        public unsafe void SendClipboardServerDataResponse(byte[] byteData)
        {
            Log(LogLevel.Debug, "SendClipboardServerDataResponse: sending {0} bytes", byteData.Length);

            fixed (byte* pData = byteData)
            {
                var cliprdrDataResponse = (pCliprdrDataResponse)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendDataResponse, typeof(pCliprdrDataResponse));
                cliprdrDataResponse(m_clipboardContext, pData, (uint)byteData.Length);
            }
        }

        /// <summary>
        /// As with data responses, the array is pinned only while the native send runs, and it is
        /// tagged with the stream id it answers.
        /// </summary>
        public unsafe void SendClipboardServerFileContentsResponse(uint streamId, byte[] byteData)
        {
            Log(LogLevel.Debug, "SendClipboardServerFileContentsResponse: sending {0} with {1} bytes", streamId, byteData.Length);

            fixed (byte* pData = byteData)
            {
                var cliprdrFileContentsResponse = (pCliprdrFileContentsResponse)Marshal.GetDelegateForFunctionPointer(m_clipboardContext->SendFileContentsResponse, typeof(pCliprdrFileContentsResponse));
                cliprdrFileContentsResponse(m_clipboardContext, streamId, pData, (uint)byteData.Length);
            }
        }

        /// <summary>
        /// Converts the native array into a ClipboardFormatList. A null name pointer gives a null
        /// Name; otherwise exactly length bytes are decoded as ASCII. The list goes to the listener
        /// if one is set.
        /// </summary>
        private unsafe void ReceiveFormatList(CliprdrServerContext* clipboardContext, CLIPRDR_FORMAT_NAME* formatNames, uint formatNamesCount)
        {
            ClipboardFormatList formatList = new ClipboardFormatList();
            for (int i = 0; i < formatNamesCount; i++)
            {
                string formatName = null;
                if ((IntPtr)formatNames[i].name != IntPtr.Zero)
                {
                    byte[] nameBytes = new byte[formatNames[i].length];
                    Marshal.Copy((IntPtr)formatNames[i].name, nameBytes, 0, nameBytes.Length);
                    formatName = Encoding.ASCII.GetString(nameBytes);
                }

                var formatEntry = new ClipboardFormatName()
                {
                    Id = formatNames[i].id,
                    Name = formatName,
                };
                formatList.Add(formatEntry);
            }

            Log(LogLevel.Debug, "ReceiveFormatList: {0}", formatList);

            if (m_clipboardServerListener != null)
            {
                m_clipboardServerListener.ClipboardServerFormatList(formatList);
            }
        }

        /// <summary>
        /// Only forwarded to the listener; nothing here tracks which clip data ids are locked.
        /// </summary>
        private unsafe void ReceiveLockClipData(CliprdrServerContext* clipboardContext, uint clipDataId)
        {
            Log(LogLevel.Debug, "ReceiveLockClipData: {0}", clipDataId);

            if (m_clipboardServerListener != null)
            {
                m_clipboardServerListener.ClipboardServerLockClipData(clipDataId);
            }
        }

        /// <summary>
        /// Counterpart of ReceiveLockClipData, likewise only forwarded to the listener.
        /// </summary>
        private unsafe void ReceiveUnlockClipData(CliprdrServerContext* clipboardContext, uint clipDataId)
        {
            Log(LogLevel.Debug, "ReceiveUnlockClipData: {0}", clipDataId);

            if (m_clipboardServerListener != null)
            {
                m_clipboardServerListener.ClipboardServerUnlockClipData(clipDataId);
            }
        }

        /// <summary>
        /// The raw id is cast to ClipboardFormat; an id with no named member still passes through
        /// as its numeric value.
        /// </summary>
        private unsafe void ReceiveDataRequest(CliprdrServerContext* clipboardContext, uint formatId)
        {
            var clipboardFormat = (ClipboardFormat)formatId;
            Log(LogLevel.Debug, "ReceiveDataRequest: {0}", clipboardFormat);

            if (m_clipboardServerListener != null)
            {
                m_clipboardServerListener.ClipboardServerDataRequest(clipboardFormat);
            }
        }

        /// <summary>
        /// Like the file-contents handler, this copies only when dataLength is nonzero.
        /// </summary>
        private unsafe void ReceiveDataResponse(CliprdrServerContext* clipboardContext, byte* data, uint dataLength)
        {
            Log(LogLevel.Debug, "ReceiveDataResponse: received {0} bytes", dataLength);

            // The copy into managed memory happens before the lock is taken. An empty response
            // still yields a non-null zero-length array, which the waiter accepts as a result.
            byte[] byteData = new byte[dataLength];
            if (dataLength > 0)
            {
                Marshal.Copy((IntPtr)data, byteData, 0, (int)dataLength);
            }

            lock (m_transactionMutex)
            {
                // A response with no GetClipboardServerData call waiting is discarded, including
                // one arriving after that call has timed out.
                if (!m_transactionInProgress)
                {
                    Log(LogLevel.Debug, "ReceiveDataResponse: ignoring response -- nobody is waiting for it");
                    return;
                }
                // Storing the array and then pulsing wakes the waiter, whose condition now sees a
                // non-null response.
                m_dataResponse = byteData;
                Monitor.PulseAll(m_transactionMutex);
            }
        }

        /// <summary>
        /// Passes every request field to the listener unchanged; nothing is queued here.
        /// </summary>
        private unsafe void ReceiveFileContentsRequest(CliprdrServerContext* context, uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId)
        {
            Log(LogLevel.Debug, "ReceiveFileContentsRequest: {0}", streamId);

            if (m_clipboardServerListener != null)
            {
                m_clipboardServerListener.ClipboardServerFileContentsRequest(streamId, lindex, flags, position, requestedSize, clipDataId);
            }
        }

        private unsafe void ReceiveFileContentsResponse(CliprdrServerContext* context, uint streamId, byte* data, uint dataLength)
        {
            Log(LogLevel.Debug, "ReceiveFileContentsResponse: receive from {0}, {1} bytes", streamId, dataLength);

            byte[] byteData = new byte[dataLength];
            if (dataLength > 0)
            {
                Marshal.Copy((IntPtr)data, byteData, 0, (int)dataLength);
            }

            lock (m_transactionMutex)
            {
                // Only streams registered by GetClipboardServerFileContents accept a response;
                // others are logged and dropped.
                if (!m_fileContentsStreamInProgress.Contains(streamId))
                {
                    Log(LogLevel.Debug, "ReceiveFileContentsResponse: ignoring response -- nobody is waiting for it");
                    return;
                }
                // The indexer replaces any earlier response for the same stream before waiters are
                // woken.
                m_fileContentsResponse[streamId] = byteData;
                Monitor.PulseAll(m_transactionMutex);
            }
        }

        /// <summary>
        /// Must be called while holding m_transactionMutex, which Monitor.Wait requires. It returns
        /// true on timeout and false once the condition holds. Each wait gets only the time still
        /// left: with a 15-second timeout and 4 seconds gone at a wakeup, the next wait lasts 11
        /// seconds. A wait that expires ends the loop as a timeout.
        /// </summary>
        private bool WaitForCondition(Func<bool> condition)
        {
            bool hadTimeout = false;

            Stopwatch sw = Stopwatch.StartNew();
            while (!condition() && !hadTimeout)
            {
                TimeSpan timeoutRemaining = this.TransactionTimeout - sw.Elapsed;
                if (timeoutRemaining > TimeSpan.Zero)
                {
                    Log(LogLevel.Debug, "Waiting for condition with timeout of {0}", timeoutRemaining);
                    hadTimeout = !Monitor.Wait(m_transactionMutex, timeoutRemaining);
                    Log(LogLevel.Debug, "Wait timed out: {0}", hadTimeout);
                }
                else
                {
                    Log(LogLevel.Debug, "Timed out");
                    hadTimeout = true;
                }
            }

            return hadTimeout;
        }

        /// <summary>
        /// Does nothing without a listener; otherwise it prefixes "ClipboardServer: " and passes
        /// the format and arguments on as an ArgsFormat.
        /// </summary>
        private void Log(LogLevel level, string format, params object[] args)
        {
            if (m_clipboardServerListener != null)
            {
                m_clipboardServerListener.Log(level, "ClipboardServer: {0}", new ArgsFormat(format, args));
            }
        }
    }
}
