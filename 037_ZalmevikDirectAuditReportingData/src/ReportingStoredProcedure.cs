/*
 * Provides a shared base for the reporting database's SQL CLR stored procedures, built on the
 * common generic StoredProcedure type. Derived procedures call CheckVersion first. It compares the
 * caller's version string with the database version and, when it rejects a mismatch, sends a
 * RAISERROR back through the SQL context pipe. DeserializeBuffer turns a byte array back into an
 * object with BinaryFormatter, restricted by a nested binder that resolves only types on its allow
 * list. IsDatabaseOwner asks about rights over the in-process context connection.
 */
using System;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase
{
    /// <summary>
    /// Passes its four type arguments straight to the common base. The struct constraints also
    /// admit enums, which is how derived procedures supply their Variables type.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public class ReportingStoredProcedure<T, TInput, TOutput, TVariables> :
        Common.SqlClr.StoredProcedure<T, TInput, TOutput, TVariables>
        where TInput : struct
        where TOutput : struct
        where TVariables : struct
    {
        protected static bool IsDatabaseOwner
        {
            get
            {
                // A new AccessRight is built over the context connection on every read, so nothing
                // is cached between reads.
                var acl = new Common.SqlClr.AccessRight("context connection=true");
                return acl.IsDatabaseOwner;
            }
        }
        protected static object DeserializeBuffer(byte[] buffer)
        {
            // A null buffer makes the MemoryStream constructor throw ArgumentNullException before
            // any deserialization starts.
            var stream = new MemoryStream(buffer);

            // Any type the binder refuses comes out of Deserialize as a SerializationException.
            var binformatter = new BinaryFormatter { Binder = new IgnoreVersionBinder() };
            return binformatter.Deserialize(stream);
        }

        internal class IgnoreVersionBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Tries the bare type name first, which Type.GetType resolves in mscorlib or the
                // calling assembly without regard to the recorded assembly version. The recorded
                // assembly name is appended only if that lookup fails.
                var type = Type.GetType(typeName) ?? Type.GetType(typeName + ", " + assemblyName);
                // A name that resolves nowhere is rejected in the same way as a type that resolves
                // but is not allowed.
                if (type == null || !IsAllowedType(type))
                {
                    throw new SerializationException(string.Format("Type '{0}' is not allowed.", typeName));
                }
                return type;
            }

            /// <summary>
            /// Checks arrays by their element type. Closed generics are checked by every type
            /// argument and then by their open definition. For example, List&lt;int&gt; passes: int
            /// is primitive, and the open List&lt;&gt; sits in System.Collections.Generic inside
            /// the core library. Nullable&lt;int&gt; passes through the Nullable&lt;&gt; check.
            /// </summary>
            private static bool IsAllowedType(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    foreach (var argument in type.GetGenericArguments())
                    {
                        if (!IsAllowedType(argument))
                        {
                            return false;
                        }
                    }
                    type = type.GetGenericTypeDefinition();
                }
                // Any type from this assembly or from the common SqlClr assembly is accepted,
                // whatever its namespace.
                if (type.Assembly == typeof(IgnoreVersionBinder).Assembly ||
                    type.Assembly == typeof(Common.SqlClr.AccessRight).Assembly)
                {
                    return true;
                }
                // Outside those two assemblies, only the core library that holds System.Object is
                // considered. Within it, only the listed kinds pass.
                if (type.Assembly != typeof(object).Assembly)
                {
                    return false;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) ||
                    type == typeof(Guid) || type == typeof(Nullable<>) ||
                    type.Namespace == "System.Collections.Generic";
            }
        }

        /// <summary>
        /// Does nothing when clientVersion is null or empty, and a malformed string makes the
        /// Version constructor throw. A newer client is always rejected, and the error state tells
        /// a major difference from a minor one. An older client is rejected only when its major
        /// number is lower. For example, client 2.1 against database 2.0 raises
        /// IncompatibleMinorNewerClientVersion, client 1.9 against 2.0 raises
        /// IncompatibleMajorOlderClientVersion, and client 2.0 against 2.1 passes.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static void CheckVersion(string clientVersion)
        {
            if (!string.IsNullOrEmpty(clientVersion))
            {
                var client = new Version(clientVersion);
                var server = new Version(Common.SqlClr.SqlHelper.GetDatabaseVersion());
                var compare = client.CompareTo(server);
                if (compare > 0)
                {
                    //Client is newer than server
                    if (client.Major > server.Major)
                    {
                        //Major version is newer
                        RaiseError(ErrorState.IncompatibleMajorNewerClientVersion,
                            string.Format("Client version '{0}' is major newer than the database version '{1}'",
                            client, server));
                    }
                    else
                    {
                        //Only minor version is newer
                        RaiseError(ErrorState.IncompatibleMinorNewerClientVersion,
                            string.Format("Client version '{0}' is minor newer than the database version '{1}'",
                            client, server));
                    }
                }
                else if (compare < 0)
                {
                    //Client is older than server
                    if (client.Major < server.Major)
                    {
                        //Major version is older
                        RaiseError(ErrorState.IncompatibleMajorOlderClientVersion,
                            string.Format("Client version '{0}' is older than the database version '{1}'",
                            client, server));
                    }
                }
            }
        }

        /// <summary>
        /// Sends RAISERROR with severity 16, using the ErrorState value as the state argument, and
        /// routes it through the pipe to the caller.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string sError;
            string sMessage;
            string sCommand;

            sError = ((byte)error).ToString();
            // Doubles every single quote and wraps the text in quotes so the whole message forms
            // one T-SQL string literal. For example, it's becomes 'it''s'.
            sMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            sCommand = Common.SqlClr.SqlHelper.Build("RAISERROR (", sMessage, ",16,", sError, ")");

            using (var cmd = Common.SqlClr.SqlHelper.CreateCommand(sCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
