/*
 * Holds downloaded CA/RA certificate data, or an error state and message.
 */
namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class ScepCaCertResponse
    {
        public ScepCaCertData CaCertData;

        public ScepClientErrorState ErrorState { get; set; }

        public string ErrorMessage { get; set; }
    }
}
