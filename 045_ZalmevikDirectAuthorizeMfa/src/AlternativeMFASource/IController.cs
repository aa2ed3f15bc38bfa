/*
 * Controller contract with confirm and cancel handlers and a parameterless OnUpdate event for UI
 * updates.
 */
namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public delegate void UpdateUIFunc();

    public interface IController
    {
        // Event for async operation.
        event UpdateUIFunc OnUpdate;

        void OnConfirm();

        void OnCancel();
    }
}
