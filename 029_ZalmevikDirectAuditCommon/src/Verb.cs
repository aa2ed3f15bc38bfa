using Zalmevik.Garratia.Windows.MMCLib;
using System.Collections.ObjectModel;

namespace Zalmevik.DirectAudit.Common
{
    /// <summary>
    /// Holds the state of one console verb; new verbs start visible and enabled but unchecked.
    /// </summary>
    public class Verb
    {
        private MMC_CONSOLE_VERB m_verb;

        // this is a work around for console verb visibilty control.
        // It seems like MMC doesn't check the verb visibility on selection change events
        // The Verb visibility of Delete badge (and verbs to be checked on selection change) should be controlled in RefreshVerbs() manully
        private bool m_visible;

        private bool m_enabled;

        private bool m_checked;

        public Verb(MMC_CONSOLE_VERB verb)
        {
            m_verb = verb;
            m_visible = true;
            m_enabled = true;
        }

        public MMC_CONSOLE_VERB MmcVerb
        {
            get { return m_verb; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; }
        }
    }

    /// <summary>
    /// Keyed by the console verb, so adding the same verb twice throws from the base collection.
    /// </summary>
    public class VerbCollection : KeyedCollection<MMC_CONSOLE_VERB, Verb>
    {
        /// <summary>
        /// Not checked against the collection, so it can name a verb that was never added.
        /// </summary>
        private MMC_CONSOLE_VERB m_default;

        protected override MMC_CONSOLE_VERB GetKeyForItem(Verb item)
        {
            return item.MmcVerb;
        }

        public MMC_CONSOLE_VERB DefaultVerb
        {
            get { return m_default;  }
            set { m_default = value; }
        }

        /// <summary>
        /// Returns the new verb so callers can set its flags right after adding it.
        /// </summary>
        public Verb Add(MMC_CONSOLE_VERB verbType)
        {
            Verb verb = new Verb(verbType);
            Add(verb);
            return verb;
        }
    }
}
