using System.ComponentModel;
using System.Configuration.Install;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
    }
}
