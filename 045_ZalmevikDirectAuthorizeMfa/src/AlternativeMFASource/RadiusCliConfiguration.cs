/*
 * Supplies the diagnostics command-line option 'r', which shows only the RADIUS client
 * configuration.
 */
namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class RadiusCliConfiguration : IDiagnosticsCliConfiguration
    {
        public char Argument
        {
            get { return 'r'; }
        }
        
        
        public string Description
        {
            get { return "Show radius client configuration only"; }
        }
    }
}
