/*
 * Gathers weighted command suggestions and turns them into the word list that AutoCompIntelliSense
 * searches. Entries arrive one at a time through AddProgressDataItem, which merges repeats and
 * keeps the list within its capacity. ThreadCompleted then splits each entry's text and copies the
 * allowed words into ListDatas. Words named in an embedded XML resource, loaded in the
 * constructor, are never copied. AutoCompletionDatas must be assigned before either method is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;


namespace Zalmevik.DirectAudit.Common.Controls
{

    public class AutoCompleteHelper
    {
        Zalmevik.DirectAudit.Common.Logic.Api.Connection m_onnection;

        /// <summary>
        /// This is the number of '|'-separated segments that ThreadCompleted reads from each entry.
        /// </summary>
        public const int MaxCount = 2;
        public const int ListMaxLength = 10;
        public const int MaxLength = 1000;

        private const string XML_FILE = "AutoSuggestion.xml";
        private const string XML_ROOT_NODE = "Root";
        private const string XML_TYPE_ATTRIBUTE = "type";

        private List<string> m_ListDatas;
        private List<ICompletionData> m_AutoCompletionDatas;
        private AutoCompIntelliSense m_AutoCompIntelliSense;

        public List<ICompletionData> AutoCompletionDatas
        {
            get
            {
                return m_AutoCompletionDatas;
            }
            set
            {
                m_AutoCompletionDatas = value;
            }
        }

        public List<string> ListDatas
        {
            get
            {
                return m_ListDatas;
            }
            set
            {
                m_ListDatas = value;
            }
        }

        public AutoCompIntelliSense AutoCompIntelli
        {
            get
            {
                // The instance is created once, on first read, from the ListDatas list held at
                // that moment. Words that ThreadCompleted later adds to that same list are seen,
                // but a list assigned afterwards is not.
                if ( m_AutoCompIntelliSense == null )
                {
                    m_AutoCompIntelliSense = new AutoCompIntelliSense( ListDatas );
                }
                return m_AutoCompIntelliSense;
            }
        }

        public void AddProgressDataItem( ICompletionData data )
        {
            // IndexOf uses Equals, so for DefaultCompletionData an entry with the same Text counts
            // as present whatever its priority. The priorities are then summed, so 3 plus 2 gives
            // 5.
            int index = AutoCompletionDatas.IndexOf( data );
            if ( index >= 0 )
            {
                AutoCompletionDatas[index].Priority += data.Priority;
            }
            else
            {
                // Capacity, set by whoever created the list, serves as the size limit; adding only
                // below it keeps the list from growing.
                if ( AutoCompletionDatas.Count < AutoCompletionDatas.Capacity )
                {
                    AutoCompletionDatas.Add( data );
                }
                else
                {
                    // Sort uses the items' IComparable, which for DefaultCompletionData puts
                    // higher priorities first, so the last item is the weakest. With capacity 3
                    // holding 5, 4 and 2, a new item of 3 replaces the 2, while a new item of 2 is
                    // dropped because a tie does not win.
                    AutoCompletionDatas.Sort();
                    if ( data.Priority > AutoCompletionDatas[AutoCompletionDatas.Count - 1].Priority )
                    {
                        AutoCompletionDatas.RemoveAt( AutoCompletionDatas.Count - 1 );
                        AutoCompletionDatas.Add( data );
                    }
                }
            }
        }
        /// <summary>
        /// Returns false when the word equals any listed text, or starts with a text marked Begin;
        /// both checks ignore case.
        /// </summary>
        private bool IsSuggestItem( string data )
        {
            foreach ( NoSuggestItem item in m_noAuggestList )
            {
                if ( item.Text.Equals( data, StringComparison.OrdinalIgnoreCase ) )
                {
                    return false;
                }
                if ( item.Type == Type.Begin && data.StartsWith( item.Text, StringComparison.OrdinalIgnoreCase ) )
                {
                    return false;
                }
            }
            return true;
        }

        public bool ThreadCompleted()
        {
            foreach ( ICompletionData data in AutoCompletionDatas )
            {
                // Empty segments are dropped and at most three are produced, the last one holding
                // any remaining text. Only the first MaxCount segments are used.
                string[] elements = data.Text.Split( new char[] { '|' }, 3, StringSplitOptions.RemoveEmptyEntries );
                /*
				 * Only insert 2 items in the listbox:
				 * e.g 
				 * 	  USER|ROLE          insert USER and ROLE
				 *    SYSTEM|CATEGORY    insert SYSTEM and CATEGORY
				 *    ...
				 */
                for ( int index = 0; index < MaxCount && index < elements.Length; index++ )
                {
                    string item = elements[index].Trim();

                    // ListDatas.Contains is case-sensitive, so "User" and "USER" can both be
                    // added, whereas the no-suggest check ignores case.
                    if ( item.Length > 0 && ListDatas != null && !ListDatas.Contains( item ) && IsSuggestItem( item ) )
                    {
                        ListDatas.Add( item );
                    }
                }
            }
            if ( ListDatas != null && ListDatas.Count > 0 )
            {
                return true;
            }
            return false;

        }

        public AutoCompleteHelper( Common.Logic.Api.Connection connection )
        {
            m_onnection = connection;
            // If loading fails, the list is empty or partial, and the missing words are simply
            // suggested.
            m_noAuggestList = LoadNoSuggestItem();
        }
        private enum Type
        {
            Exactly,
            Begin
        }

        private class NoSuggestItem
        {
            public string Text { get; private set; }
            public Type Type { get; private set; }

            public NoSuggestItem( string text, Type type )
            {
                Text = text;
                Type = type;
            }
        }
        private List<NoSuggestItem> m_noAuggestList;
        private List<NoSuggestItem> LoadNoSuggestItem()
        {
            List<NoSuggestItem> list = new List<NoSuggestItem>();
            try
            {
                // The resource name is the executing assembly's name followed by
                // ".AutoSuggestion.xml".
                string resourceName = string.Format( CultureInfo.InvariantCulture, "{0}.{1}", Assembly.GetExecutingAssembly().GetName().Name, XML_FILE );
                // If the resource is absent, the stream is null and the StreamReader constructor
                // throws ArgumentNullException, which the catch below logs.
                using ( StreamReader reader = new StreamReader( Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName ) ) )
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load( reader );
                    XmlNode rootNode = doc.SelectSingleNode( XML_ROOT_NODE );
                    if ( rootNode != null )
                    {
                        foreach ( XmlNode childNode in rootNode.ChildNodes )
                        {
                            if ( childNode is XmlElement && !string.IsNullOrEmpty( childNode.InnerText.Trim() ) )
                            {
                                XmlAttribute suggestType = childNode.Attributes[XML_TYPE_ATTRIBUTE];
                                if ( null != suggestType )
                                {
                                    // A type of "Begin", in any case and with surrounding spaces,
                                    // makes a prefix rule. Any other value, or no type attribute,
                                    // means an exact match.
                                    if ( suggestType.Value.Trim().Equals( Type.Begin.ToString(), StringComparison.OrdinalIgnoreCase ) )
                                    {
                                        list.Add( new NoSuggestItem( childNode.InnerText.Trim(), Type.Begin ) );
                                    }
                                    else
                                    {
                                        list.Add( new NoSuggestItem( childNode.InnerText.Trim(), Type.Exactly ) );
                                    }
                                }
                                else
                                {
                                    list.Add( new NoSuggestItem( childNode.InnerText.Trim(), Type.Exactly ) );
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                // Exceptions are logged rather than thrown, so a bad resource does not stop the
                // helper from being built.
                Zalmevik.Garratia.Log.Error( ex.ToString() );
            }
            return list;
        }
    }
}
