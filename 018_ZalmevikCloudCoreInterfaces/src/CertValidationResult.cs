/*
 * Serializable reply holding one flag that says whether a certificate validated.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class CertValidationResult
    {
        public bool Validated;
    }
}
