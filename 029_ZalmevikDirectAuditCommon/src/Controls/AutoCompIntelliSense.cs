/*
 * Finds up to ten suggestions for a typed prefix in a list of strings, ignoring case and keeping
 * list order. CompleteWord returns only entries that start with the prefix. ListMembers builds a
 * prefix from the text and the newly typed character and passes it to GetMembers. GetMembers takes
 * prefix matches first, then fills any free slots with entries that contain the prefix further in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Controls
{
    [ExcludeFromCodeCoverage]
    public class AutoCompIntelliSense
    {
        /// <summary>
        /// This is the caller's own list, not a copy, so entries the caller adds to it later are
        /// searched too.
        /// </summary>
        List<string> m_datas;

        public AutoCompIntelliSense( List<string> members )
        {
            m_datas = members;
        }

        public List<string> CompleteWord( string strPrefix )
        {
            List<string> matches = new List<string>( m_datas.Count > 10 ? 10 : m_datas.Count );
            for ( int i = 0; i < m_datas.Count && matches.Count < 10; ++i )
            {
                if ( m_datas[i].StartsWith( strPrefix, StringComparison.OrdinalIgnoreCase ) )
                {
                    matches.Add( m_datas[i] );
                }
            }
            return matches;
        }

        public IList<string> ListMembers( string text, char newCharacter )
        {
            // Stays null for any character that is not an underscore, letter, digit or whitespace,
            // so callers must treat null as meaning no list.
            List<string> members = null;
            if ( newCharacter == '_' )
            {
                text += " ";
                members = GetMembers( text );
            }
            else if ( char.IsLetterOrDigit( newCharacter ) || char.IsWhiteSpace( newCharacter ) )
            {
                members = GetMembers( text + newCharacter );
            }
            return members;
        }

        /// <summary>
        /// Gets a list of member names from data.
        /// </summary>
        private List<string> GetMembers( string strPrefix )
        {
            List<string> memberList;
            if ( m_datas.Count < 10 )
            {
                memberList = new List<string>( m_datas.Count );
            }
            else
            {
                memberList = new List<string>( 10 );
            }

            // Get matching member names based on prefix
            for ( int i = 0; i < m_datas.Count && memberList.Count < 10; ++i )
            {
                if ( m_datas[i].StartsWith( strPrefix, StringComparison.OrdinalIgnoreCase ) )
                {
                    memberList.Add( m_datas[i] );
                }
            }
            // The second pass runs only while slots remain and some entries were left out. It adds
            // entries whose first occurrence of the prefix lies past position zero, such as "xAl"
            // for "al" at index 1. It skips any entry already listed under another casing.
            if ( memberList.Count < 10 && memberList.Count < m_datas.Count )
            {
                for ( int i = 0; i < m_datas.Count && memberList.Count < 10; ++i )
                {
                    if ( m_datas[i].IndexOf( strPrefix, 0, m_datas[i].Length, StringComparison.OrdinalIgnoreCase ) > 0 )
                    {
                        if ( !memberList.Exists( delegate ( string data )
                        {
                            return m_datas[i].Equals( data, StringComparison.OrdinalIgnoreCase );
                        } ) )
                        {
                            memberList.Add( m_datas[i] );
                        }
                    }
                }
            }
            return memberList;
        }
    }
}
