using System;
using System.ServiceModel;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Garratia;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
	static class ProxyExceptionHandler
	{
		/// <summary>
		/// Returns for Success and for any code not listed below; every listed failure throws
		/// AuthorizedActionException with its own resource message.
		/// </summary>
		public static void HandleAuthorizedActionResult(AuthorizedActionResult.ResultCode result)
		{
		switch (result)
		{
			case AuthorizedActionResult.ResultCode.Success:
				return;

			case AuthorizedActionResult.ResultCode.ActionFailed:
				throw new AuthorizedActionException(Properties.Resources.ERROR_AUTHORIZED_ACTION_FAILED);

			case AuthorizedActionResult.ResultCode.AccessDenied:
				throw new AuthorizedActionException(Properties.Resources.ERROR_AUTHORIZED_ACCESS_DENIED);

			case AuthorizedActionResult.ResultCode.UnknownCustomerId:
				throw new AuthorizedActionException(Properties.Resources.ERROR_AUTHORIZED_UNKNOWN_CUSTOMER_ID);

			case AuthorizedActionResult.ResultCode.CommunicationFailure:
				throw new AuthorizedActionException(Properties.Resources.ERROR_AUTHORIZED_COMMUNICATION_FAILURE);

			case AuthorizedActionResult.ResultCode.OperationTimeout:
				throw new AuthorizedActionException(Properties.Resources.ERROR_AUTHORIZED_OPERATION_TIMEOUT);

			case AuthorizedActionResult.ResultCode.UnknownFailure:
				throw new AuthorizedActionException(Properties.Resources.ERROR_AUTHORIZED_UNKNOWN_FAILURE);

			default:
				return;
		}
		}

		/// <summary>
		/// An existing ProxyClientException is returned unchanged so it is not wrapped twice.
		/// ZalmevikException keeps its own message; anything else gets the generic proxy failure
		/// text. Every new exception keeps the original as inner exception.
		/// </summary>
		public static ProxyClientException GetException(Exception ex)
		{
			if (ex is ProxyClientException)
			{
				return (ProxyClientException)ex;
			}
			else if (ex is CommunicationException)
			{
				return new ProxyCommunicationException(Properties.Resources.ERROR_PROXY_COMMUNICATION, ex);
			}
			else if (ex is TimeoutException)
			{
				return new ProxyOperationTimeoutException(Properties.Resources.ERROR_TIMEOUT, ex);
			}
			else if (ex is ZalmevikException)
			{
				return new ProxyClientException(ex.Message, ex);
			}
			else
			{
				return new ProxyClientException(Properties.Resources.ERROR_PROXY_FAILURE, ex);
			}
		}

	}
}
