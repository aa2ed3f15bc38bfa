/*
 * Holds the server's capability names as an array, with an error state and message.
 */
namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class ScepCapabilitiesResponse
    {
        public string[] Capabilities { get; set; }

        public ScepClientErrorState ErrorState { get; set; }

        public string ErrorMessage { get; set; }
    }
}
