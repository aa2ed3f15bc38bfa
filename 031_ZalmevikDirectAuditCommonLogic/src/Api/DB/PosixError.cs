/*
 * Turns an integer error code into a readable message using a fixed table that maps each DA001POS
 * code to a resource string. The table is built once, when the class is first used, and is only
 * read after that. GetMessage returns an empty string for zero and ignores the sign of any other
 * code when looking it up. When a code has no entry, it builds a generic message from the
 * ACCESS_STATUS_DETAILS resource and the code as the caller passed it.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Has no instance state, only a static table and a static lookup method, so callers use
    /// PosixError.GetMessage directly. The class has no access modifier, so it is visible only
    /// inside its own assembly.
    /// </summary>
    class PosixError
    {
        /// <summary>
        /// Keys are the integer values of DA001POS members, and values are the matching resource
        /// strings. A collection initializer calls Add for each pair, so two members with the same
        /// integer value would make the static initializer throw, and every later use of the class
        /// would fail with a TypeInitializationException. The strings are read once, at type
        /// initialization, so later changes to the resource culture do not change the messages
        /// already stored here.
        /// </summary>
        private static readonly Dictionary<int, string> g_errorMessages= new Dictionary<int, string> {
            { (int)DA001POS.DA001ACCESS_ERR, Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_1 },
            { (int)DA001POS.DA001NOENT,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_2 },
            { (int)DA001POS.DA001NOSRCH,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_3 },
            { (int)DA001POS.DA001INTR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_4 },
            { (int)DA001POS.DA001IO,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_5 },
            { (int)DA001POS.DA001NXIO,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_6 },
            { (int)DA001POS.DA001_2BIG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_7 },
            { (int)DA001POS.DA001NOEXEC,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_8 },
            { (int)DA001POS.DA001_BADF,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_9 },
            { (int)DA001POS.DA001CHILD,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_10 },
            { (int)DA001POS.DA001DEADLK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_11 },
            { (int)DA001POS.DA001NOMEM,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_12 },
            { (int)DA001POS.DA001NOTEMPTY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_13 },
            { (int)DA001POS.DA001ACCES,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_14 },
            { (int)DA001POS.DA001FAULT,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_15 },
            { (int)DA001POS.DA001NOTBLK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_16 },
            { (int)DA001POS.DA001BUSY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_17 },
            { (int)DA001POS.DA001EXIST,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_18 },
            { (int)DA001POS.DA001XDEV,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_19 },
            { (int)DA001POS.DA001NODEV,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_20 },
            { (int)DA001POS.DA001NOTDIR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_21 },
            { (int)DA001POS.DA001ISDIR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_22 },
            { (int)DA001POS.DA001NOTTY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_23 },
            { (int)DA001POS.DA001FBIG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_24 },
            { (int)DA001POS.DA001NOSPC,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_25 },
            { (int)DA001POS.DA001ROFS,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_26 },
            { (int)DA001POS.DA001PIPE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_27 },
            { (int)DA001POS.DA001INVAL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_28 },
            { (int)DA001POS.DA001EXDEV,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_29 },
            { (int)DA001POS.DA001TXTBSY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_30 },
            { (int)DA001POS.DA001NFILE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_31 },
            { (int)DA001POS.DA001MFILE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_32 },
            { (int)DA001POS.DA001MLINK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_33 },
            { (int)DA001POS.DA001NOTSOCK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_34 },
            { (int)DA001POS.DA001DESTADDRREQ,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_35 },
            { (int)DA001POS.DA001STALE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_36 },
            { (int)DA001POS.DA001AGAIN,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_37 },
            { (int)DA001POS.DA001NOBUFS,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_38 },
            { (int)DA001POS.DA001BADF,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_39 },
            { (int)DA001POS.DA001DQUOT,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_40 },
            { (int)DA001POS.DA001EMSGSIZE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_41 },
            { (int)DA001POS.DA001PROTONOSUPPORT,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_42 },
            { (int)DA001POS.DA001NOTSUP,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_43 },
            { (int)DA001POS.DA001ADDRINUSE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_44 },
            { (int)DA001POS.DA001ADDRNOTAVAIL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_45 },
            { (int)DA001POS.DA001NET_UNREACH,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_46 },
            { (int)DA001POS.DA001CONNABORTED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_47 },
            { (int)DA001POS.DA001CONNRESET,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_48 },
            { (int)DA001POS.DA001ISCONN,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_49 },
            { (int)DA001POS.DA001NOTCONN,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_50 },
            { (int)DA001POS.DA001TIMEOUT,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_51 },
            { (int)DA001POS.DA001CONNREFUSED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_52 },
            { (int)DA001POS.DA001WOULDBLOCK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_53 },
            { (int)DA001POS.DA001INPROGRESS,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_54 },
            { (int)DA001POS.DA001ALREADY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_55 },
            { (int)DA001POS.DA001HOSTUNREACH,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_56 },
            { (int)DA001POS.DA001CANCELED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_57 },
            { (int)DA001POS.DA001ILSEQ,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_59 },
            { (int)DA001POS.DA001OVERFLOW,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_60 },
            { (int)DA001POS.DA001DONTREPLICATE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_61 },
            { (int)DA001POS.DA001COMMITTED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_62 },
            { (int)DA001POS.DA001BADMSG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_63 },
            { (int)DA001POS.DA001IDRM,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_64 },
            { (int)DA001POS.DA001MULTIHOP,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_65 },
            { (int)DA001POS.DA001NODATA,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_66 },
            { (int)DA001POS.DA001NOLINK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_67 },
            { (int)DA001POS.DA001NOMSG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_68 },
            { (int)DA001POS.DA001BUG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_69 },
            { (int)DA001POS.DA001NOPROCESSOR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_70 },
            { (int)DA001POS.DA001NOPRIV,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_71 },
            { (int)DA001POS.DA001NOSWAP,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_72 },
            { (int)DA001POS.DA001AFSINTR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_73 },
            { (int)DA001POS.DA001AFSGENERIC,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_74 },
            { (int)DA001POS.DA001CACHEFULL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_75 },
            { (int)DA001POS.DA001PRIMARYCELLUNREACH,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_76 },
            { (int)DA001POS.DA001EQUIVCELLUNREACH,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_77 },
            { (int)DA001POS.DA001AFSMOUNTPUBLIC,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_78 },
            { (int)DA001POS.DA001AFS_CNAME_RECURSE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_79 },
            { (int)DA001POS.DA001AFSMOUNTLOCAL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_80 },
            { (int)DA001POS.DA001AFSLOCALMOUNTED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_81 },
            { (int)DA001POS.DA001AFSBUILTINLOCAL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_82 },
            { (int)DA001POS.DA001AFSINCONSISTENCY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_83 },
            { (int)DA001POS.DA001AFSNOWRITE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_84 },
            { (int)DA001POS.DA001AFSWOULDBLOCK,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_85 },
            { (int)DA001POS.DA001AFSNFSU,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_86 },
            { (int)DA001POS.DA001AFSLOCALIO,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_87 },
            { (int)DA001POS.DA001AFSSYSCALL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_88 },
            { (int)DA001POS.DA001AFSIOERR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_89 },
            { (int)DA001POS.DA001AFSNOCELL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_90 },
            { (int)DA001POS.DA001AFSVL_RDONLY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_91 },
            { (int)DA001POS.DA001AFSARGS,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_92 },
            { (int)DA001POS.DA001AFSEXIST,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_93 },
            { (int)DA001POS.DA001AFSINCOMPATIBLE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_94 },
            { (int)DA001POS.DA001AFSTOOMANY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_95 },
            { (int)DA001POS.DA001AFSVOLOFFLINE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_96 },
            { (int)DA001POS.DA001AFSVOLBUSY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_97 },
            { (int)DA001POS.DA001AFSPATHNOTAFS,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_98 },
            { (int)DA001POS.DA001AFSBADNAME,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_99 },
            { (int)DA001POS.DA001AFSBADSERVER,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_100 },
            { (int)DA001POS.DA001AFSVICE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_101 },
            { (int)DA001POS.DA001AFSQUOTA,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_102 },
            { (int)DA001POS.DA001AFSACCES,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_103 },
            { (int)DA001POS.DA001AFSNOSPC,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_104 },
            { (int)DA001POS.DA001AFSVL_INTERR,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_105 },
            { (int)DA001POS.DA001AFSVL_BADENTRY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_106 },
            { (int)DA001POS.DA001AFSVL_BADNAME,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_107 },
            { (int)DA001POS.DA001AFSVL_BADINDEX,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_108 },
            { (int)DA001POS.DA001AFSVL_BADVOLTYPE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_109 },
            { (int)DA001POS.DA001AFSVL_BADSERVER,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_110 },
            { (int)DA001POS.DA001AFSVL_BADPARTITION,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_111 },
            { (int)DA001POS.DA001AFSVL_REPSFULL,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_112 },
            { (int)DA001POS.DA001AFSVL_NOREPSERVER,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_113 },
            { (int)DA001POS.DA001AFSVL_DUPREPSERVER,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_114 },
            { (int)DA001POS.DA001AFSVL_RWNOTFOUND,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_115 },
            { (int)DA001POS.DA001AFSVL_BADREFCOUNT,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_116 },
            { (int)DA001POS.DA001AFSVL_SIZEEXCEEDED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_117 },
            { (int)DA001POS.DA001AFSVL_BADENTRYLENGTH,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_118 },
            { (int)DA001POS.DA001AFSVL_BADVOLIDBUMP,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_119 },
            { (int)DA001POS.DA001AFSVL_IDALREADYHASHED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_120 },
            { (int)DA001POS.DA001AFSVL_ENTRYDELETED,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_121 },
            { (int)DA001POS.DA001AFSVL_BADLOCKTYPE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_122 },
            { (int)DA001POS.DA001AFSVL_TRYAGAIN,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_123 },
            { (int)DA001POS.DA001AFSVL_BADSERVERFLAG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_124 },
            { (int)DA001POS.DA001AFSPARTOFFLINE,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_125 },
            { (int)DA001POS.DA001AFSVERIFY_ERRORS,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_126 },
            { (int)DA001POS.DA001AFSEMPTY,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_127 },
            { (int)DA001POS.DA001AFSNAMETOOLONG,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_128 },
            { (int)DA001POS.DA001AFSGRECOVER,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_129 },
            { (int)DA001POS.DA001AFSBADREBUILD,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_130 },
            { (int)DA001POS.DA001AFSINVALID,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_131 },
            { (int)DA001POS.DA001AFS_EIO,Zalmevik.DirectAudit.Common.Logic.Properties.Resources.POSIX_ERROR_132 }
        };

        /// <summary>
        /// get message given error code
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static string GetMessage(int error)
        {
            // Zero is treated as "no error" and returns before any lookup or formatting. So zero
            // never reaches the generic fallback message, even though it has no table entry.
            if(error == 0)
            {
                // An empty string, not null, so callers can concatenate or display the result
                // without a null check.
                return string.Empty;
            }

            // Keys are stored as non-negative codes, and folding the sign lets both conventions
            // match one entry: -13 and 13 look up the same key. Math.Abs throws OverflowException
            // for int.MinValue, so that single input makes GetMessage throw instead of returning
            // the fallback text.
            int code = Math.Abs(error);
            // Starts empty, but both branches below overwrite it, so the method never returns this
            // initial value.
            string message = string.Empty;
            // Looks up the absolute value, not the original argument. This is why a negative code
            // still finds its message.
            if(g_errorMessages.ContainsKey(code))
            {
                // The message for a mapped code is the same whatever the sign of the input; the
                // sign is not kept anywhere in the result.
                message = g_errorMessages[code];
            }
            else
            {
                // Uses the original signed error, not the absolute code, so an unmapped -9999
                // appears as -9999 in the text. The error is the only format argument, so the
                // template can refer only to placeholder {0}; a higher placeholder index would
                // make string.Format throw FormatException.
                message = string.Format(Zalmevik.DirectAudit.Common.Logic.Properties.Resources.ACCESS_STATUS_DETAILS, error);
            }

            // Returns either the table message for the absolute code or the formatted fallback.
            // Which one depends only on whether the table has a key for that code.
            return message;

        }
    }
}
