/*
 * Bundles failures from modifying a display specifier into one exception whose message is
 * formatted from a resource once, at construction.
 */
using Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Cloud.Mobile
{
    [Serializable]
    internal class DisplaySpecifierException : ZalmevikException
    {
        public DisplaySpecifierException(List<Exception> errors)
        {
            Errors = errors.AsReadOnly();
            // Duplicate messages are dropped before they are joined with spaces, so messages a, a,
            // b give "a b"; an empty list makes Aggregate throw.
            var messages = errors.Select(e => e.Message).Distinct();
            m_message = Resx.FormatString(() => Properties.Resources.ERROR_MODIFY_DISPLAY_SPECIFIER, messages.Aggregate((string a, string b) => a + " " + b));
        }

        public DisplaySpecifierException(Exception innerException) :
            base(String.Empty, innerException)
        {
            Errors = (new List<Exception> { innerException }).AsReadOnly();
            m_message = Resx.FormatString(() => Properties.Resources.ERROR_MODIFY_DISPLAY_SPECIFIER, innerException.Message);
        }

        /// <summary>
        /// Returns the stored text, because the second constructor passes an empty message to the
        /// base class.
        /// </summary>
        public override string Message { get { return m_message; } }

        public IList<Exception> Errors { get; private set; }
        private string m_message;
    }
}
