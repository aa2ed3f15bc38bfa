using System;
using Zalmevik.Garratia;
using AgentClient = Zalmevik.DirectAuthorize.Agent.Client.Client;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// A switch to another desktop: the agent does the switch for this session.
    /// </summary>
    public class SwitchDesktopModel : IDisposable
    {
        public SwitchDesktopModel(string desktopName)
        {
            DesktopName = desktopName;
        }

        public string DesktopName { get; private set; }

        public void Switch()
        {
            Log.Verbose("Asking the agent to switch to desktop {0}", DesktopName);
            AgentClient.StartSwitchDesktop(DesktopName);
        }

        public void Dispose()
        {
        }
    }
}
