/*
 * Wraps a native YubiKey personalization library through P/Invoke. It computes a six-digit
 * time-based passcode from a slot's HMAC-SHA-1 challenge-response on a worker thread, probes slot
 * state and device presence, and programs a slot with an HMAC secret. StartQuery marks the shared
 * _queryResult as Pending and starts QueryThread, which publishes its finished result under
 * _thisLock; callers read that result by polling PollResults. Every device operation pairs
 * Initialize with UnInitialize, so the library is released after each call rather than held open.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class implements the interfaces into the YubiKey native libraries.
    /// </summary>
    public class YubiKey
    {
        /// <summary>
        /// Prepended to every error message this class produces, whether from library error codes,
        /// caught exceptions or failed programming.
        /// </summary>
        public static readonly string YubiKeyErrorPrefix = @"YubiKey™ error: ";

        /// <summary>
        /// Counting origin for the time-step counter in QueryThread.
        /// </summary>
        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Static, so one lock is shared by every YubiKey instance, even though each instance has
        /// its own _queryResult.
        /// </summary>
        private static readonly object _thisLock = new object();

        // YubiKey™ error codes.
        private const int YK_EUSBERR = 1;
        private const int YK_EWRONGSIZ = 2;
        private const int YK_EWRITEERR = 3;
        private const int YK_ETIMEOUT = 4;
        private const int YK_ENOKEY = 5;
        private const int YK_EFIRMWARE = 6;
        private const int YK_ENOMEM = 7;
        private const int YK_ENOSTATUS = 8;
        private const int YK_ENOTYETIMPL = 9;
        private const int YK_ECHECKSUM = 10;
        private const int YK_EWOULDBLOCK = 11;
        private const int YK_EINVALIDCMD = 12;
        private const int YK_EMORETHANONE = 13;
        private const int YK_ENODATA = 14;

        // Yubico DLL key commands for HMAC-SHA-1 short challenge.
        private const byte SLOT_CHAL_HMAC1 = 0x30;
        /// <summary>
        /// Selected by QueryThread for any slot value other than 0.
        /// </summary>
        private const byte SLOT_CHAL_HMAC2 = 0x38;

        // Yubico DLL key commands for write configuration.
        private const byte SLOT_CONFIG = 0x01;
        /// <summary>
        /// Selected by Program for any slot value other than 0.
        /// </summary>
        private const byte SLOT_CONFIG2 = 0x03;

        // YubiKey™ library path
        private const string _dllPath = @"libykpers-1-1.dll";
        // YubiKey™ library return code for OK.
        private const int _ykOk = 1;
        // HMAC-SHA-1 length.
        private const int _hmacSha1Length = 20;
        // TOTP algorithm parameter
        private const int _timeStep = 30;
        // Full YubiKey response is 20 byte HMAC + random, we only need the HMAC.
        private const int _libHmacSha1RespLength = _hmacSha1Length + 20;
        // MFA will expect 6 digit otp
        private const int _passcodeLength = 6;
        // Length of access code parameter to YubiKey™ library.
        private const int _accessCodeLen = 6;
        // YubiKey™ library function parameters.
        private const int YK_MAY_BLOCK = 1;
        private const int YK_WOULD_NOT_BLOCK = 0;

        /// <summary>
        /// This structure hold status of YubiKey™ quered results.
        /// </summary>
        public struct QueryResult
        {
            /// <summary>
            /// Unknown is value 0, so a freshly constructed instance reports Unknown, and
            /// StartQuery treats that as not pending.
            /// </summary>
            public enum ApiResult : int
            {
                Unknown = 0,
                Success,
                Failure,
                Pending,
            }

            /// <summary>
            /// Passcode and SerialNum are filled only on Success; ErrMessage is filled only on
            /// failure.
            /// </summary>
            public ApiResult Result; // Query result.
            public string Passcode; // Same as OTP.
            public uint SerialNum; // The YubiKey™ device serial number.
            public string ErrMessage; // The error message.
        };

        /// <summary>
        /// Each import binds to the library named by _dllPath; handles returned as IntPtr belong to
        /// native code and are released only through the matching close or free import.
        /// </summary>
        [DllImport(_dllPath, EntryPoint = @"yk_init")]
        private static extern int yk_init();

        [DllImport(_dllPath, EntryPoint = @"yk_open_first_key")]
        private static extern IntPtr yk_open_first_key();

        [DllImport(_dllPath, EntryPoint = @"yk_get_serial")]
        private static extern int yk_get_serial(IntPtr ykPtr, uint slot, uint flags, out IntPtr serial);

        /// <summary>
        /// Returns a pointer to the library's last error number; GetLastYubiKeyError and
        /// GetSlotInfo read it with Marshal.ReadInt32 right after a failed call.
        /// </summary>
        [DllImport(_dllPath, EntryPoint = @"_yk_errno_location")]
        private static extern IntPtr _yk_errno_location();

        /// <summary>
        /// Returns a pointer to an ANSI string, which GetLastYubiKeyError reads with
        /// PtrToStringAnsi.
        /// </summary>
        [DllImport(_dllPath, EntryPoint = @"yk_strerror")]
        private static extern IntPtr yk_strerror(int errnum);

        [DllImport(_dllPath, EntryPoint = @"yk_close_key")]
        private static extern int yk_close_key(IntPtr ykPtr);

        [DllImport(_dllPath, EntryPoint = @"yk_release")]
        private static extern int yk_release();

        /// <summary>
        /// Both buffers are managed arrays passed with explicit lengths; the native side writes the
        /// response into the response array.
        /// </summary>
        [DllImport(_dllPath, EntryPoint = @"yk_challenge_response")]
        private static extern int yk_challenge_response(IntPtr ykPtr, byte ykCmd, int mayBlock, uint challengeLen, byte[] challenge, uint responseLen, byte[] response);

        [DllImport(_dllPath, EntryPoint = @"ykds_alloc")]
        private static extern IntPtr ykds_alloc();

        [DllImport(_dllPath, EntryPoint = @"ykp_alloc")]
        private static extern IntPtr ykp_alloc();

        [DllImport(_dllPath, EntryPoint = @"yk_get_status")]
        private static extern int yk_get_status(IntPtr ykPtr, IntPtr statusPtr);

        [DllImport(_dllPath, EntryPoint = @"ykp_configure_version")]
        private static extern void ykp_configure_version(IntPtr configPtr, IntPtr statusPtr);

        [DllImport(_dllPath, EntryPoint = @"ykp_configure_command")]
        private static extern int ykp_configure_command(IntPtr configPtr, byte command);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_extflag_SERIAL_API_VISIBLE")]
        private static extern int ykp_set_extflag_SERIAL_API_VISIBLE(IntPtr configPtr, bool state);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_extflag_ALLOW_UPDATE")]
        private static extern int ykp_set_extflag_ALLOW_UPDATE(IntPtr configPtr, bool state);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_tktflag_CHAL_RESP")]
        private static extern int ykp_set_tktflag_CHAL_RESP(IntPtr configPtr, bool state);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_cfgflag_CHAL_HMAC")]
        private static extern int ykp_set_cfgflag_CHAL_HMAC(IntPtr configPtr, bool state);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_cfgflag_HMAC_LT64")]
        private static extern int ykp_set_cfgflag_HMAC_LT64(IntPtr configPtr, bool state);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_cfgflag_CHAL_BTN_TRIG")]
        private static extern int ykp_set_cfgflag_CHAL_BTN_TRIG(IntPtr configPtr, bool state);

        [DllImport(_dllPath, EntryPoint = @"ykp_set_access_code")]
        private static extern int ykp_set_access_code(IntPtr configPtr, byte[] accessCode, uint accessCodeLength);

        [DllImport(_dllPath, EntryPoint = @"ykp_HMAC_key_from_raw", CharSet = CharSet.Ansi)]
        private static extern int ykp_HMAC_key_from_raw(IntPtr configPtr, byte[] key);

        /// <summary>
        /// The accessCode argument may be null when Program is called without an access code.
        /// </summary>
        [DllImport(_dllPath, EntryPoint = @"yk_write_command")]
        private static extern int yk_write_command(IntPtr ykPtr, IntPtr coreConfigPtr, byte command, byte[] accessCode);

        [DllImport(_dllPath, EntryPoint = @"ykp_free_config")]
        private static extern int ykp_free_config(IntPtr configPtr);

        [DllImport(_dllPath, EntryPoint = @"ykds_free")]
        private static extern int ykds_free(IntPtr statusPtr);

        /// <summary>
        /// Gives the core configuration derived from configPtr, which is what yk_write_command
        /// takes; only configPtr itself is freed afterwards.
        /// </summary>
        [DllImport(_dllPath, EntryPoint = @"ykp_core_config")]
        private static extern IntPtr ykp_core_config(IntPtr configPtr);

        /// <summary>
        /// Written by StartQuery and QueryThread and read by PollResults, always while holding
        /// _thisLock.
        /// </summary>
        private YubiKey.QueryResult _queryResult;

        /// <summary>
        /// Turns the library's current error number into a prefixed message. Device-related codes
        /// get fixed user-facing text, the remaining listed codes use the library's own
        /// description, and anything else, including 0, falls to the default. For example, error 42
        /// yields "YubiKey™ error: A YubiKey™ error 42 occurred."
        /// </summary>
        private string GetLastYubiKeyError()
        {
            string message = null;
            int error = Marshal.ReadInt32(_yk_errno_location());

            switch (error)
            {
                case YK_EWRITEERR:
                    message = @"An error occurred when writing the YubiKey™ device. Please check the device or try another one.";
                    break;
                case YK_ENOKEY:
                    message = @"YubiKey™ is not detected. Please insert a YubiKey™ device into an available USB port on your computer.";
                    break;
                case YK_EFIRMWARE:
                    message = @"An unsupported firmware version detected on this YubiKey™ device. Please try another device.";
                    break;
                case YK_EMORETHANONE:
                    message = @"More than one YubiKey™ devices are detected on your computer. Please insert only one YubiKey™ into an available USB port.";
                    break;
                case YK_ENODATA:
                    message = @"An error occurred when reading the YubiKey™ device. Please check the device or try another one.";
                    break;
                case YK_EUSBERR:
                    message = @"A YubiKey™ USB error occurred.";
                    break;
                case YK_ETIMEOUT:
                    message = @"A YubiKey™ timeout occurred.";
                    break;
                case YK_EWRONGSIZ:
                case YK_ENOMEM:
                case YK_ENOSTATUS:
                case YK_ENOTYETIMPL:
                case YK_ECHECKSUM:
                case YK_EWOULDBLOCK:
                case YK_EINVALIDCMD:
                    // The library text gets its first letter capitalized and a leading ": ", so a
                    // description "abc" gives "...library error occurred: Abc."; a null or empty
                    // description leaves just "...library error occurred."
                    string desc = Marshal.PtrToStringAnsi(yk_strerror(error));
                    if (!String.IsNullOrEmpty(desc))
                        desc = @": " + Char.ToUpper(desc[0]) + desc.Substring(1);
                    message = @"A YubiKey™ library error occurred" + desc + @".";
                    break;
                default:
                    message = String.Format(@"A YubiKey™ error {0} occurred.", error);
                    break;
            }
            return String.Concat(YubiKeyErrorPrefix, message);
        }

        /// <summary>
        /// Returns IntPtr.Zero when yk_init returns 0 or no key could be opened. Callers still call
        /// UnInitialize afterwards because it releases the library regardless.
        /// </summary>
        private IntPtr Initialize()
        {
            IntPtr ykPtr = IntPtr.Zero;
            if (yk_init() != 0)
            {
                ykPtr = yk_open_first_key();
            }
            return ykPtr;
        }

        /// <summary>
        /// The key is closed only if it was opened, but yk_release runs on every call.
        /// </summary>
        private void UnInitialize(IntPtr ykPtr)
        {
            if (ykPtr != IntPtr.Zero)
                yk_close_key(ykPtr);
            yk_release();
        }

        /// <summary>
        /// Reads the serial through an out pointer-sized value and narrows it with ToInt32; returns
        /// 0 when the library call fails, so a result of 0 also stands for failure.
        /// </summary>
        private uint GetSerialNum(IntPtr ykPtr)
        {
            uint serialNum = 0;
            IntPtr tmpIntPtr = IntPtr.Zero;
            if (yk_get_serial(ykPtr, 0, 0, out tmpIntPtr) == _ykOk)
            {
                serialNum = (uint)tmpIntPtr.ToInt32();
            }
            return serialNum;
        }

        /// <summary>
        /// Returns false only when no device could be opened. Otherwise it sends a throwaway
        /// challenge: success means the slot answers without a touch, a would-block failure means
        /// it answers only after a touch, and any other failure leaves inUse false while still
        /// returning true.
        /// </summary>
        private bool GetSlotInfo(byte ykCommand, out bool inUse, out bool requiresTouch)
        {
            bool status = false;
            inUse = false;
            requiresTouch = false;
            IntPtr ykPtr = Initialize();
            if (ykPtr != IntPtr.Zero)
            {
                status = true;
                // 64 / 8 gives an 8-byte all-zero challenge, the same length as the time counter
                // QueryThread sends.
                byte[] noneChal = new byte[64 / 8];
                byte[] output = new byte[_libHmacSha1RespLength];
                // mayBlock is 0, so a slot waiting for a touch fails at once with YK_EWOULDBLOCK
                // instead of waiting.
                switch (yk_challenge_response(ykPtr, ykCommand, 0, (uint)noneChal.Length, noneChal, (uint)output.Length, output))
                {
                    case _ykOk:
                        inUse = true;
                        break;
                    default:
                        if (YK_EWOULDBLOCK == Marshal.ReadInt32(_yk_errno_location()))
                        {
                            inUse = true;
                            requiresTouch = true;
                        }
                        break;
                }
            }
            UnInitialize(ykPtr);
            return status;
        }

        /// <summary>
        /// Runs on its own thread. It builds the whole result in a local struct and publishes it
        /// once under the lock, so PollResults sees either Pending or a complete result. The result
        /// stays Failure unless every step succeeds.
        /// </summary>
        private void QueryThread(short slot)
        {
            YubiKey.QueryResult tmpResult = new YubiKey.QueryResult();
            tmpResult.Result = YubiKey.QueryResult.ApiResult.Failure;
            // Get current Epoch time counter - yubikey requires counter
            // be represented in big endian array of bytes
            long epochCounter = (long)(DateTime.UtcNow - _unixEpoch).TotalSeconds / _timeStep;
            // The counter is 8 bytes; on little-endian hosts it is reversed, so 33,333,334 is sent
            // as 00 00 00 00 01 FC A0 56.
            byte[] epochTimeCounter = BitConverter.GetBytes(epochCounter);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(epochTimeCounter);

            // Get a YubiKey™ reference.
            byte[] output = new byte[_libHmacSha1RespLength];
            // Slot 0 selects the first slot's challenge command; any other value selects the
            // second.
            byte ykCommand = slot == 0 ? SLOT_CHAL_HMAC1 : SLOT_CHAL_HMAC2;
            IntPtr ykPtr = IntPtr.Zero;
            try
            {
                ykPtr = Initialize();
                if (ykPtr != IntPtr.Zero)
                {
                    // YK_MAY_BLOCK lets the call wait for a touch, which is why the query runs off
                    // the caller's thread. The first 20 output bytes are the HMAC; the offset
                    // taken from the low nibble of byte 19 is 0 to 15, so the four bytes read stay
                    // inside the HMAC. The 31-bit value modulo 1,000,000 is formatted with
                    // "000000", so 1234 becomes "001234".
                    if (yk_challenge_response(ykPtr, ykCommand, YK_MAY_BLOCK, (uint)epochTimeCounter.Length, epochTimeCounter, (uint)output.Length, output) == _ykOk)
                    {
                        // Per OATH-HOTP spec...
                        // the lower 4 bits of the last HMAC byte
                        // give the HOTP offset
                        int offset = output[_hmacSha1Length - 1] & 0x0F;

                        // Grab 4 bytes at the HOTP offset and convert to a number,
                        // ignoring the most significant bit as the OATH spec instructs
                        int HOTP = ((output[offset] & 0x7f) << 24) |
                            ((output[offset + 1] & 0xff) << 16) |
                            ((output[offset + 2] & 0xff) << 8) |
                            (output[offset + 3] & 0xff);

                        // grab the last 6 digits
                        tmpResult.Passcode = (HOTP % (int)Math.Pow(10, _passcodeLength)).ToString(new string('0', _passcodeLength));

                        // Read while the key is still open; a failure here leaves SerialNum at 0
                        // but the result still Success.
                        tmpResult.SerialNum = GetSerialNum(ykPtr);
                        tmpResult.Result = YubiKey.QueryResult.ApiResult.Success;
                    }
                    else
                        tmpResult.ErrMessage = GetLastYubiKeyError();
                }
                else
                    tmpResult.ErrMessage = GetLastYubiKeyError();
            }
            catch (Exception ex)
            {
                // Any exception, such as DllNotFoundException when the library cannot be loaded,
                // becomes ErrMessage with Result left as Failure.
                tmpResult.ErrMessage = YubiKeyErrorPrefix + @"Exception occurred while querying the YubiKey™: " + ex.Message;
            }
            finally
            {
                UnInitialize(ykPtr);
            }
            // Publishing here replaces the Pending state set by StartQuery.
            lock (_thisLock)
            {
                _queryResult = tmpResult;
            }
        }

        /// <summary>
        /// Kick off a asynchronous YubiKey™ query.
        /// </summary>
        /// <param name="slot">The YubiKey™ slot to be queried.</param>
        /// <returns>Whether or not the query has been triggered.</returns>
        public bool StartQuery(short slot)
        {
            bool success = false;
            lock (_thisLock)
            {
                // Only one query per instance runs at a time. Pending is set before the thread
                // starts, so a second call returns false until QueryThread publishes a result.
                if (_queryResult.Result != YubiKey.QueryResult.ApiResult.Pending)
                {
                    _queryResult.Result = YubiKey.QueryResult.ApiResult.Pending;
                    // A new Thread is a foreground thread by default, so a query waiting for a
                    // touch keeps the process alive until it finishes.
                    Thread t = new Thread(() => QueryThread(slot));
                    t.Start();
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Poll the YubiKey™ query results.
        /// </summary>
        /// <returns>Return the query result in a copy.</returns>
        public QueryResult PollResults()
        {
            lock (_thisLock)
            {
                // QueryResult is a struct, so the caller gets a copy that later updates do not
                // change.
                return _queryResult;
            }
        }

        /// <summary>
        /// Get YubiKey™ slot 1 information.
        /// </summary>
        /// <param name="inUse">Slot 1 is used or not.</param>
        /// <param name="requiresTouch">Slot 1 requires touch mode.</param>
        /// <returns>True/false for success/failure.</returns>
        public bool GetSlot1Info(out bool inUse, out bool requiresTouch)
        {
            // Uses the slot-1 challenge command, without blocking for a touch.
            return GetSlotInfo(SLOT_CHAL_HMAC1, out inUse, out requiresTouch);
        }

        /// <summary>
        /// Get YubiKey™ slot 2 information.
        /// </summary>
        /// <param name="inUse">Slot 2 is used or not.</param>
        /// <param name="requiresTouch">Slot 2 requires touch mode.</param>
        /// <returns>True/false for success/failure.</returns>
        public bool GetSlot2Info(out bool inUse, out bool requiresTouch)
        {
            // Uses the slot-2 challenge command, without blocking for a touch.
            return GetSlotInfo(SLOT_CHAL_HMAC2, out inUse, out requiresTouch);
        }

        /// <summary>
        /// Check if YubiKey™ is in USB port.
        /// </summary>
        /// <param name="errMessage">Error message retrieved when failed.</param>
        /// <returns>True/false for success/failure.</returns>
        public bool IsInserted(out string errMessage)
        {
            // Succeeds when the library initialized and a key opened; the device is closed again
            // before returning, so this only reports presence.
            bool status = false;
            errMessage = "";
            IntPtr ykPtr = Initialize();

            if (ykPtr == IntPtr.Zero)
                errMessage = GetLastYubiKeyError();
            else
                status = true;
            
            UnInitialize(ykPtr);
            return status;
        }

        /// <summary>
        /// Program YubiKey™.
        /// </summary>
        /// <param name="slot">YubiKey™ slot.</param>
        /// <param name="secret">Secret key to be programmed to YubiKey™.</param>
        /// <param name="accessCode">Access code string.</param>
        /// <param name="touch">Whether or not touch mode is on.</param>
        /// <param name="serialNum">YubiKey™ serial number.</param>
        /// <param name="errMessage">Error message.</param>
        /// <returns>True/false for success/failure.</returns>
        public bool Program(short slot, byte[] secret, byte[] accessCode, bool touch, out uint serialNum, out string errMessage)
        {
            // Performs a fixed sequence: read the device status, derive the configuration version
            // from it, choose the write command, set the flags, access code and HMAC key, then
            // write. The first failing step throws a specific message, which the catch wraps with
            // the slot number. The finally block frees whatever was allocated, on success and on
            // failure alike.
            bool status = false;
            serialNum = 0;
            errMessage = "";
            IntPtr ykPtr = IntPtr.Zero, statusPtr = IntPtr.Zero, cfgPtr = IntPtr.Zero;
            try
            {
                ykPtr = Initialize();
                statusPtr = ykds_alloc();
                cfgPtr = ykp_alloc();

                // A null accessCode is allowed and skips setting one; otherwise it must be exactly
                // 6 bytes.
                if ((accessCode != null) && (accessCode.Length != _accessCodeLen))
                    throw new Exception(String.Format(@"Access code lengths must be {0} bytes.", _accessCodeLen));

                if (yk_get_status(ykPtr, statusPtr) != _ykOk)
                    throw new Exception(@"Unable to get the device status. Is YubiKey™ inserted into an available USB port on your computer?");

                // Uses the status just read, so the configuration must be built after
                // yk_get_status succeeds.
                ykp_configure_version(cfgPtr, statusPtr);

                // Slot 0 writes with the first configuration command; any other value uses the
                // second.
                byte ykCommand = slot == 0 ? SLOT_CONFIG : SLOT_CONFIG2;

                if (ykp_configure_command(cfgPtr, ykCommand) != _ykOk)
                    throw new Exception(@"Unable to configure the command.");

                if (ykp_set_extflag_SERIAL_API_VISIBLE(cfgPtr, true) != _ykOk)
                    throw new Exception(@"Unable to set the serial number visible.");

                if (ykp_set_extflag_ALLOW_UPDATE(cfgPtr, true) != _ykOk)
                    throw new Exception(@"Unable to allow the update.");

                // The same array is used both as the code set in the configuration and as the code
                // supplied to yk_write_command.
                if ((accessCode != null) && (ykp_set_access_code(cfgPtr, accessCode, _accessCodeLen) != _ykOk))
                    throw new Exception(@"Unable to set access code.");

                if (ykp_set_tktflag_CHAL_RESP(cfgPtr, true) != _ykOk)
                    throw new Exception(@"Unable to set challenge-response flag.");

                if (ykp_set_cfgflag_CHAL_HMAC(cfgPtr, true) != _ykOk)
                    throw new Exception(@"Unable to set HMAC challenge flag.");

                if (ykp_set_cfgflag_HMAC_LT64(cfgPtr, true) != _ykOk)
                    throw new Exception(@"Unable to limit HMAC-SHA1 data length.");

                // Follows the touch argument; GetSlotInfo later reports such a slot as
                // requiresTouch.
                if (ykp_set_cfgflag_CHAL_BTN_TRIG(cfgPtr, touch) != _ykOk)
                    throw new Exception(@"Unable to set touch state.");

                // Unlike the other calls, success here is checked as 0 rather than _ykOk (1).
                if (ykp_HMAC_key_from_raw(cfgPtr, secret) != 0)
                    throw new Exception(@"Unable to set HMAC key.");

                if (yk_write_command(ykPtr, ykp_core_config(cfgPtr), ykCommand, accessCode) != _ykOk)
                    throw new Exception(@"Unable to write configuration to the device. Is your device protected with a configuration protection access code?");

                serialNum = GetSerialNum(ykPtr);
                status = true;
            }
            catch (Exception ex)
            {
                // Slot is shown one-based, so slot 0 reports "Slot 1".
                errMessage = YubiKeyErrorPrefix + String.Format(@"Programming the YubiKey™ Slot {0} failed. {1}", (slot + 1), ex.Message);
            }
            finally
            {
                // Each native allocation is freed only if it was made, and UnInitialize runs last,
                // after the structures are released.
                if (statusPtr != IntPtr.Zero)
                    ykds_free(statusPtr);

                if (cfgPtr != IntPtr.Zero)
                    ykp_free_config(cfgPtr);
                
                UnInitialize(ykPtr);
            }
            return status;
        }
    }
}
