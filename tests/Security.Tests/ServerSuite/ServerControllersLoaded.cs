using System;
using System.Runtime.CompilerServices;

namespace Security.Tests.ServerSuite
{
    /// <summary>
    /// RpcHostEndpointRegistrar lists the controllers of the assemblies loaded when any test first
    /// uses it, as the host loads every plug-in of its folder before the pipes open; so the server
    /// suite's controller assemblies are loaded with the test assembly, whatever test runs first.
    /// </summary>
    internal static class ServerControllersLoaded
    {
        [ModuleInitializer]
        internal static void Load()
        {
            GC.KeepAlive(new[] { typeof(Zalmevik.Server.SqlServer.Service), typeof(Zalmevik.Server.HttpForward.HttpForwardService) });
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler's module initializer marker, which .NET Framework's reference assemblies lack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
