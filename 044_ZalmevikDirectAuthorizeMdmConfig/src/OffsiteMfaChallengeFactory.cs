using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mdm.Config.Properties;

namespace Zalmevik.DirectAuthorize.Mdm.Config
{
    // Inject MFA dialog into the authenticator
    // Primary purpose is to eliminate the dependency of MFA library to
    // infrastructure (e.g. message catalog).

    internal class OffsiteMfaChallengeFactory : IChallengeProviderFactory
    {
        public IChallengeProvider Create(ICisService service)
        {
            // Each call builds a new dialog provider titled from the resource catalog, so the MFA
            // library never reads that catalog itself.
            return new CisDialogProvider(service, Resources.OFFSITE_MFA_DIALOG_TITLE);
        }

        public void Destroy(IChallengeProvider provider)
        {
            // Providers not created here are ignored; the as-cast yields null and nothing is
            // disposed.
            var dialog = provider as CisDialogProvider;
            dialog?.Dispose();
        }
    }
}
