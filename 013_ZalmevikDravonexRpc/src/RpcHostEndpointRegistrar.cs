/*
 * Receives JSON-encoded remote calls, finds a controller type and a public method by name and
 * argument count, turns each JSON argument into an object after type checks, runs the method and
 * returns an RpcResult as JSON. All the ExecuteJsonMethod overloads lead to the five-parameter
 * one. It calls GetControllerToCall, which is backed by a static cache of type/method pairs
 * guarded by a lock. It then builds an RpcContext, stores it in ThreadContext and hands it to
 * InvokeRpcCall, either inline or on a queued work item. InvokeRpcCall runs the controller's
 * PreInvoke, the credential check, Authorize, the reflective call through DoRpc and then
 * PostInvoke. Any failure in the synchronous path comes back to the caller as RpcResult JSON.
 */
using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.Exceptions;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Navel = Zalmevik.Dravonex.Core.Diagnostics.Navel;
using ThreadContext = Zalmevik.Dravonex.Core.ThreadContext;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Served through the static Endpoint property as one shared instance; all of its state is
    /// static, so any instance would share the same cache and callback.
    /// </summary>
    public class RpcHostEndpointRegistrar : IRpcEndpoint
    {
        /// <summary>
        /// Key under which the current RpcContext lives in ThreadContext; the RpcContext property
        /// and the ThreadContext.Clear calls in ExecuteJsonMethod all act on this entry.
        /// </summary>
        private const string CREDENTIAL_OBJECT_KEY = "Cfw2.Rpc.ContextCredentials";

        private static readonly RpcHostEndpointRegistrar s_instance = new RpcHostEndpointRegistrar();
        /// <summary>
        /// Its CachedTypes are the only candidate controller types that GetControllerToCall scans.
        /// </summary>
        private static readonly PluginFactory<IRpcController> s_pluginFactory = new PluginFactory<IRpcController>();
        /// <summary>
        /// Dictionary is not safe for concurrent writes, so every read and write of the cache below
        /// goes through this one lock.
        /// </summary>
        private static readonly object s_controllerTypeAndMethodInfoCacheLock = new object();

        /// <summary>
        /// Caches controller methods based on method name and number of parameters
        /// </summary>
        private static readonly Dictionary<string, List<Tuple<Type, MethodInfo>>> s_controllerTypeAndMethodInfoCache =
            new Dictionary<string, List<Tuple<Type, MethodInfo>>>();

        /// <summary>
        /// TypeNameHandling.All writes $type names into the normal-path result, so derived result
        /// types keep their runtime type; only clients of version 2 or later get this.
        /// </summary>
        private static readonly JsonSerializerSettings s_serializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
        private static ILog s_logger = LogManager.GetLogger("RpcHostEndpointRegistrar");

        /// <summary>
        /// Optional hook used by ProcessMethodNotFound when no controller matches; it receives the
        /// method name, call info JSON and argument JSON, and its bool result says whether it
        /// produced the reply.
        /// </summary>
        public static Func<string, string, string, string, bool> RemoteMethodNotFoundCallback;

        public static IRpcEndpoint Endpoint => s_instance;

        public static RpcContext RpcContext
        {
            get
            {
                // Passes a factory that yields a null RpcContext as the default for a thread on
                // which nothing has been set.
                return ThreadContext.Value(CREDENTIAL_OBJECT_KEY, () => (RpcContext)null);
            }
            set
            {
                // Both ExecuteJsonMethod and InvokeRpcCall set this; ValidateAnonymousAvailability
                // reads it back, so it must be set on the thread that runs the call before that
                // check.
                ThreadContext.Set(CREDENTIAL_OBJECT_KEY, value);
            }
        }

        /// <summary>
        /// Based on RPC metadata and number of parameters, find the controller to execute the RPC
        /// </summary>
        /// <param name="rpcInfo">RAW RPC request metadata</param>
        /// <param name="args">List of parameters sent in the request</param>
        /// <returns>Controller and method name to invoke</returns>
        private Tuple<IRpcController, MethodInfo> GetControllerToCall(RpcInfo rpcInfo, List<JsonArgument> args)
        {
            // A null argument list counts as zero, so it matches parameterless methods.
            int parameterCount = args?.Count ?? 0;

            // Example: TypeFullName "Ns.IFoo, Asm", method "Get", two arguments gives "Ns.IFoo,
            // Asm|Get|2"; with no type name it gives "Get|2". A whitespace-only type name yields
            // the short key but still passes the IsNullOrEmpty checks below.
            string controllerCacheKey = string.IsNullOrWhiteSpace(rpcInfo.TypeFullName) ?
                $@"{rpcInfo.MethodShortName}|{parameterCount}" :
                $@"{rpcInfo.TypeFullName}|{rpcInfo.MethodShortName}|{parameterCount}";

            Tuple<IRpcController, MethodInfo> controller;

            // First phase: look up by interface-qualified key in the cache, then by scanning
            // controllers that implement that interface.
            if (!string.IsNullOrEmpty(rpcInfo.TypeFullName))
            {
                controller = this.GetControllerFromCache(controllerCacheKey, rpcInfo, args);
                if (controller != null)
                {
                    return controller;
                }
            }

            if (!string.IsNullOrEmpty(rpcInfo.TypeFullName))
            {
                // TypeSystem.GetType drops version, culture and key details before Type.GetType; a
                // null result skips straight to the name-only search.
                var iFaceType = TypeSystem.GetType(rpcInfo.TypeFullName);
                if (iFaceType != null)
                {
                    foreach (var controllerType in s_pluginFactory.CachedTypes)
                    {
                        // Only controllers implementing the requested interface are scanned, in
                        // CachedTypes order; the first public method with the right name and
                        // parameter count wins.
                        if (controllerType.GetInterfaces().Contains(iFaceType))
                        {
                            foreach (var method in controllerType.GetMethods())
                            {
                                if (this.DoesMethodMatch(method, rpcInfo.MethodShortName, args))
                                {
                                    // The returned pair is read back from the cache, so it can be
                                    // an earlier entry under the same key rather than this method.
                                    controller = this.CreateControllerAndCacheResult(controllerCacheKey, controllerType, method, rpcInfo, args);
                                    if (controller != null)
                                    {
                                        return controller;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Second phase ignores the interface. Callers without a type name, or whose interface
            // did not resolve or had no matching controller, still reach any controller with a
            // public method of that name and arity.
            controllerCacheKey = $@"{rpcInfo.MethodShortName}|{parameterCount}";

            controller = this.GetControllerFromCache(controllerCacheKey, rpcInfo, args);
            if (controller != null)
            {
                return controller;
            }

            foreach (var ctrlType in s_pluginFactory.CachedTypes)
            {
                foreach (var method in ctrlType.GetMethods())
                {
                    // When the method's reflected type name equals the requested name after
                    // neutralizing, a new instance is returned without caching; a null requested
                    // name never takes this branch.
                    if (TypeSystem.Equals(method.ReflectedType.AssemblyQualifiedName, rpcInfo.TypeFullName) && this.DoesMethodMatch(method, rpcInfo.MethodShortName, args))
                    {
                        // Activator.CreateInstance needs a public parameterless constructor. The
                        // "as" cast yields null for types that are not IRpcController, which the
                        // caller treats as not found.
                        return new Tuple<IRpcController, MethodInfo>(Activator.CreateInstance(ctrlType) as IRpcController, method);
                    }

                    if (this.DoesMethodMatch(method, rpcInfo.MethodShortName, args))
                    {
                        controller = this.CreateControllerAndCacheResult(controllerCacheKey, ctrlType, method, rpcInfo, args);
                        if (controller != null)
                        {
                            return controller;
                        }
                    }
                }
            }

            // Both items null means no match; ExecuteJsonMethod checks only Item1.
            return new Tuple<IRpcController, MethodInfo>(null, null);
        }

        public void SetCallConfig(DataEntity configEntity)
        {
            // Nop
        }

        public string ExecuteJsonMethod(string methodName, string callInfoJson, string argumentJson)
        {
            // The shorter overloads all forward here with a null context extension and a timestamp
            // of 0.
            return this.ExecuteJsonMethod(methodName, callInfoJson, argumentJson, null);
        }

        public string ExecuteJsonMethod(string methodName, string callInfoJson, string argumentJson, long rpcTcpLegTimestamp)
        {
            return this.ExecuteJsonMethod(methodName, callInfoJson, argumentJson, null, rpcTcpLegTimestamp);
        }

        public string ExecuteJsonMethod(string methodName, string callInfoJson, string argumentJson, Action<RpcContext> contextExtension)
        {
            return this.ExecuteJsonMethod(methodName, callInfoJson, argumentJson, contextExtension, 0);
        }

        public string ExecuteJsonMethod(string methodName, string callInfoJson, string argumentJson, Action<RpcContext> contextExtension, long rpcTcpLegTimestamp)
        {
            try
            {
                // Clears anything set earlier on this thread, such as a transaction id or
                // RpcContext, so it cannot leak into this call.
                ThreadContext.Clear();
                CommonAppenderHelper.InitThreadInfo();

                // Start mark for both the deserialization latency and the InvocationTime reported
                // in the result.
                var startTimer = Timing.Now();
                // Malformed or null JSON throws here or on the next line; the outer catch turns
                // that into an exception result.
                var rpInfo = JsonConvert.DeserializeObject<RpcInfo>(callInfoJson);
                rpInfo.SendTCPLeg = rpcTcpLegTimestamp;
                rpInfo.ReceivedCmdMicros = RpcInfo.NowEpochMicros;
                // The JSON literal null gives a null list, which the code below treats as zero
                // arguments.
                var args = JsonConvert.DeserializeObject<List<JsonArgument>>(argumentJson);

                // Recore methodname in case the invoker did not set it, i.e. unittest code.
                rpInfo.MethodShortName = methodName;

                // The transaction id is applied only when present, so log lines for this call
                // carry the caller's id.
                if (!string.IsNullOrEmpty(rpInfo.TxId))
                {
                    CommonAppenderHelper.SetTxId(rpInfo.TxId);
                }

                var objAndMethod = this.GetControllerToCall(rpInfo, args);
                // Item1 is null when nothing matched, or when the matched type gave no
                // IRpcController instance.
                if (objAndMethod.Item1 == null)
                {
                    return ProcessMethodNotFound(methodName, callInfoJson, argumentJson);
                }

                // The allowed list holds the declared parameter types, each once. Example:
                // (string, int, string) gives [string, int]. The check below is an exact type
                // match, so a subclass of a parameter type is not in the list.
                List<Type> allowedList = new List<Type>();
                if (objAndMethod.Item2 != null)
                {
                    allowedList.AddRange(objAndMethod.Item2.GetParameters().Select(p => p.ParameterType).Distinct());
                }

                int argCount = (args != null) ? args.Count : 0;
                object[] actualArgs = null;
                // With zero arguments actualArgs stays null, which MethodInfo.Invoke accepts for a
                // parameterless method.
                if (argCount > 0)
                {
                    actualArgs = new object[argCount];
                    for (int i = 0; i < argCount; i++)
                    {
                        string name = args[i].Name;
                        string typename = args[i].Type;

                        // Every argument must carry a type name; one missing type aborts the whole
                        // call with ArgumentNullException, which is returned as an exception
                        // result.
                        if (string.IsNullOrWhiteSpace(typename))
                        {
                            Navel.LintBall.Build("Cfw2.Rpc").Get($"Types/Deserialized/Null", Lint.Style.Count);
                            s_logger.Warn($@"RPC method {methodName}, argument {name} has null type");
                            throw new ArgumentNullException($@"{name}.Type");
                        }

                        // An unresolvable name gives null, logged as "none"; a null type is never
                        // in the allowed list.
                        Type type = TypeSystem.GetType(typename);

                        // Type distribution metrics
                        Navel.LintBall.Build("Cfw2.Rpc").Get($@"Types/Deserialized/{typename}", Lint.Style.Count);
                        Navel.LintBall.Build("Cfw2.Rpc").Get($@"Types/Deserialized/.Net/{type?.Name ?? "none"}", Lint.Style.Count);

                        // Blacklist detection
                        if (SystemSettings.BlacklistedTypesSend.Any(s => Regex.IsMatch(typename, s, RegexOptions.IgnoreCase)))
                        {
                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Types/Deserialized/Blacklisted/{typename}", Lint.Style.Count);
                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Types/Deserialized/Blacklist/.Net/{type?.Name ?? "none"}", Lint.Style.Count);
                            // "Allowed" logs the inverse of the enforcement flag, so true means
                            // this argument goes on.
                            LogManager.GetLogger("RpcHostEndpointRegistrar").ErrorFormat("RPC argument in blacklisted types - Allowed: {0} Name: {1} Type: {2} Method: {3} .NetType: {4} Json: {5}", !SystemSettings.BlacklistDeserializationSend, name, typename, methodName, type?.Name ?? "none", args[i].Json);
                            if (SystemSettings.BlacklistDeserializationSend)
                            {
                                string invalidType = $@"RPC method {methodName}, argument {name} is an invalid type";
                                s_logger.Warn($@"{invalidType}: {typename}, resolved: {type?.FullName}");
                                throw new RemoteProcedureException(invalidType);
                            }
                        }

                        // Send-side whitelist detection
                        if (!allowedList.Contains(type))
                        {
                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Types/Deserialized/NotWhitelisted/{typename}", Lint.Style.Count);
                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Types/Deserialized/NotWhitelisted/.Net/{type?.Name ?? "none"}", Lint.Style.Count);
                            if (SystemSettings.WhitelistDeserializationSend)
                            {
                                string invalidType = $@"RPC method {methodName}, argument {name} type is unexpected";
                                s_logger.Warn($@"{invalidType}: {typename}, resolved: {type?.FullName}");
                                throw new RemoteProcedureException(invalidType);
                            }
                        }

                        // Arguments are placed by position: actualArgs[i] becomes the method's
                        // i-th parameter, and names are not matched.
                        var argObject = JsonConvert.DeserializeObject(args[i].Json, type);

                        actualArgs[i] = argObject;
                    }
                }

                // Covers JSON parsing, controller lookup and argument deserialization, in Timing
                // ticks.
                var recvToDeserialization = Timing.Now() - startTimer;

                var context = new RpcContext(rpInfo, args);
                // Lets the caller add to the context before it is stored for the thread and seen
                // by the controller.
                if (contextExtension != null)
                {
                    contextExtension(context);
                }

                // Set here for this thread; the fire-and-forget worker clears its own context, so
                // InvokeRpcCall sets it again there.
                RpcContext = context;

                var obj = objAndMethod.Item1;
                var method = objAndMethod.Item2;
                context.MethodInfo = method;

                // The attribute is read from the method itself, with inherit set to false.
                var callBehavior = Attribute.GetCustomAttribute(method, typeof(RpcCallBehaviorAttribute), false) as RpcCallBehaviorAttribute;
                // The attribute's FireAndForget counts only for void methods, while the caller's
                // rpInfo.FireAndForget is honoured for any method, and its return value is
                // dropped.
                var fireAndForget = (callBehavior != null && callBehavior.FireAndForget) && (method.ReturnType == typeof(void));

                object resultObject = null;
                if (fireAndForget || rpInfo.FireAndForget)
                {
                    // The reply is built right away with a null result. The work item clears
                    // ThreadContext, reapplies the transaction id and invokes without keeping a
                    // result; its exceptions are only counted and logged, since the caller has
                    // already been answered.
                    Threading.QueueUserWorkItem(delegate
                    {
                        try
                        {
                            ThreadContext.Clear();
                            if (!string.IsNullOrEmpty(rpInfo.TxId))
                            {
                                CommonAppenderHelper.InitThreadInfo(rpInfo.TxId);
                            }

                            this.InvokeRpcCall(context, method, obj, actualArgs, false, callBehavior);
                        }
                        catch (Exception ex)
                        {
                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{methodName}/Exceptions", Lint.Style.Count);
                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{methodName}/Exceptions/{ex.GetType().Name}", Lint.Style.Count);
                            s_logger.Warn($@"Exception invoking fire/forget RPC method {methodName}: {ex}");
                        }
                        finally
                        {
                            ThreadContext.Clear();
                        }
                    }, "ExecuteJsonMethod");
                }
                else
                {
                    // On the synchronous path, exceptions from the call reach the outer catch and
                    // are returned to the caller.
                    resultObject = this.InvokeRpcCall(context, method, obj, actualArgs, true, callBehavior);
                }

                var controllerName = obj.GetType().FullName;
                Navel.LintBall.Build("Cfw2.Rpc").Get("Invoked/Deserialization", Lint.Style.Latency).KnownLatency(recvToDeserialization);
                Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{controllerName}/Deserialization", Lint.Style.Latency).KnownLatency(recvToDeserialization);
                Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{controllerName}/{method.Name}/Deserialization", Lint.Style.Latency).KnownLatency(recvToDeserialization);
                // The nested Drop calls wrap serialization in global, controller and method timing
                // scopes and pass the JSON string back out as the return value.
                return Navel.LintBall.Build("Cfw2.Rpc")
                    .Get("Invoked/Serialization")
                    .Drop(() =>
                    Navel.LintBall.Build("Cfw2.Rpc")
                        .Get($@"Invoked/{controllerName}/Serialization")
                        .Drop(() =>
                        Navel.LintBall.Build("Cfw2.Rpc")
                            .Get($@"Invoked/{controllerName}/{method.Name}/Serialization")
                            .Drop(
                                () =>
                                {
                                    // Clients below version 2 get Result as a JSON string inside
                                    // the outer JSON, with no type names. InvocationTime runs from
                                    // startTimer to this point in microseconds, so on the
                                    // fire-and-forget path it leaves out the background work.
                                    if (rpInfo.RpcClientVersion < 2)
                                    {
                                        return
                                            Navel.LintBall.Build("Cfw2.Rpc")
                                                .Get($@"Invoked/{controllerName}/{method.Name}/Serialization/Compat").Drop(
                                                    () => JsonConvert.SerializeObject(
                                                        new RpcResult
                                                        {
                                                            Result = JsonConvert.SerializeObject(resultObject), // backwards compatible with V1 clients, string within string
                                                            InvocationTime = Timing.TicksToMicros(Timing.Now() - startTimer),
                                                            RpcServerVersion = 2,
                                                            InitiatedEpochMicros = rpInfo.InitiatedEpochMicros,
                                                            SendingCmdMicros = rpInfo.SendingCmdMicros,
                                                            SendTCPLeg = rpInfo.SendTCPLeg,
                                                            ReceivedCmdMicros = rpInfo.ReceivedCmdMicros
                                                        }));
                                    }
                                    return
                                        JsonConvert.SerializeObject(
                                            new RpcResult
                                            {
                                                Result = resultObject, // Normal path
                                                InvocationTime = Timing.TicksToMicros(Timing.Now() - startTimer),
                                                RpcServerVersion = 2,
                                                InitiatedEpochMicros = rpInfo.InitiatedEpochMicros,
                                                SendingCmdMicros = rpInfo.SendingCmdMicros,
                                                SendTCPLeg = rpInfo.SendTCPLeg,
                                                ReceivedCmdMicros = rpInfo.ReceivedCmdMicros
                                            }, s_serializerSettings);
                                })));
            }
            catch (Exception ex)
            {
                // Covers parsing, lookup, type rejection, authorization and method failures: each
                // is counted by exception type, logged, and returned as an RpcResult whose
                // Exception is serialized with type names.
                Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{methodName}/Exceptions", Lint.Style.Count);
                Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{methodName}/Exceptions/{ex.GetType().Name}", Lint.Style.Count);
                s_logger.Warn($@"Exception invoking RPC method {methodName}: {ex}");

                JsonSerializerSettings exSerializerSettings =
                    new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
                return JsonConvert.SerializeObject(new RpcResult() { Exception = new RpcHostSerializedException(ex) }, exSerializerSettings);
            }
            finally
            {
                // Clears again so the context does not outlive the call on this thread; the
                // fire-and-forget delegate holds its own references through the closure.
                ThreadContext.Clear();
            }
        }

        private static string ProcessMethodNotFound(string methodName, string callInfoJson, string argumentJson)
        {
            // With no callback, or when the callback returns false, the standard not-found result
            // is sent.
            if (RemoteMethodNotFoundCallback == null)
            {
                return GetNotFoundRpcResult();
            }

            string result;
            bool handled = RemoteMethodNotFoundCallback(methodName, callInfoJson, argumentJson, out result);
            if (handled)
            {
                return result;
            }

            return GetNotFoundRpcResult();
        }

        private static string GetNotFoundRpcResult()
        {
            // Sets only RpcError, serialized without type names.
            return JsonConvert.SerializeObject(new RpcResult() { RpcError = RpcResult.RpcLayerError.RemoteProcedureNotFound });
        }

        private Tuple<IRpcController, MethodInfo> GetControllerFromCache(string cacheKey, RpcInfo rpcInfo, List<JsonArgument> args)
        {
            // Returns null when the key is missing or no cached method matches. A hit creates a
            // new controller instance, so controllers are never shared between calls.
            lock (s_controllerTypeAndMethodInfoCacheLock)
            {
                if (!s_controllerTypeAndMethodInfoCache.ContainsKey(cacheKey))
                {
                    return null;
                }

                // All entries under one key share name and parameter count, so this normally
                // returns the first cached pair.
                var controllerType = s_controllerTypeAndMethodInfoCache[cacheKey].FirstOrDefault(tp => this.DoesMethodMatch(tp.Item2, rpcInfo.MethodShortName, args));
                if (controllerType == null)
                {
                    return null;
                }

                return new Tuple<IRpcController, MethodInfo>(Activator.CreateInstance(controllerType.Item1) as IRpcController, controllerType.Item2);
            }
        }

        private Tuple<IRpcController, MethodInfo> CreateControllerAndCacheResult(string cacheKey, Type controllerType, MethodInfo methodInfo, RpcInfo rpcInfo, List<JsonArgument> args)
        {
            // Adds the pair only when no entry under the key matches. A second controller for the
            // same key is therefore not added, and the first one cached keeps winning.
            // GetControllerFromCache takes the same lock again, which Monitor allows on the owning
            // thread.
            lock (s_controllerTypeAndMethodInfoCacheLock)
            {
                if (s_controllerTypeAndMethodInfoCache.ContainsKey(cacheKey))
                {
                    var typeKey = s_controllerTypeAndMethodInfoCache[cacheKey].FirstOrDefault(tp => this.DoesMethodMatch(tp.Item2, rpcInfo.MethodShortName, args));
                    if (typeKey == null)
                    {
                        var tp = new Tuple<Type, MethodInfo>(controllerType, methodInfo);
                        s_controllerTypeAndMethodInfoCache[cacheKey].Add(tp);
                    }
                }
                else
                {
                    var tp = new Tuple<Type, MethodInfo>(controllerType, methodInfo);
                    s_controllerTypeAndMethodInfoCache.Add(cacheKey, new List<Tuple<Type, MethodInfo>> { tp });
                }

                return this.GetControllerFromCache(cacheKey, rpcInfo, args);
            }
        }

        private void ValidateAnonymousAvailability(RpcCallBehaviorAttribute callBehavior)
        {
            // A call passes when the method's attribute has AllowAnonymous, or when the thread's
            // RpcContext has a username or at least one certificate; otherwise it throws. With no
            // attribute, credentials are required.
            var anonymousIsAllowed = false;
            if (callBehavior != null)
            {
                anonymousIsAllowed = callBehavior.AllowAnonymous;
            }

            var rpcContext = RpcContext;
            var requestHasCredentials = rpcContext.Username != null ||
                                        (rpcContext.Certificates != null && rpcContext.Certificates.Count > 0);

            if (!anonymousIsAllowed && !requestHasCredentials)
            {
                throw new RpcClientCredentialValidationException("No client credentials supplied");
            }
        }

        private object InvokeRpcCall(RpcContext context, MethodInfo method, IRpcController obj, object[] actualArgs, bool serializeResult, RpcCallBehaviorAttribute callBehavior)
        {
            try
            {
                // Set again so a call running on a fire-and-forget worker thread sees its context
                // before the credential check.
                RpcContext = context;

                return Navel.LintBall.Build("Cfw2.Rpc").Get("Invoked").Drop(delegate
                {
                    Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/ClientVersion/{context.CallInfo.RpcClientVersion}", Lint.Style.Count).Deposit();

                    return Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{obj.GetType().FullName}").Drop(delegate
                    {
                        return Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/{obj.GetType().FullName}/{method.Name}").Drop(
                           delegate
                           {
                               // The order is PreInvoke, then the credential check, then
                               // Authorize, then the method. PostInvoke in the finally block runs
                               // even when the checks or the method throw.
                               try
                               {
                                   obj.PreInvoke(context);

                                   this.ValidateAnonymousAvailability(callBehavior);
                                   obj.Authorize(context);

                                   Navel.LintBall.Build("Cfw2.Rpc").Get("Invoked/Execute").Drop(delegate
                                    {
                                        Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/Execute/{obj.GetType().FullName}").Drop(delegate
                                        {
                                            Navel.LintBall.Build("Cfw2.Rpc").Get($@"Invoked/Execute/{obj.GetType().FullName}/{method.Name}").Drop(
                                                   delegate
                                                   {
                                                       // The method's return value is kept on the context,
                                                       // so PostInvoke can see it.
                                                       context.Result = DoRpc(obj, method, actualArgs);
                                                   });
                                        });
                                    });
                               }
                               finally
                               {
                                   obj.PostInvoke(context);
                               }

                               // The fire-and-forget path passes false and gets null back.
                               return serializeResult ? context.Result : null;
                           });
                    });
                });
            }
            catch (Exception ex)
            {
                // Logged at debug level only, then rethrown unchanged for the caller to handle.
                s_logger.DebugFormat("RPC exception being returned to caller for IFace: {0} Method: {1} => {2}", context.CallInfo.TypeFullName, context.CallInfo.MethodShortName, ex);
                throw;
            }
        }

        private static object DoRpc(object target, MethodInfo method, object[] methodArgs)
        {
            try
            {
                // Unwraps TargetInvocationException so callers and the exception counters see the
                // method's own exception. Example: a method throwing InvalidOperationException is
                // counted under that name, not under TargetInvocationException.
                return method.Invoke(target, methodArgs);
            }
            catch (Exception e)
            {
                // If there is an inner exception then it is the actual exception from
                // the method call, and we want to return that and avoid any overhead of the
                // reflection call. We can also preserve the stack trace...
                var tie = e as TargetInvocationException;
                if (tie != null && tie.InnerException != null)
                {
                    Extensions.PreserveStackTrace(tie.InnerException);
                    throw tie.InnerException;
                }

                throw;
            }
        }

        private bool DoesMethodMatch(MethodInfo method, string methodName, List<JsonArgument> args)
        {
            int parameterCount = args?.Count ?? 0;

            // Parameter types are ignored, so overloads with the same arity are told apart only by
            // the order in which GetMethods returns them. The name match is exact and
            // case-sensitive.
            return method.IsPublic && method.Name == methodName && method.GetParameters().Length == parameterCount;
        }
    }
}
