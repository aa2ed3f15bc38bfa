/*
 * Serializable result that adds a string Value to AuthorizedActionResult's inherited members.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class EncryptActionResult : AuthorizedActionResult
    {
        public string Value { get; set; }
        
        public EncryptActionResult() { }        
    }
}
