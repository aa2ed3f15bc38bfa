/*
 * Runs DNS lookups through the Windows DnsQuery_W function and turns the native record list it
 * returns into managed record objects. QueryStringRecord fixes the query options and packs the
 * outcome into a DnsQueryResult. QueryDns walks the linked list node by node, reads each header to
 * pick a record class, and hands that class a pointer to the data that follows the header. Each
 * record class copies its strings into managed memory when it is built, which lets the native list
 * be freed in a finally block after the walk. Failures inside the query and the walk come back as
 * text in Error rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// Holds the outcome of one query. Results is a new list copied from the sequence handed in, so
    /// later changes to that sequence don't show here.
    /// </summary>
    public class DnsQueryResult
    {
        public List<DnsRecord> Results { get; private set; }
        public string Error { get; private set; }
        public QueryTypes DnsQueryType { get; private set; }
        public string Argument { get; private set; }
        public TimeSpan QueryResponseTime { get; private set; }

        public DnsQueryResult(QueryTypes dnsQueryType, string argument, IEnumerable<DnsRecord> results, string error, TimeSpan queryResponseTime)
        {
            Results = new List<DnsRecord>(results);
            DnsQueryType = dnsQueryType;
            Argument = argument;
            Error = error;
            QueryResponseTime = queryResponseTime;
        }
    }

    public class DnsApi
    {
        /// <summary>
        /// Byte size of the native header that comes before each record's data: two pointers, two
        /// 16-bit fields and three 32-bit fields. In a 64-bit process that is 8+8+2+2+4+4+4 = 32,
        /// and in a 32-bit process 24. Every record's data is read at this offset from the record
        /// start.
        /// </summary>
        private static readonly int DNS_QUERY_RESPONSE_HEADER_SIZE = IntPtr.Size + IntPtr.Size + 2 + 2 + 4 + 4 + 4;

        public class DnsPtrData : DnsRecord
        {
            private TEXT ptrData;
            internal DnsPtrData(IntPtr ptr) : base(QueryTypes.DNS_TYPE_PTR)
            {
                // The data starts with one wide-string pointer. PtrToStructure copies that string
                // into a managed string, so the object no longer depends on native memory.
                this.ptrData = (TEXT)Marshal.PtrToStructure(ptr, typeof(TEXT));
            }

            public string PtrData
            {
                get { return ptrData.PtrData; }
            }

            public override string ToString()
            {
                return PtrData;
            }
        }

        /// <summary>
        /// CNAME data has the same single-string layout as PTR data, so it is read through
        /// DnsPtrData.
        /// </summary>
        public class DnsCnameData : DnsRecord
        {
            private DnsPtrData cName;
            internal DnsCnameData(IntPtr ptr)
                : base(QueryTypes.DNS_TYPE_CNAME)
            {
                this.cName = new DnsPtrData(ptr);
            }

            public string CName
            {
                get { return cName.PtrData; }
            }

            public override string ToString()
            {
                return CName;
            }
        }

        /// <summary>
        /// NS data is read the same way, through DnsPtrData.
        /// </summary>
        public class DnsNsData : DnsRecord
        {
            private DnsPtrData ns;
            internal DnsNsData(IntPtr ptr) : base(QueryTypes.DNS_TYPE_NS)
            {
                ns = new DnsPtrData(ptr);
            }

            public string NameServer
            {
                get { return ns.PtrData; }
            }

            public override string ToString()
            {
                return NameServer;
            }
        }

        public class DnsTxtData : DnsRecord
        {
            private string text;
            internal DnsTxtData(IntPtr ptr)
                : base(QueryTypes.DNS_TYPE_TXT)
            {
                // The pointer passed in is the address of an array slot holding a string pointer.
                // This reads the string that the slot points to.
                this.text = Marshal.PtrToStringAuto(Marshal.ReadIntPtr(ptr));
            }

            public string Text
            {
                get { return text; }
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// HINFO strings sit in pointer slots laid out the same way as TXT strings, so each slot is
        /// read through DnsTxtData.
        /// </summary>
        public class DnsHinfoData : DnsRecord
        {
            private DnsTxtData hinfo;
            internal DnsHinfoData(IntPtr ptr) : base(QueryTypes.DNS_TYPE_HINFO)
            {
                hinfo = new DnsTxtData(ptr);
            }

            public string HInfo
            {
                get { return hinfo.Text; }
            }

            public override string ToString()
            {
                return HInfo;
            }
        }

        public class DnsSrvData : DnsRecord
        {
            DNS_SRV_DATA_RECORD srvData;

            public string nameTarget { get { return srvData.nameTarget.ToString(); } }
            public int priority { get { return srvData.priority; } }
            public int weight { get { return srvData.weight; } }
            public int port { get { return srvData.port; } }
            public int pad { get { return srvData.pad; } }

            internal DnsSrvData(IntPtr ptr) : base(QueryTypes.DNS_TYPE_SRV)
            {
                srvData = (DNS_SRV_DATA_RECORD)Marshal.PtrToStructure(ptr, typeof(DNS_SRV_DATA_RECORD));
            }

            public override string ToString()
            {
                return srvData.ToString();
            }
        }

        /// <summary>
        /// A wide-string target pointer followed by four 16-bit fields, read straight from the data
        /// that follows an SRV record's header.
        /// </summary>
        private struct DNS_SRV_DATA_RECORD
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string nameTarget;
            public ushort priority;
            public ushort weight;
            public ushort port;
            public ushort pad;
            public string ToString()
            {
                return String.Format("NameTraget:{0}, Priority:{1}, Weight{2}, Port{3}, Pad:{4}",
                    nameTarget, priority, weight, port, pad);
            }
        }

        /// <summary>
        /// A single wide-string field, used to read PTR, CNAME and NS data.
        /// </summary>
        private struct TEXT
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string PtrData;
            public string ToString()
            {
                return PtrData;
            }
        }
         
        private struct DNS_HINFO_DATA_RECORD
        { 
            public DNS_TXT_DATA_RECORD hInfo;
        }

        /// <summary>
        /// Only pNext and wType are used by the walk. The data offset comes from
        /// DNS_QUERY_RESPONSE_HEADER_SIZE rather than from Marshal.SizeOf of this struct.
        /// </summary>
        private struct DNS_QUERY_RESPONSE_HEADER
        {
            public IntPtr pNext;
            public string pName;
            public QueryTypes wType;
            public short wDataLength;
            public int flags;
            public int dwTtl;
            public int dwReserved;
        }
        /// <summary>
        /// The walk treats pTxtDataArray as the first of dwStringCount pointer slots laid out back
        /// to back, IntPtr.Size apart.
        /// </summary>
        private struct DNS_TXT_DATA_RECORD
        {
            public int dwStringCount;
            public IntPtr pTxtDataArray;
        }

        /// <summary>
        /// Only DNS_FREE_RECORD_LIST is used, to release the whole list that DnsQuery returns.
        /// </summary>
        private enum DnsFreeType
        {
            DNS_FREE_FLAT = 0,
            DNS_FREE_RECORD_LIST = 1,
            DNS_FREE_PARSED_MESSAGE_FIELDS = 2,
        }

        [Flags]
        private enum QueryOptions
        {
            DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 1,
            DNS_QUERY_BYPASS_CACHE = 8,
            DNS_QUERY_DONT_RESET_TTL_VALUES = 1048576,
            DNS_QUERY_NO_HOSTS_FILE = 64,
            DNS_QUERY_NO_LOCAL_NAME = 32,
            DNS_QUERY_NO_NETBT = 128,
            DNS_QUERY_NO_RECURSION = 4,
            DNS_QUERY_NO_WIRE_QUERY = 16,
            DNS_QUERY_RESERVED = -16777216,
            DNS_QUERY_RETURN_MESSAGE = 512,
            DNS_QUERY_STANDARD = 0,
            DNS_QUERY_TREAT_AS_FQDN = 4096,
            DNS_QUERY_USE_TCP_ONLY = 2,
            DNS_QUERY_WIRE_ONLY = 256,
        }

        /// <summary>
        /// Returns 0 on success or a Win32 error code. Passing 0 for aipServers and pReserved sends
        /// null pointers.
        /// </summary>
        [DllImport("dnsapi", CharSet = CharSet.Unicode, EntryPoint = "DnsQuery_W", ExactSpelling = true, SetLastError = true)]
        private static extern int DnsQuery(
            [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszName, QueryTypes wType, 
            QueryOptions options, int aipServers, ref IntPtr ppQueryResults, int pReserved);

        [DllImport("dnsapi", CharSet = CharSet.Auto, SetLastError = true)]
        static extern void DnsRecordListFree(IntPtr pRecordList, DnsFreeType FreeType);

        /// <summary>
        /// Skips the resolver cache and the hosts file and asks for a wire lookup only. When Error
        /// is set, Results holds the records read before the failure, which may be none.
        /// </summary>
        public static DnsQueryResult QueryStringRecord(string fqdn, QueryTypes qType)
        {
            List<DnsRecord> results;
            TimeSpan responseTime;
            string error;
            DnsApi.QueryDns(fqdn, qType, QueryOptions.DNS_QUERY_BYPASS_CACHE | QueryOptions.DNS_QUERY_NO_HOSTS_FILE | QueryOptions.DNS_QUERY_WIRE_ONLY, out results, out responseTime, out error);
            return new DnsQueryResult(qType, fqdn, results, error, responseTime);
        }

        private  static  void QueryDns(string fqdn, QueryTypes recordTypes, QueryOptions queryOptions, out List<DnsRecord> returnValues, out TimeSpan responseTime, out string error)
        {
            error = null;
            returnValues = new List<DnsRecord>();
            IntPtr ptr = IntPtr.Zero;
            IntPtr responsePointer = IntPtr.Zero;

            // Timing covers only the native call: the watch stops right after DnsQuery returns, or
            // in the catch if the call itself threw.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                int WinError = DnsQuery(ref fqdn, recordTypes, queryOptions, 0, ref ptr, 0);
                stopwatch.Stop();
                if (WinError != 0)
                {
                    // A nonzero code becomes a Win32Exception, which the catch below turns into
                    // the Error text.
                    throw new Win32Exception(WinError);
                }

                //ptr 为查询到的记录列表的首地址 
                responsePointer = ptr;
                while (! responsePointer.Equals(IntPtr.Zero))
                { 
                    //循环读取每个记录项信息，DNS_RECORD的定义向官方文档中所写的那样给出，是一个链表结构 
                    DNS_QUERY_RESPONSE_HEADER header = (DNS_QUERY_RESPONSE_HEADER) Marshal.PtrToStructure(
                        responsePointer, typeof(DNS_QUERY_RESPONSE_HEADER));

                    // Each case finds the data at the record start plus the header size. An
                    // unsupported type throws, which ends the walk but keeps the records already
                    // added and still frees the list.
                    switch (header.wType)
                    { 
                        case QueryTypes.DNS_TYPE_HINFO:
                            DNS_HINFO_DATA_RECORD  hInfoData = (DNS_HINFO_DATA_RECORD)Marshal.PtrToStructure(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE),
                                typeof(DNS_HINFO_DATA_RECORD));

                            for(int i=0; i < hInfoData.hInfo.dwStringCount; ++i)
                            {
                                // Slot i is at header size + offset of pTxtDataArray + i ×
                                // IntPtr.Size. In 64-bit that offset is 8, a 4-byte count padded
                                // to pointer alignment, so for i = 1 the slot lies 32 + 8 + 8 = 48
                                // bytes past the record start.
                                returnValues.Add(new DnsApi.DnsHinfoData(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE + Marshal.OffsetOf(typeof(DNS_TXT_DATA_RECORD), "pTxtDataArray").ToInt32() + i * IntPtr.Size)));
                            }
                            break;

                        case QueryTypes.DNS_TYPE_TXT:
                            DNS_TXT_DATA_RECORD txtData = (DNS_TXT_DATA_RECORD)Marshal.PtrToStructure(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE),
                                typeof(DNS_TXT_DATA_RECORD));
                            for (int i = 0; i < txtData.dwStringCount; ++i)
                            {
                                returnValues.Add(new DnsApi.DnsTxtData(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE + Marshal.OffsetOf(typeof(DNS_TXT_DATA_RECORD), "pTxtDataArray").ToInt32() + i * IntPtr.Size)));
                            }

                            break;
                        case QueryTypes.DNS_TYPE_PTR:
                            returnValues.Add(new DnsApi.DnsPtrData(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE)));
                            break;
                        case QueryTypes.DNS_TYPE_CNAME:
                            returnValues.Add(new DnsApi.DnsCnameData(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE)));
                            break;
                        case QueryTypes.DNS_TYPE_NS:
                            returnValues.Add(new DnsApi.DnsNsData(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE)));
                            break;
                        case QueryTypes.DNS_TYPE_SRV:
                            // SRV data is read as one struct holding the target name and the four
                            // 16-bit fields.
                            returnValues.Add(new DnsApi.DnsSrvData(IntPtr.Add(responsePointer, DNS_QUERY_RESPONSE_HEADER_SIZE)));
                            break;
                        default:
                            throw new NotImplementedException(String.Format("Response type {0} not supported", Enum.GetName(typeof(QueryTypes), header.wType)));
                    }

                    //移到下一个记录节点 
                    responsePointer = header.pNext;
                } 

            }
            catch (Exception e)
            {
                // if a Win32Exception occurs, the query failed.
                if (stopwatch.IsRunning)
                    stopwatch.Stop();
                // The full exception text is stored rather than rethrown, and returnValues keeps
                // the records added before the failure.
                error = e.ToString();
            }
            finally
            {
                responseTime = stopwatch.Elapsed;
                // Frees the list once, and only when DnsQuery handed one back. The record objects
                // built above already hold managed copies of their strings.
                if (! ptr.Equals(IntPtr.Zero))
                {
                    DnsRecordListFree(ptr, DnsFreeType.DNS_FREE_RECORD_LIST);
                }
            }
        }
    }
}
