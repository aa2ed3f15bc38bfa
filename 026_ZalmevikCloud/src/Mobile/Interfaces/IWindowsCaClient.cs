/*
 * Declares CSR submission, status polling and certificate revocation against a Windows CA;
 * PollCsrStatus takes a RequestId like the one a CSR response carries.
 */
namespace Zalmevik.Cloud.Mobile.Interfaces
{
    public interface IWindowsCaClient
    {
        WinCaCsrResponse SubmitCsr(WinCaClientCsrRequest request);

        WinCaRevokeCertResponse RevokeCertificate(WinCaClientRevokeCertRequest request);

        WinCaCsrResponse PollCsrStatus(WinCaPollRequest request);
    }
}
