/*
 * Result of creating a machine object: the base result code and message, a more specific
 * CreateMachineResultCode, and the container.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class CreateMachineResult: AuthorizedActionResult
    {
        public CreateMachineResult()
        {
        }

        /// <summary>
        /// Passes code and message to the base result and keeps the extended code; Container stays
        /// null.
        /// </summary>
        public CreateMachineResult(ResultCode code, CreateMachineResultCode extendedCode, string message)
            : base(code, message)
        {
            ExtendedCode = extendedCode;
        }

        public string Container { get; set; }

        public CreateMachineResultCode ExtendedCode { get; set; }
    }
}
