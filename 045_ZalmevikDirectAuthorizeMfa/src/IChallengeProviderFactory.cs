/*
 * Declares making a challenge provider for an ICisService and destroying it afterwards.
 */
namespace Zalmevik.DirectAuthorize.Mfa
{
    public interface IChallengeProviderFactory
    {
        IChallengeProvider Create(ICisService service);

        void Destroy(IChallengeProvider provider);
    }
}
