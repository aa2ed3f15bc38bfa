using System;
using System.Reflection;
using Xunit;

namespace Security.Tests.AgentConfig
{
    /// <summary>
    /// 044, the MDM auto-personalization (the program keeps the class internal, so it is
    /// reached as the program reaches it). 055's wizard stops at the service manager query
    /// under Mono, so it has no test here.
    /// </summary>
    [Collection("UI")]
    public class MdmAutoPersonalizeTests
    {
        private static object Create(string typeName, string assembly)
        {
            Type type = Type.GetType(typeName + ", " + assembly, true);
            return Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// A device enrolled on behalf of nobody is not personalized, and the run ends quietly.
        /// </summary>
        [Fact]
        public void AutoPersonalize_WithoutAnOnBehalfOfUser_LeavesTheEndpointUnpersonalized()
        {
            object autoPersonalize = Create("Zalmevik.DirectAuthorize.Mdm.Config.AutoPersonalize", "Zalmevik.DirectAuthorize.Mdm.Config");

            autoPersonalize.GetType().GetMethod("Run").Invoke(autoPersonalize, null);

            Assert.Equal(string.Empty, Zalmevik.DirectAuthorize.Common.AgentSettings.EndpointPersonalSid);
        }
    }
}
