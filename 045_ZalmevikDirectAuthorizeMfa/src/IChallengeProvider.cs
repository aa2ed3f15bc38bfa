using System.Collections.Generic;
using System.Threading;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// UI side of a cloud identity challenge: fetches mechanisms, shows them and collects the
    /// user's answer.
    /// </summary>
    public interface IChallengeProvider
    {
        // display the error message
        void DisplayError();
        void DisplayError(string error);

        // initialize the challenge fetching from Cis
        Response Initialize(CancellationTokenSource source, ICisUser user=null);

        // set the mechanisms that we want to display
        void SetMechanism(List<ChallengeMechanism> mechanisms, CancellationTokenSource source);

        // get the authentication response from the user
        Response GetAuthResponse(CancellationTokenSource source);

        // Return the current selected mechanism when the above function return
        ChallengeMechanism SelectedMechanism { get; }
    }
}
