/*
 * Connects managed code to the native FreeRDP clipboard redirection channel. Load registers the
 * channel plugin. Outgoing messages are built as native events, filled field by field and passed
 * to freerdp_channels_send_event, while ProcessEvent dispatches incoming events to handlers that
 * mostly forward to the IClipboardListener. Data and file contents requests are synchronous: the
 * caller holds m_transactionMutex, sends a request, then waits in WaitForCondition until the
 * matching response handler stores the bytes and pulses the monitor, or until TransactionTimeout
 * runs out. SetClipboardInterface must be called before events arrive, because most handlers call
 * the listener without checking it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static FreeRDP.Clipboard;

namespace FreeRDP
{
	public class Clipboard
	{
		/// <summary>
		/// Upper bound for each wait in WaitForCondition, counted from the start of that call; the
		/// constructor sets it to DefaultTransactionTimeout.
		/// </summary>
		public TimeSpan TransactionTimeout { get; set; }

		private readonly TimeSpan DefaultTransactionTimeout = TimeSpan.FromSeconds(15);

		/// <summary>
		/// Guards all transaction state below; response handlers pulse it to wake threads blocked
		/// in WaitForCondition.
		/// </summary>
		private readonly object m_transactionMutex = new object();
		/// <summary>
		/// True while a GetClipboardData call has a request outstanding; only then does
		/// ProcessDataResponseEvent store a response.
		/// </summary>
		private bool m_transactionInProgress = false;
		/// <summary>
		/// Stream ids with an outstanding file contents request; at most one request per id runs at
		/// a time, but requests for different ids may overlap.
		/// </summary>
		private HashSet<uint> m_fileContentsStreamInProgress = new HashSet<uint>();
		/// <summary>
		/// Holds each stream's response from the moment its handler stores it until the waiting
		/// caller reads it and removes it.
		/// </summary>
		private Dictionary<uint, byte[]> m_fileContentsResponse = new Dictionary<uint, byte[]>();

		private readonly unsafe freerdp* m_instance;

		unsafe public Clipboard(freerdp* instance)
		{
			this.m_instance = instance;
			this.TransactionTimeout = DefaultTransactionTimeout;
		}

		private IClipboardListener m_clipboardListener;

		public void SetClipboardInterface(IClipboardListener clipboardListener)
		{
			if (clipboardListener == null)
				throw new ArgumentNullException(nameof(clipboardListener));

			m_clipboardListener = clipboardListener;
		}

		/// <summary>
		/// Flags from the last ClipCaps event; they stay zero until then, so earlier file contents
		/// requests take the path where locking is unsupported.
		/// </summary>
		private ClipboardCapabilities m_capabilities;
		private byte[] m_dataResponse = null;
		/// <summary>
		/// Counter for the clip data ids generated in ProcessFileContentsRequestEvent; the first
		/// generated id is 1.
		/// </summary>
		private uint m_clipDataId = 0;

		// See channels/cliprdr/client/cliprdr_main.c
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public unsafe delegate int ChannelEntry(
			void* pEntryPoints);

		[DllImport("libcliprdr-client", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe int cliprdr_VirtualChannelEntry(
			void* pEntryPoints);

		[DllImport("libfreerdp", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe int freerdp_channels_client_load(
			IntPtr channels,
			rdpSettings* settings,
			ChannelEntry entry, 
			IntPtr data);

		[DllImport("libfreerdp", CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern wMessage* freerdp_event_new(
			UInt16 eventClass,
			UInt16 eventType,
			IntPtr callBack,
			void* userData);

		[DllImport("libfreerdp", CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern int freerdp_channels_send_event(
			void* channels,
			wMessage* channelEvent);

		/// <summary>
		/// Turns clipboard redirection on in the settings and then loads the clipboard channel
		/// plugin through its native entry point; a nonzero result throws.
		/// </summary>
		public unsafe void Load()
		{
			(*m_instance->settings).RedirectClipboard = 1;

			int rv = freerdp_channels_client_load(
				(IntPtr)m_instance->context->channels,
				m_instance->settings,
				cliprdr_VirtualChannelEntry,
				IntPtr.Zero);

			if (rv != 0)
				throw new Exception("freerdp_channels_client_load failed");
		}

		public unsafe void SendClipboardFormats(ClipboardFormatList clipboardFormats)
		{
			if (clipboardFormats == null || clipboardFormats.Count == 0)
			{
				throw new System.ArgumentException("Null or empty clipboard formats", "clipboardFormats");
			}

			// The event is created without a callback or user data and then cast to the format
			// list layout.
			var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.FormatList, IntPtr.Zero, null);
			var formatListEvent = (RDP_CB_FORMAT_LIST_EVENT*)pEvent;

			formatListEvent->num_formats = (UInt16)clipboardFormats.Count;
			// Four bytes per format id, matching the uint array written below.
			uint* formats = (uint*)Memory.Malloc(4 * clipboardFormats.Count);

			for (int i = 0; i < clipboardFormats.Count; i++)
			{
				formats[i] = clipboardFormats[i].Id;
			}
			formatListEvent->formats = formats;

			// Each entry is a 4-byte little-endian id followed by the UTF-16 name; an unnamed
			// format gives just the id and the 2-byte terminator, 6 bytes in all.
			// ProcessFormatListEvent parses this same layout.
			List<byte> bs = new List<byte>();
			for (int i = 0; i < clipboardFormats.Count; i++)
			{
				bs.AddRange(BitConverter.GetBytes(clipboardFormats[i].Id));
				if (!string.IsNullOrEmpty(clipboardFormats[i].Name))
				{
					bs.AddRange(Encoding.Unicode.GetBytes(clipboardFormats[i].Name));
				}
				// null-byte-terminated UTF-16 string
				bs.AddRange(new byte[2]);
			}

			formatListEvent->raw_format_data_size = (uint)bs.Count;
			formatListEvent->raw_format_data = (byte*)Memory.Malloc(bs.Count);
			Marshal.Copy(bs.ToArray(), 0, (IntPtr)formatListEvent->raw_format_data, bs.Count);

			// we always want UTF-16 because C# language restriction
			formatListEvent->raw_format_unicode = true;

			freerdp_channels_send_event(m_instance->context->channels, pEvent);
		}

		public unsafe void SendClipboardLockClipData(uint clipDataId)
		{
			DebugFormat("SendClipboardLockClipData: {0}", clipDataId);

			var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.LockClipdata, IntPtr.Zero, null);
			var lockClipDataEvent = (RDP_CB_LOCK_CLIPDATA_EVENT*)pEvent;
			lockClipDataEvent->clipDataId = clipDataId;

			freerdp_channels_send_event(m_instance->context->channels, pEvent);
		}

		public unsafe void SendClipboardUnlockClipData(uint clipDataId)
		{
			DebugFormat("SendClipboardUnlockClipData: {0}", clipDataId);

			var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.UnLockClipdata, IntPtr.Zero, null);
			var unlockClipDataEvent = (RDP_CB_UNLOCK_CLIPDATA_EVENT*)pEvent;
			unlockClipDataEvent->clipDataId = clipDataId;

			freerdp_channels_send_event(m_instance->context->channels, pEvent);
		}

		public unsafe byte[] GetClipboardData(ClipboardFormat format)
		{
			DebugFormat("GetClipboardData: {0}", format);

			lock (m_transactionMutex)
			{
				// Monitor.Wait inside WaitForCondition releases the lock while waiting, so other
				// callers and ProcessDataResponseEvent can take it; only one data request is in
				// flight at a time.
				bool timedOut = WaitForCondition(() => !m_transactionInProgress);
				if (timedOut)
				{
					throw new Exception("Timed out waiting for pending transaction to complete");
				}

				try
				{
					DebugFormat("GetClipboardData: Sending data request");

					// Clearing m_dataResponse before sending ensures the wait below can only be
					// met by a response to this request.
					m_transactionInProgress = true;
					m_dataResponse = null;

					var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.DataRequest, IntPtr.Zero, null);
					var dataRequestEvent = (RDP_CB_DATA_REQUEST_EVENT*)pEvent;

					dataRequestEvent->format = (uint)format;

					freerdp_channels_send_event(m_instance->context->channels, pEvent);

					// A zero-length response still ends the wait, because the handler stores an
					// empty array, not null.
					timedOut = WaitForCondition(() => m_dataResponse != null);
					if (timedOut)
					{
						throw new Exception("Timed out waiting for response");
					}

					return m_dataResponse;
				}
				finally
				{
					// Runs on success, timeout or exception. Once the flag is cleared, a late
					// response is ignored, and PulseAll wakes callers queued at the first wait.
					m_dataResponse = null;
					m_transactionInProgress = false;
					Monitor.PulseAll(m_transactionMutex);
				}
			}
		}

		public unsafe void SendClipboardDataResponse(byte[] byteData)
		{
			DebugFormat("SendClipboardDataResponse: {0} bytes", byteData.Length);

			var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.DataResponse, IntPtr.Zero, null);

			var dataResponseEvent = (RDP_CB_DATA_RESPONSE_EVENT*)pEvent;

			// allocated memory will be freed by freerdp (see clipboard.OnDataResponse in client/common/cliprdr.c)
			byte* dataPtr = (byte*)Memory.Malloc(byteData.Length);
			Marshal.Copy(byteData, 0, (IntPtr)dataPtr, byteData.Length);
			dataResponseEvent->data = dataPtr;
			dataResponseEvent->size = (UInt32)byteData.Length;

			freerdp_channels_send_event(m_instance->context->channels, pEvent);
		}

		public unsafe byte[] GetClipboardFileContents(UInt32 streamId, UInt32 lindex, UInt32 flags, UInt64 position, UInt32 requestedSize, UInt32 clipDataId)
		{
			DebugFormat("GetClipboardFileContents: {0}", streamId);

			// Requests are serialized per stream id: a second call for the same id waits until the
			// first one's finally block removes it.
			lock (m_transactionMutex)
			{
				bool timedOut = WaitForCondition(() => !m_fileContentsStreamInProgress.Contains(streamId));
				if (timedOut)
				{
					throw new Exception("Timed out waiting for pending transaction to complete");
				}

				try
				{
					DebugFormat("GetClipboardFileContents: Sending file contents request");

					m_fileContentsStreamInProgress.Add(streamId);
					// Drops any leftover response for this id so that only a response to this
					// request can end the wait.
					m_fileContentsResponse.Remove(streamId);

					var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.FilecontentsRequest, IntPtr.Zero, null);
					var fileContentsRequestEvent = (RDP_CB_FILECONTENTS_REQUEST_EVENT*)pEvent;

					fileContentsRequestEvent->streamId = streamId;
					fileContentsRequestEvent->lindex = lindex;
					fileContentsRequestEvent->dwFlags = flags;
					// The 64-bit position is split into two 32-bit halves; for example 0x100000005
					// gives low 5 and high 1.
					fileContentsRequestEvent->nPositionLow = (UInt32)(position & 0xffffffff);
					fileContentsRequestEvent->nPositionHigh = (UInt32)(position >> 32);
					fileContentsRequestEvent->cbRequested = requestedSize;
					fileContentsRequestEvent->clipDataId = clipDataId;

					freerdp_channels_send_event(m_instance->context->channels, pEvent);

					timedOut = WaitForCondition(() => m_fileContentsResponse.ContainsKey(streamId));
					if (timedOut)
					{
						throw new Exception("Timed out waiting for response");
					}

					return m_fileContentsResponse[streamId];
				}
				finally
				{
					m_fileContentsResponse.Remove(streamId);
					m_fileContentsStreamInProgress.Remove(streamId);
					Monitor.PulseAll(m_transactionMutex);
				}
			}
		}

		public unsafe void SendClipboardFileContentsResponse(uint streamId, byte[] byteData)
		{
			DebugFormat("SendClipboardFileContentsResponse: {0} bytes", byteData.Length);

			var pEvent = freerdp_event_new((ushort)EventClass.ClipChannel, (ushort)ClipboardMessageType.FilecontentsResponse, IntPtr.Zero, null);

			var fileContentsResponseEvent = (RDP_CB_FILECONTENTS_RESPONSE_EVENT*)pEvent;

			// allocated memory will be freed by freerdp (see clipboard.OnDataResponse in client/common/cliprdr.c)
			byte* dataPtr = (byte*)Memory.Malloc(byteData.Length);
			Marshal.Copy(byteData, 0, (IntPtr)dataPtr, byteData.Length);

			fileContentsResponseEvent->streamId = streamId;
			fileContentsResponseEvent->data = dataPtr;
			fileContentsResponseEvent->size = (UInt32)byteData.Length;

			freerdp_channels_send_event(m_instance->context->channels, pEvent);
		}

		/// <summary>
		/// Message types without a case are ignored without any action.
		/// </summary>
		unsafe public void ProcessEvent(wMessage* channelEvent)
		{
			switch ((ClipboardMessageType)channelEvent->GetMessageType())
			{
				case ClipboardMessageType.ClipCaps:
					ProcessClipCapsEvent((RDP_CB_CLIP_CAPS*)channelEvent);
					break;
				case ClipboardMessageType.MonitorReady:
					ProcessMonitorReadyEvent((RDP_CB_MONITOR_READY_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.FormatList:
					ProcessFormatListEvent((RDP_CB_FORMAT_LIST_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.DataRequest:
					ProcessDataRequestEvent((RDP_CB_DATA_REQUEST_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.DataResponse:
					ProcessDataResponseEvent((RDP_CB_DATA_RESPONSE_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.FilecontentsRequest:
					ProcessFileContentsRequestEvent((RDP_CB_FILECONTENTS_REQUEST_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.FilecontentsResponse:
					ProcessFileContentsResponseEvent((RDP_CB_FILECONTENTS_RESPONSE_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.LockClipdata:
					ProcessLockClipDataEvent((RDP_CB_LOCK_CLIPDATA_EVENT*)channelEvent);
					break;
				case ClipboardMessageType.UnLockClipdata:
					ProcessUnlockClipDataEvent((RDP_CB_UNLOCK_CLIPDATA_EVENT*)channelEvent);
					break;
			}
		}

		unsafe void ProcessClipCapsEvent(RDP_CB_CLIP_CAPS* clipCapsEvent)
		{
			m_capabilities = (ClipboardCapabilities)clipCapsEvent->capabilities;
			DebugFormat("ProcessClipCapsEvent: {0} ({1:x})", m_capabilities, (uint)m_capabilities);
		}

		unsafe void ProcessMonitorReadyEvent(RDP_CB_MONITOR_READY_EVENT* monitorReadyEvent)
		{
			DebugFormat("ProcessMonitorReadyEvent");

			m_clipboardListener.ClipboardMonitorReady();
		}

		unsafe void ProcessFormatListEvent(RDP_CB_FORMAT_LIST_EVENT* formatListEvent)
		{
			ClipboardFormatList formats = new ClipboardFormatList();

			int index = 0;
			// At least 6 bytes must remain for another entry, a 4-byte id plus a 2-byte
			// terminator; a shorter tail is dropped.
			while (formatListEvent->raw_format_data_size - index >= 6)
			{
				// The id is assembled little-endian, so the bytes 0D 00 00 00 give 13.
				uint id =
					formatListEvent->raw_format_data[index] +
					((uint)formatListEvent->raw_format_data[index + 1] << 8) +
					((uint)formatListEvent->raw_format_data[index + 2] << 16) +
					((uint)formatListEvent->raw_format_data[index + 3] << 24);

				index += 4;

				var name = new List<byte>();

				// The name is read two bytes at a time until a zero UTF-16 unit; the bound stops
				// the read before index + 1 passes the end when the terminator is missing.
				while (index < formatListEvent->raw_format_data_size - 1 &&
					(formatListEvent->raw_format_data[index] != 0 || formatListEvent->raw_format_data[index + 1] != 0))
				{
					name.Add(formatListEvent->raw_format_data[index]);
					name.Add(formatListEvent->raw_format_data[index + 1]);
					index += 2;
				}

				// Skips the terminator so that index points at the next entry's id.
				index += 2;

				var f = new ClipboardFormatName { Id = id, Name = Encoding.Unicode.GetString(name.ToArray()) };

				formats.Add(f); 
			}

			DebugFormat("ProcessFormatListEvent: formats = {0}", formats);

			m_clipboardListener.ClipboardReceiveFormatList(formats);
		}

		unsafe void ProcessLockClipDataEvent(RDP_CB_LOCK_CLIPDATA_EVENT* lockClipdataEvent)
		{
			DebugFormat("ProcessLockClipdataEvent: id = {0}", lockClipdataEvent->clipDataId);

			m_clipboardListener.ClipboardLockClipData(lockClipdataEvent->clipDataId);
		}

		unsafe void ProcessUnlockClipDataEvent(RDP_CB_UNLOCK_CLIPDATA_EVENT* unlockClipdataEvent)
		{
			DebugFormat("ProcessUnlockClipdataEvent: id = {0}", unlockClipdataEvent->clipDataId);

			m_clipboardListener.ClipboardUnlockClipData(unlockClipdataEvent->clipDataId);
		}

		unsafe void ProcessDataRequestEvent(RDP_CB_DATA_REQUEST_EVENT* dataRequestEvent)
		{
			var format = (ClipboardFormat)dataRequestEvent->format;

			DebugFormat("ProcessDataRequestEvent: format = {0}", format);

			m_clipboardListener.ClipboardDataRequest(format);
		}

		unsafe void ProcessDataResponseEvent(RDP_CB_DATA_RESPONSE_EVENT* dataResponseEvent)
		{	
			DebugFormat("ProcessDataResponseEvent: size = {0}", dataResponseEvent->size);

			// The bytes are copied before the lock is taken. A size of zero gives an empty array,
			// which still counts as a response for the waiter.
			var data = new byte[dataResponseEvent->size];

			if (dataResponseEvent->size != 0)
			{
				Marshal.Copy((IntPtr)dataResponseEvent->data, data, 0, (int)dataResponseEvent->size);
			}

			lock (m_transactionMutex)
			{
				// A response arriving after a timeout, or without a request, finds the flag
				// cleared and is dropped.
				if (!this.m_transactionInProgress)
				{
					DebugFormat("ProcessDataResponseEvent: ignoring response -- nobody is waiting for it"); 
					return;
				}

				m_dataResponse = data;
				Monitor.PulseAll(m_transactionMutex);
			}
		}

		unsafe void ProcessFileContentsRequestEvent(RDP_CB_FILECONTENTS_REQUEST_EVENT* fileContentsRequestEvent)
		{
			DebugFormat("ProcessFileContentsRequestEvent: id = {0}, index = {1}, flags = {2}, position = {3}, requested = {4}, clipDataId = {5}",
				fileContentsRequestEvent->streamId,
				fileContentsRequestEvent->lindex,
				fileContentsRequestEvent->dwFlags,
				((UInt64)fileContentsRequestEvent->nPositionHigh << 32) + fileContentsRequestEvent->nPositionLow,
				fileContentsRequestEvent->cbRequested,
				fileContentsRequestEvent->clipDataId);

			// lock clipboard data if server doesn't support the CAN_LOCK_CLIPDATA capability
			bool canLock = m_capabilities.HasFlag(ClipboardCapabilities.CanLockClipdata);
			// Without the capability, each request gets a fresh id from the counter, replacing the
			// one in the event. The listener then locks and unlocks that id around the request,
			// and the finally block releases it even if the listener throws.
			if (!canLock)
			{
				m_clipDataId += 1;
				fileContentsRequestEvent->clipDataId = m_clipDataId;
				m_clipboardListener.ClipboardLockClipData(fileContentsRequestEvent->clipDataId);
			}

			try
			{
				m_clipboardListener.ClipboardFileContentsRequest(
					fileContentsRequestEvent->streamId,
					fileContentsRequestEvent->lindex,
					fileContentsRequestEvent->dwFlags,
					((UInt64)fileContentsRequestEvent->nPositionHigh << 32) + fileContentsRequestEvent->nPositionLow,
					fileContentsRequestEvent->cbRequested,
					fileContentsRequestEvent->clipDataId);
			}
			finally
			{
				if (!canLock)
				{
					m_clipboardListener.ClipboardUnlockClipData(fileContentsRequestEvent->clipDataId);
				}
			}
		}

		unsafe void ProcessFileContentsResponseEvent(RDP_CB_FILECONTENTS_RESPONSE_EVENT* fileContentsResponseEvent)
		{
			DebugFormat("ProcessFileContentsResponseEvent: size = {0}", fileContentsResponseEvent->size);

			var data = new byte[fileContentsResponseEvent->size];

			if (fileContentsResponseEvent->size != 0)
			{
				Marshal.Copy((IntPtr)fileContentsResponseEvent->data, data, 0, (int)fileContentsResponseEvent->size);
			}

			lock (m_transactionMutex)
			{
				// Only a stream registered by GetClipboardFileContents can receive data, so a
				// response to a timed-out request is discarded.
				if (!this.m_fileContentsStreamInProgress.Contains(fileContentsResponseEvent->streamId))
				{
					DebugFormat("ProcessDataResponseEvent: ignoring response -- nobody is waiting for it");
					return;
				}

				m_fileContentsResponse[fileContentsResponseEvent->streamId] = data;
				Monitor.PulseAll(m_transactionMutex);
			}

		}

		/// <summary>
		/// Renders bytes as space-separated lowercase hex; the bytes 0x0A and 0xFF give "0a ff".
		/// </summary>
		unsafe string BytesToString(Byte* data, UInt32 size)
		{
			var s = new StringBuilder();

			for (int i = 0; i < size; i++)
			{
				if (s.Length > 0)
					s.Append(" ");
				s.AppendFormat("{0:x2}", data[i]);
			}

			return s.ToString();
		}

		/// <summary>
		/// Must be called while holding m_transactionMutex, which Monitor.Wait requires. Returns
		/// true when the timeout expired before the condition held.
		/// </summary>
		private bool WaitForCondition(Func<bool> condition)
		{
			bool timedOut = false;

			var sw = Stopwatch.StartNew();
			// The condition is checked again after each wakeup, because PulseAll wakes waiters on
			// every condition. With a 15 second timeout and an unrelated wakeup at 4 seconds, the
			// next wait is about 11 seconds.
			while (!condition() && !timedOut)
			{
				var remaining = TransactionTimeout - sw.Elapsed;
				if (remaining > TimeSpan.Zero)
				{
					DebugFormat("Waiting for condition with timeout of {0}", remaining);
					timedOut = !Monitor.Wait(m_transactionMutex, remaining);
					DebugFormat("Wait timed out: {0}", timedOut);
				}
				else
				{
					DebugFormat("Timed out");
					timedOut = true;
				}
			}

			return timedOut;
		}

		/// <summary>
		/// Messages are dropped until SetClipboardInterface supplies a listener; formatting is
		/// deferred to ArgsFormat.
		/// </summary>
		private void DebugFormat(string format, params object[] args)
		{
			if (m_clipboardListener != null)
			{
				m_clipboardListener.Log(LogLevel.Debug, "Clipboard: {0}", new ArgsFormat(format, args));
			}
		}
	}


	/// <summary>
	/// List of format ids with optional names, used for sending and receiving format lists.
	/// </summary>
	public class ClipboardFormatList : List<ClipboardFormatName>
	{
		public ClipboardFormatList() { }

		public ClipboardFormatList(IEnumerable<ClipboardFormatName> formats) : base(formats) { }

		/// <summary>
		/// Lists entries as the id, or id-name when a name is present; ids 1 and 5 named "A" give
		/// "1, 5-A".
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var f in this)
			{
				if (sb.Length > 0)
					sb.Append(", ");

				sb.Append(f.Id);

				if (!string.IsNullOrEmpty(f.Name))
				{
					sb.Append("-");
					sb.Append(f.Name);
				}
			}

			return sb.ToString();
		}
	}
}
