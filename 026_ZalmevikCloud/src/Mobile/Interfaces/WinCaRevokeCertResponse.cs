/*
 * Outcome of a revocation request: a revoked flag, an error state and a message; ToString prints
 * all three on one line.
 */
namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class WinCaRevokeCertResponse
    {
        public bool Revoked;

        public WinCaClientErrorState ErrorState;

        public string ErrorMessage;

        public override string ToString()
        {
            return string.Format("Revoked: {0}, ErrorState: {1}, ErrorMessage: {2}",
                this.Revoked, this.ErrorState, this.ErrorMessage);
        }
    }
}
