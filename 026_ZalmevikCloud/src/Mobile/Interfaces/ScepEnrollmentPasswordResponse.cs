/*
 * Carries the fetched challenge password, or an error state and message on failure.
 */
namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public class ScepEnrollmentPasswordResponse
    {
        public string EnrollmentPassword { get; set; }

        public ScepClientErrorState ErrorState { get; set; }

        public string ErrorMessage { get; set; }
    }
}
