/*
 * Client side of a JSON-based remote call mechanism. InterfaceRpcClient builds a Castle dynamic
 * proxy for an interface, and every call on that proxy is routed to InterceptedRpcClient. For each
 * call the interceptor serializes every parameter into a JsonArgument list and builds an RpcInfo
 * describing the caller and timing. It hands both to an IRpcEndpoint as JSON strings. The reply is
 * deserialized into an RpcResult by a serializer whose binder screens type names against
 * configured patterns, and ThrowIfNecessary rethrows remote failures before the return value is
 * copied onto the invocation. RpcController is the base for host-side handlers, and
 * RemoteProcedureException carries a remote message and stack trace.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Exceptions;
using Zalmevik.Dravonex.Core.Extensions;
using Castle.DynamicProxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;
using log4net;
using System.ServiceModel;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Helpers.Log4net;
using Timing = Zalmevik.Dravonex.Core.Timing;
using System.Reflection;
using ThreadContext = Zalmevik.Dravonex.Core.ThreadContext;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Endpoint timeouts in seconds. Receive defaults to 600 seconds, that is 10 minutes, while
    /// open, close and send default to 60.
    /// </summary>
    public class EndpointDefaults
    {
        public const int DefaultOpenTimeoutSeconds = 60;

        public const int DefaultCloseTimeoutSeconds = 60;

        /// <summary>Default 10 minutes</summary>
        public const int DefaultReceiveTimeoutSeconds = 600;

        /// <summary>Default 60 seconds</summary>
        public const int DefaultSendTimeoutSeconds = 60;

    }

    /// <summary>
    /// Base-class for all RPC controllers.
    /// </summary>
    public abstract class RpcController : IRpcController
    {
        /// <summary>
        /// Pre-authorization called. Verify all parameters are valid, throw if not. No state changes.
        /// </summary>
        /// <param name="context">context of the RPC invocation</param>
        public abstract void Authorize(RpcContext context);

        /// <summary>
        /// Called before the controller is invoked. Good for setting pre-call variables.
        /// </summary>
        /// <param name="context">invocation context</param>
        public virtual void PreInvoke(RpcContext context)
        {
            // Stores the context so derived controllers can read it through RpcContext during the
            // call. An override that does not call base.PreInvoke leaves the property unset.
            this.RpcContext = context;
        }

        /// <summary>
        /// A copy of the RPC call context.
        /// </summary>
        public virtual RpcContext RpcContext { get; protected set; }

        /// <summary>
        /// Called after the controller is invoked.
        /// </summary>
        /// <param name="context"></param>
        public virtual void PostInvoke(RpcContext context)
        {
        }
    }

    /// <summary>
    /// One serialized call argument. The interceptor fills Name from the parameter name, Type from
    /// TypeSystem.GetTypeName of the declared parameter type, and Json from
    /// JsonConvert.SerializeObject of the runtime value.
    /// </summary>
    [Serializable]
    public class JsonArgument
    {
        /// <summary>
        /// Name of argument, with no spaces.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// type (always full)
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// json representation of object.
        /// </summary>
        public string Json { get; set; }
    }

    /// <summary>
    /// Call metadata sent as JSON alongside the arguments: target interface and method, caller
    /// identity, transaction id, timeout and a set of microsecond timestamps. RpcResult carries
    /// timestamp fields of the same names.
    /// </summary>
    [Serializable]
    public class RpcInfo
    {
        /// <summary>
        /// Key under which ThreadContext holds a string dictionary describing a delegated caller.
        /// The CALL_CONTEXT_* keys below name its entries, which GetCallInfo reads when no
        /// ServiceSecurityContext is present.
        /// </summary>
        public const string CALL_CONTEXT = "call_ctx";
        public const string CALL_CONTEXT_USERDESC = "call_ctx_userdesc";
        public const string CALL_CONTEXT_USERNAME = "call_ctx_username";
        public const string CALL_CONTEXT_DSNAME = "call_ctx_dsname";
        public const string CALL_CONTEXT_SID = "call_ctx_sid";
        public const string CALL_CONTEXT_FROMIP = "call_ctx_fromip";
        public const string CALL_CONTEXT_ONPREM = "call_ctx_onprem";
        public const string CALL_CONTEXT_HOSTNAME = "call_ctx_hostname";
        public const string CALL_CONTEXT_OPTIMEOUT_SEC = "call_ctx_optimeoutsec";
        /// <summary>
        /// Both timestamps are stored as decimal strings of epoch microseconds. GetCallInfo parses
        /// them with Int64.TryParse, so a missing or malformed entry yields 0.
        /// </summary>
        public const string CALL_CONTEXT_CALL_INITIATEDuS = "call_ctx_requestrtcmicrosecs";
        public const string CALL_CONTEXT_CALL_EXECUTEDEDuS = "call_ctx_executertcmicrosecs";

        /// <summary>
        /// GetCallInfo sets this to CURRENT_CLIENT_VERSION, currently 2, on every outgoing request.
        /// </summary>
        public int RpcClientVersion { get; set; }

        [NonSerialized]
        public const int CURRENT_CLIENT_VERSION = 2;

        /// <summary>
        /// Do not expect a response to this request.
        /// </summary>
        public bool FireAndForget { get; set; }

        /// <summary>
        /// fully-qualified interface name on the host that is serving this implementation.
        /// </summary>
        public string TypeFullName { get; set; }

        /// <summary>
        /// method name. Since this is an interface, overloaded methods do not exist.  Short name assists that abstraction.
        /// </summary>
        public string MethodShortName { get; set; }

        /// <summary>
        /// The (preferably impersonated) caller.
        /// </summary>
        public string WindowsIdentityName { get; set; }

        /// <summary>
        /// The (preferably impersonated) caller.
        /// </summary>
        public string WindowsIdentitySid { get; set; }

        /// <summary>
        /// The TxId from the context were made.
        /// </summary>
        public string TxId { get; set; }

        /// <summary>
        /// The operation timeout for the call as specified by the cmdlet parameter
        /// </summary>
        public int OperationTimeoutSeconds { get; set; }

        /// <summary>
        /// When the RPC call was initiated.
        /// </summary>
        public long InitiatedEpochMicros { get; set; } = NowEpochMicros;

        /// <summary>
        /// The interceptor overwrites SendingCmdMicros with the current time just before
        /// serialization, replacing any value GetCallInfo copied from the delegated call context.
        /// The interceptor leaves the other two at their defaults.
        /// </summary>
        public long SendingCmdMicros { get; set; }
        public long SendTCPLeg { get; set; }
        public long ReceivedCmdMicros { get; set; }

        /// <summary>
        /// Convenience property to get the current timestamp in microseconds since Jan 1 1970.
        /// </summary>
        public static long NowEpochMicros => Timing.EpochNowMicroseconds();

        // Supplemental auth
        public string FromIP { get; set; }
        /// <summary>
        /// FromIP, SID, UserDS, UserDisplayName and HostName are filled only from the delegated
        /// call context dictionary. For a ServiceSecurityContext caller they stay null, and only
        /// WindowsIdentityName and WindowsIdentitySid are set.
        /// </summary>
        public string SID { get; set; }
        public string UserDS { get; set; }
        public string UserDisplayName { get; set; }
        public bool OnPrem { get; set; }
        public string HostName { get; set; }
    }

    /// <summary>
    /// Exception whose Message and StackTrace come from its own fields, so a failure captured on
    /// the host can surface on the client with the remote text and trace. Both fields travel
    /// through binary serialization under the names m_message and m_stacktrace.
    /// </summary>
    [Serializable]
    public class RemoteProcedureException : Exception
    {
        private readonly string m_message;
        private readonly string m_stacktrace;

        /// <summary>
        /// Returns the stored text rather than the base message. The parameterless constructor
        /// leaves it null.
        /// </summary>
        public override string Message
        {
            get
            {
                return m_message;
            }
        }

        /// <summary>
        /// Returns the captured remote trace, which only the RpcHostSerializedException constructor
        /// and the deserialization constructor set. Otherwise it is null, even after this exception
        /// has been thrown locally, because the base trace is never consulted.
        /// </summary>
        public override string StackTrace
        {
            get
            {
                return m_stacktrace;
            }
        }

        public RemoteProcedureException()
        {
        }

        public RemoteProcedureException(string message)
            : base(message)
        {
            m_message = message;
        }

        public RemoteProcedureException(string message, Exception innerException)
            : base(message, innerException)
        {
            m_message = message;
        }

        /// <summary>
        /// Copies message and trace from the host-side exception. No message is passed to the base
        /// constructor, so the base message is the default one, which the Message override hides.
        /// </summary>
        public RemoteProcedureException(RpcHostSerializedException ex)
        {
            this.m_message = ex.Message;
            this.m_stacktrace = ex.StackTrace;
        }

        protected RemoteProcedureException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                return;
            }
            // Reads the two entries that GetObjectData writes, so the key names in both places
            // must match exactly.
            m_message = info.GetString("m_message");
            m_stacktrace = info.GetString("m_stacktrace");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
        {
            // Base data is written first so the standard Exception fields round-trip, followed by
            // the two fields that the protected constructor reads back.
            base.GetObjectData(info, context);
            info.AddValue("m_message", m_message);
            info.AddValue("m_stacktrace", m_stacktrace);
        }
    }

    /// <summary>
    /// Reply deserialized from the host's JSON. It holds a result, a host exception or an
    /// RpcLayerError, plus the timestamps that the interceptor reports as a call-chain timer
    /// dictionary.
    /// </summary>
    [Serializable]
    public class RpcResult
    {
        [NonSerialized]
        public const int CURRENT_SERVER_VERSION = 2;

        /// <summary>
        /// None must stay the first member: ThrowIfNecessary compares against
        /// default(RpcLayerError), which is the value 0.
        /// </summary>
        public enum RpcLayerError
        {
            None,  // no issue, check exception.
            Unknown,  // wasn't expected
            RemoteProcedureNotFound, // rpc that isn't registered.
        }

        public RpcLayerError RpcError { get; set; }

        public RpcHostSerializedException Exception { get; set; }

        /// <summary>
        /// From server version 2 on, the interceptor assigns Result as the return value directly,
        /// relying on the type names embedded under TypeNameHandling.All. For older servers Result
        /// holds a JSON string that the interceptor parses again against the method's return type.
        /// </summary>
        public object Result { get; set; }
        /// <summary>
        /// Treated as microseconds: the interceptor converts it with Timing.MicrosToTicks, and a
        /// value of 0 skips the round-trip and execution metrics.
        /// </summary>
        public long InvocationTime { get; set; }

        public long InitiatedEpochMicros { get; set; }
        public long SendingCmdMicros { get; set; }
        public long SendTCPLeg { get; set; }
        public long ReceivedCmdMicros { get; set; }
        public long ReceiveTcpLeg { get; set; }
        /// <summary>
        /// Defaults to the time the object is constructed. When the reply JSON contains this field,
        /// the deserialized value replaces the default.
        /// </summary>
        public long ResultsEpochMicros { get; set; } = Timing.EpochNowMicroseconds();

        public int RpcServerVersion { get; set; }


        /// <summary>
        /// A host exception takes precedence over RpcError. If it has an inner exception, that
        /// inner exception is rethrown as itself; otherwise a RemoteProcedureException carrying the
        /// host message and trace is thrown. With neither an exception nor an error set, the method
        /// returns normally.
        /// </summary>
        public void ThrowIfNecessary(string methodName)
        {
            if (this.Exception != null)
            {
                if (this.Exception.InnerException != null)
                {
                    // Writes the remote exception type, its trace and the local stack to debug
                    // output before the rethrow, so both ends of the failure appear together.
                    System.Diagnostics.Debug.WriteLine(string.Format("rpcfail: {0}, at: {1}, via: {2}",
                        Exception.InnerException.GetType().FullName, Exception.InnerException.StackTrace,
                        Environment.StackTrace));

                    this.Exception.InnerException.PreserveStackTrace();

                    throw this.Exception.InnerException;
                }
                else
                {
                    throw new RemoteProcedureException(this.Exception);
                }
            }
            else if (this.RpcError != default(RpcLayerError))
            {
                ThrowExceptionOnError(this.RpcError, methodName);
            }
        }

        /// <summary>
        /// Maps layer errors to exceptions. None returns quietly, and RemoteProcedureNotFound
        /// becomes RemoteProcedureNotFoundException. Unknown or any undeclared value becomes an
        /// ApplicationException naming the method; for an undeclared value such as
        /// (RpcLayerError)7, the message also prints 7.
        /// </summary>
        private static void ThrowExceptionOnError(RpcLayerError error, string methodName)
        {
            switch (error)
            {
                case RpcLayerError.None:
                    break;
                case RpcLayerError.RemoteProcedureNotFound:
                    throw new RemoteProcedureNotFoundException(methodName);
                case RpcLayerError.Unknown:
                    throw new ApplicationException(string.Format("Unknown RPC error executing: '{0}'", methodName));
                default:
                    throw new ApplicationException(string.Format("Unknown RPC error while executing '{0}': {1}", methodName, error));
            }
        }
    }

    /// <summary>
    /// Indicate how RPC methods behaves on the host. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class RpcCallBehaviorAttribute : Attribute
    {
        /// <summary>
        /// Do not check authorization on this call.
        /// </summary>
        public bool AllowAnonymous { get; set; }

        /// <summary>
        /// Do not expect a response to this request.
        /// </summary>
        public bool FireAndForget { get; set; }
    }

    /// <summary>
    /// Given an specific RPC endpoint, generate a client proxy for the given interface. Host-side endpoints must implement it.
    /// <example>
    /// Client side:
    ///   var rpcClient = InterfaceRpcClient{ICalculator}.GetClient(myEndpointTunnel); 
    ///   rpcClient.Add(5,6);
    /// </example>
    /// Host side:
    ///   <see cref="IRpcController">RpcController</see>
    /// </summary>
    /// <typeparam name="InterfaceType"></typeparam>
    public class InterfaceRpcClient<InterfaceType> where InterfaceType : class
    {
        /// <summary>
        /// Static fields belong to each closed generic type, so each interface type gets its own
        /// proxy generator, binder and serializer settings, built once by the static constructor.
        /// </summary>
        private static readonly ProxyGenerator s_proxyGenerator;
        private static RpcClientSerializationBinder s_serializationBinder;
        private static readonly JsonSerializerSettings s_serializerSettings;

        public static InterfaceType GetClient(IRpcEndpoint endpointTunnel)
        {
            // Every call creates a new interceptor bound to the given endpoint. Proxies of one
            // interface share the generator but not the endpoint.
            return s_proxyGenerator.CreateInterfaceProxyWithoutTarget<InterfaceType>(new InterceptedRpcClient(endpointTunnel));
        }

        static InterfaceRpcClient()
        {
            s_proxyGenerator = new ProxyGenerator();
            s_serializationBinder = new RpcClientSerializationBinder();
            // TypeNameHandling.All makes the deserializer honor $type names in the reply, so each
            // embedded type name goes to the binder below to be resolved.
            s_serializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                Binder = s_serializationBinder
            };
        }

        public class RpcClientSerializationBinder : DefaultSerializationBinder
        {
            const string BLACKLISTEDTYPE_MSG = "RPC result json has an invalid type";

            private static log4net.ILog s_logger = log4net.LogManager.GetLogger("InterfaceRpcClient");

            /// <summary>
            /// Counts every requested type name, then tests it against each pattern in
            /// SystemSettings.BlacklistedTypesRecv as a case-insensitive regex. A match throws
            /// RemoteProcedureException when BlacklistDeserializationRecv is set; otherwise it logs
            /// a warning and continues. The resolved .NET type name, or "none" when resolution
            /// returns null, is counted as well.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                LintBall.Build("Cfw2.Rpc").Get("Types/Responses/DeserializedType/" + typeName, Lint.Style.Counter);

                // Patterns are unanchored, so they match anywhere in the name; for example, the
                // pattern 'Process' matches 'System.Diagnostics.Process' and any other name
                // containing it.
                if (SystemSettings.BlacklistedTypesRecv.Any(s => Regex.IsMatch(typeName, s, RegexOptions.IgnoreCase)))
                {
                    LintBall.Build("Cfw2.Rpc").Get("Types/Responses/Blacklisted/" + typeName, Lint.Style.Counter);
                    if (SystemSettings.BlacklistDeserializationRecv)
                    {
                        s_logger.Error(BLACKLISTEDTYPE_MSG + string.Format(": {0}", typeName));
                        throw new RemoteProcedureException(BLACKLISTEDTYPE_MSG);
                    }
                    else
                    {
                        s_logger.Warn(BLACKLISTEDTYPE_MSG + string.Format(": {0}; pass through enabled.", typeName));
                    }
                }

                // Resolution is delegated to the default binder only after screening, so when
                // blocking is on, a matching name throws before base.BindToType is reached.
                var result = base.BindToType(assemblyName, typeName);
                LintBall.Build("Cfw2.Rpc").Get("Types/Responses/Deserialized/" + typeName, Lint.Style.Counter);
                LintBall.Build("Cfw2.Rpc").Get("Types/Responses/Deserialized/.Net/" + (result != null ? result.Name : "none"), Lint.Style.Counter);

                return result;
            }
        }

        /// <summary>
        /// Castle interceptor that stands in for every proxied method. It never calls a real
        /// target; instead it forwards the call to its endpoint and sets invocation.ReturnValue
        /// from the reply.
        /// </summary>
        internal class InterceptedRpcClient : IInterceptor
        {
            private readonly IRpcEndpoint m_endpoint;

            public InterceptedRpcClient(IRpcEndpoint endpoint)
            {
                m_endpoint = endpoint;
            }

            /// <summary>
            /// Runs in three stages: serialize the arguments; send them with the call info inside
            /// nested instrumentation wrappers that also rethrow remote failures; then convert the
            /// reply into the return value. An exception from ThrowIfNecessary leaves the method
            /// before ReturnValue is assigned.
            /// </summary>
            public void Intercept(IInvocation invocation)
            {
                string methodName = invocation.Method.Name;

                // Serialize the arguments
                List<JsonArgument> args = null;
                // Accumulates over two stages, first argument encoding here and then call-info and
                // argument-list encoding inside the send block. The total is reported as a
                // serialization latency.
                long serializationTime = 0;

                // For a method with no parameters args stays null, and the JSON sent for it is the
                // literal null rather than an empty array.
                if (invocation.Method.GetParameters().Length > 0)
                {
                    var start = Timing.Now();
                    args = new List<JsonArgument>();

                    foreach (var parm in invocation.Method.GetParameters())
                    {
                        var typeName = TypeSystem.GetTypeName(parm.ParameterType);

                        LintBall.Build("Cfw2.Rpc").Get("Types/Intercept/SerializedType/" + typeName, Lint.Style.Counter);

                        // Each value is serialized with default settings, so no type names are
                        // embedded and the only type information sent is the declared type in
                        // Type. Parameters are read in declaration order by Position.
                        var arg = new JsonArgument()
                        {
                            Name = parm.Name,
                            Type = typeName,
                            Json = JsonConvert.SerializeObject(invocation.GetArgumentValue(parm.Position))
                        };
                        args.Add(arg);
                    }

                    serializationTime += (Timing.Now() - start);
                }

                // Call info is built after the arguments. Its SendingCmdMicros is replaced just
                // before the JSON is written.
                var callInfo = GetCallInfo(invocation, methodName);

                // An empty RpcResult is the starting value, and the deserialized reply replaces it
                // inside the send block.
                var result = new RpcResult();

                // The endpoint's runtime class name prefixes a second set of metric keys. Each
                // metric is then recorded both without and with the prefix, for example 'Invoke'
                // and 'MyEndpoint/Invoke' for an endpoint class named MyEndpoint.
                string rpcType = m_endpoint.GetType().Name + "/";
                // Six Drop wrappers nest from general to specific keys: all calls, then the
                // interface, then the method, each with and without the endpoint prefix. The
                // actual send is the innermost delegate.
                LintBall.Build("Cfw2.Rpc").Get("Invoke").Drop(() =>

                    LintBall.Build("Cfw2.Rpc").Get(rpcType + "Invoke").Drop(() =>
                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName).Drop(() =>
                            LintBall.Build("Cfw2.Rpc").Get(rpcType + "Invoke/" + invocation.Method.ReflectedType.FullName).Drop(() =>
                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName).Drop(() =>
                                    LintBall.Build("Cfw2.Rpc").Get(rpcType + "Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName).Drop(() =>
                                    {
                                        // seralize the callInfo and args
                                        var start = Timing.Now();
                                        // Overwrites any SendingCmdMicros taken from the delegated
                                        // call context with the moment this request is serialized.
                                        callInfo.SendingCmdMicros = RpcInfo.NowEpochMicros;
                                        string callInfoJson = JsonConvert.SerializeObject(callInfo);
                                        string argsJson = JsonConvert.SerializeObject(args);
                                        serializationTime += (Timing.Now() - start);

                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/Serialization", Lint.Style.Latency).KnownLatency(serializationTime);
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/Serialization", Lint.Style.Latency).KnownLatency(serializationTime);
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName + "/Serialization", Lint.Style.Latency).KnownLatency(serializationTime);
                                        
                                        // Create and serialize an RPC request
                                        string resultJson = m_endpoint.ExecuteJsonMethod(methodName, callInfoJson, argsJson);
                                        // The interface's full name and the method name serve only
                                        // as metric keys here. GetRpcResult turns general parse
                                        // failures into an RpcResult carrying the exception rather
                                        // than throwing.
                                        result = GetRpcResult(resultJson, invocation.Method.ReflectedType.FullName, methodName);

                                        // Reports the timestamps as one dictionary. RST, RTX, RTC,
                                        // RIN, ROUT and RTCB come from the reply, and RRX is the
                                        // local receive time. Fields missing from the reply are 0,
                                        // except ROUT, which keeps the construction time of the
                                        // result.
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName + "/RpcCallChain", Lint.Style.TimerDict).DropTimerDict(new Dictionary<string, long> {
                                            { "RST", result.InitiatedEpochMicros },
                                            { "RTX", result.SendingCmdMicros },
                                            { "RTC", result.SendTCPLeg },
                                            { "RIN", result.ReceivedCmdMicros },
                                            { "ROUT", result.ResultsEpochMicros },
                                            { "RTCB", result.ReceiveTcpLeg },
                                            { "RRX", RpcInfo.NowEpochMicros }
                                        });

                                        // Metrics are skipped when the host reported no invocation
                                        // time. A nonzero time that converts to zero or fewer
                                        // ticks is skipped as well.
                                        if (result.InvocationTime != 0)
                                        {
                                            // this is the RTT in ticks.
                                            long rttTicks = Timing.Now() - start;

                                            // this is the execution time in ticks
                                            long executionTicks = Timing.MicrosToTicks(result.InvocationTime);

                                            if (executionTicks > 0)
                                            {
                                                // when your execution is > 0, we're done.
                                                long rttMicros = rttTicks - executionTicks;
                                                LintBall.Build("Cfw2.Rpc").Get("Invoke/RTT", Lint.Style.Latency).KnownLatency(rttMicros);
                                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/RTT", Lint.Style.Latency).KnownLatency(rttMicros);
                                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName + "/RTT", Lint.Style.Latency).KnownLatency(rttMicros);
                                                LintBall.Build("Cfw2.Rpc").Get(rpcType + "Invoke/RTT", Lint.Style.Latency).KnownLatency(rttMicros);
                                                LintBall.Build("Cfw2.Rpc").Get(rpcType + "Invoke/" + invocation.Method.ReflectedType.FullName + "/RTT", Lint.Style.Latency).KnownLatency(rttMicros);
                                                LintBall.Build("Cfw2.Rpc").Get(rpcType + "Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName + "/RTT", Lint.Style.Latency).KnownLatency(rttMicros);

                                                // Execution latency is reported in ticks converted
                                                // from the host's microseconds. It is recorded at
                                                // global, interface and method level only, without
                                                // the endpoint prefix.
                                                LintBall.Build("Cfw2.Rpc").Get("Invoke/Execute", Lint.Style.Latency).KnownLatency(executionTicks);
                                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/Execute", Lint.Style.Latency).KnownLatency(executionTicks);
                                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName + "/Execute", Lint.Style.Latency).KnownLatency(executionTicks);
                                            }
                                        }

                                        // Called as the last step of the innermost delegate, after
                                        // the call-chain and latency metrics above have been
                                        // recorded.
                                        result.ThrowIfNecessary(methodName);
                                    })
                                )
                            )
                        )
                    )
                );

                // Void methods skip this stage entirely, leaving ReturnValue untouched.
                if (invocation.Method.ReturnType != typeof(void))
                {
                    if (result.Result != null)
                    {
                        // Server version 2 and above sends Result already typed through embedded
                        // type names, so it is assigned as is. Older servers, and replies without
                        // the field (deserialized as version 0), send a JSON string that is parsed
                        // against the method's declared return type.
                        if (result.RpcServerVersion >= 2)
                        {
                            invocation.ReturnValue = result.Result;
                        }
                        else
                        {
                            LintBall.Build("Cfw2.Rpc").Get("Invoke/Deserialization").Drop(() =>
                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/Deserialization").Drop(() =>
                                    LintBall.Build("Cfw2.Rpc").Get("Invoke/" + invocation.Method.ReflectedType.FullName + "/" + methodName + "/Deserialization/Compat").Drop(() =>
                                    {
                                        invocation.ReturnValue = JsonConvert.DeserializeObject((string)result.Result, invocation.Method.ReturnType);
                                    })
                                )
                            );
                        }
                    }
                    else
                    {
                        invocation.ReturnValue = null;
                    }
                }
            }

            /// <summary>
            /// Builds the outgoing metadata. A ServiceSecurityContext caller supplies only the
            /// Windows name and SID, with NETWORK SERVICE and LocalSystem replaced by the machine's
            /// domain computer account. Without a ServiceSecurityContext, the delegated caller is
            /// read from the CALL_CONTEXT dictionary on ThreadContext. With neither, only the type,
            /// method, version and TxId are set.
            /// </summary>
            static RpcInfo GetCallInfo(IInvocation invocation, string methodName)
            {
                var callInfo = new RpcInfo()
                {
                    RpcClientVersion = RpcInfo.CURRENT_CLIENT_VERSION,
                    TypeFullName = TypeSystem.GetTypeName(invocation.Method.ReflectedType),
                    MethodShortName = methodName,
                    TxId = CommonAppenderHelper.GetTxId()
                };

                // Set the (optionally impersonated) calling user.
                try
                {
                    if (ServiceSecurityContext.Current != null)
                    {
                        // Identity is recorded only when both the name and the SID are present;
                        // otherwise both fields stay null.
                        if (ServiceSecurityContext.Current.WindowsIdentity.Name != null && ServiceSecurityContext.Current.WindowsIdentity.User != null)
                        {
                            SecurityIdentifier sid = ServiceSecurityContext.Current.WindowsIdentity.User;

                            // if current caller is network service or local system... use the machine acct ame.
                            if (sid.IsWellKnown(WellKnownSidType.NetworkServiceSid) || sid.IsWellKnown(WellKnownSidType.LocalSystemSid))
                            {
                                // The machine account is formed as DOMAIN\HOST$; for example, host
                                // WEB01 in domain EXAMPLE gives EXAMPLE\WEB01$, and Translate
                                // resolves its SID. A translation failure propagates out of
                                // GetCallInfo, because only ObjectDisposedException is caught.
                                var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                                var hostName = Environment.MachineName + "$";
                                NTAccount localMachineAccount = new NTAccount(domain, hostName);
                                SecurityIdentifier localMachineSid = (SecurityIdentifier)localMachineAccount.Translate(typeof(SecurityIdentifier));

                                callInfo.WindowsIdentityName = localMachineAccount.ToString();
                                callInfo.WindowsIdentitySid = localMachineSid.ToString();
                            }
                            else
                            {
                                // Caller is expected to be signed on remotely by SPN... Unwrap first.
                                callInfo.WindowsIdentityName = ServiceSecurityContext.Current.WindowsIdentity.Name;
                                callInfo.WindowsIdentitySid = ServiceSecurityContext.Current.WindowsIdentity.User.ToString();
                            }
                        }
                    }
                    else // delegated identity.
                    {
                        // The factory passed here supplies null as the default value.
                        var callCtx = ThreadContext.Value<Dictionary<string, string>>(RpcInfo.CALL_CONTEXT, () => { return null; });

                        if (callCtx != null)
                        {
                            callInfo.WindowsIdentityName = callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_USERNAME);
                            callInfo.FromIP = callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_FROMIP);
                            callInfo.SID = callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_SID);
                            callInfo.UserDisplayName = callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_USERDESC);
                            callInfo.UserDS = callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_DSNAME);
                            callInfo.HostName = callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_HOSTNAME);

                            // RPC initiated/executed times
                            Int64.TryParse(callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_CALL_INITIATEDuS), out long initiatedTime);
                            // Copies the caller's initiation time as given, replacing the
                            // construction-time default of InitiatedEpochMicros. An absent or
                            // non-numeric entry sets it to 0.
                            callInfo.InitiatedEpochMicros = initiatedTime;

                            Int64.TryParse(callCtx.GetValueOrDefault(RpcInfo.CALL_CONTEXT_CALL_EXECUTEDEDuS), out long executedTime);
                            callInfo.SendingCmdMicros = executedTime;

                            // RPC operation timeout in seconds
                            if (callCtx.ContainsKey(RpcInfo.CALL_CONTEXT_OPTIMEOUT_SEC) &&
                                callCtx[RpcInfo.CALL_CONTEXT_OPTIMEOUT_SEC] != null)
                            {
                                // A non-numeric timeout such as 'abc' parses to 0, which is still
                                // assigned. A missing or null entry also leaves
                                // OperationTimeoutSeconds at 0.
                                int.TryParse(callCtx[RpcInfo.CALL_CONTEXT_OPTIMEOUT_SEC], out int optimeoutSec);
                                callInfo.OperationTimeoutSeconds =  optimeoutSec;
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    // A disposed security context or identity is only counted. Fields filled
                    // before the exception are kept, and the call proceeds.
                    LintBall.Build("Cfw2.Rpc").Get("InterfaceRpcClient/GetCallInfoObjectDisposed", Lint.Style.Counter).Deposit();
                }

                return callInfo;
            }

            /// <summary>
            /// Deserializes the reply with the type-screening settings inside three metric wrappers
            /// keyed globally, per interface and per method. JSON serialization errors are counted
            /// separately from other exceptions. Any other exception is counted and wrapped as an
            /// RpcHostSerializedException in a new RpcResult, which ThrowIfNecessary raises
            /// afterwards.
            /// </summary>
            static RpcResult GetRpcResult(string resultJson, string typeName, string methodName)
            {
                return LintBall.Build("Cfw2.Rpc").Get("Invoke/Deserialization").Drop(() =>
                            LintBall.Build("Cfw2.Rpc").Get("Invoke/" + typeName + "/Deserialization").Drop(() =>
                                LintBall.Build("Cfw2.Rpc").Get("Invoke/" + typeName + "/" + methodName + "/Deserialization").Drop(delegate
                                {
                                    try
                                    {
                                        return JsonConvert.DeserializeObject<RpcResult>(resultJson, s_serializerSettings);
                                    }
                                    catch (JsonSerializationException)
                                    {
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/Deserialization/JsonException", Lint.Style.Counter).Deposit();
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + typeName + "/Deserialization/JsonException", Lint.Style.Counter).Deposit();
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + typeName + "/" + methodName + "/Deserialization/JsonException", Lint.Style.Counter).Deposit();

                                        // fall back to deserializing without the type binder
                                        return JsonConvert.DeserializeObject<RpcResult>(resultJson);
                                    }
                                    catch (Exception e)
                                    {
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/Deserialization/Exception", Lint.Style.Counter).Deposit();
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + typeName + "/Deserialization/Exception", Lint.Style.Counter).Deposit();
                                        LintBall.Build("Cfw2.Rpc").Get("Invoke/" + typeName + "/" + methodName + "/Deserialization/Exception", Lint.Style.Counter).Deposit();
                                        return new RpcResult { Exception = new RpcHostSerializedException(e) };
                                    }
                                })
                            )
                        );
            }
        }
    }
}
