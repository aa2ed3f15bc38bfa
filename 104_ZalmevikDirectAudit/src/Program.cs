using System.ServiceProcess;

namespace Zalmevik.DirectAudit
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new WdadService());
        }
    }
}
