/*
 * Holds the raw reply bytes of a SCEP PKI operation, plus error state and message.
 */
namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class ScepPkiOperationResponse
    {
        public byte[] OperationResponse;

        public ScepClientErrorState ErrorState { get; set; }

        public string ErrorMessage { get; set; }
    }
}
