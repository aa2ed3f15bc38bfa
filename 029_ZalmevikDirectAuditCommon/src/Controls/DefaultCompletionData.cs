/*
 * Represents a completion entry with fixed text and an adjustable priority. Identity depends only
 * on the text, and ordering puts higher priorities first. This lets AutoCompleteHelper find an
 * entry by its text and sort so that the weakest entry ends up last.
 */
using System;

namespace Zalmevik.DirectAudit.Common.Controls
{
    public class DefaultCompletionData : ICompletionData, IComparable
    {
        public string Text { get; private set; }

        public int Priority { get; set; }

        public DefaultCompletionData( string text )
             : this( text, 0 )
        {
        }

        public DefaultCompletionData( string text, int priority )
        {
            Text = text;
            Priority = priority;
        }

        /// <summary>
        /// Equality and the hash use only Text, compared ordinally and case-sensitively, so "ls"
        /// with priority 1 equals "ls" with priority 7.
        /// </summary>
        public override bool Equals( object obj )
        {
            if ( obj == null || ! ( obj is DefaultCompletionData ) )
            {
                return false;
            }

            return Text.Equals( ( ( DefaultCompletionData )obj ).Text );
        }
        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        #region IComparable Members

        public int CompareTo( object obj )
        {
            DefaultCompletionData comparer = obj as DefaultCompletionData;
            if ( comparer == null )
            {
                return -1;
            }
            // The operands are reversed so higher priority sorts first: with 5 here and 3 in the
            // other, 3.CompareTo(5) gives -1. Equal priorities fall back to Text order, and any
            // other argument type gives -1.
            if ( comparer.Priority != Priority )
            {
                return comparer.Priority.CompareTo( Priority );
            }

            return Text.CompareTo( comparer.Text );
        }

        #endregion


        /// <summary>
        /// Casting to object avoids calling this operator recursively; a null left side equals only
        /// a null right side.
        /// </summary>
        public static bool operator ==( DefaultCompletionData obj1, DefaultCompletionData obj2 )
        {
            if ( ( object )obj1 == null && ( object )obj2 == null )
            {
                return true;
            }
            if ( ( object )obj1 == null )
            {
                return false;
            }
            return obj1.Equals( obj2 );
        }
        public static bool operator !=( DefaultCompletionData obj1, DefaultCompletionData obj2 )
        {
            return !( obj1 == obj2 );
        }
        /// <summary>
        /// These operators return an int: a null left side gives 1 for &gt; and -1 for &lt;, and
        /// otherwise both return CompareTo.
        /// </summary>
        public static int operator >( DefaultCompletionData obj1, DefaultCompletionData obj2 )
        {
            if ( obj1 == null && obj2 == null )
            {
                return 0;
            }
            if ( obj1 == null )
            {
                return 1;
            }
            return obj1.CompareTo( obj2 );
        }
        public static int operator <( DefaultCompletionData obj1, DefaultCompletionData obj2 )
        {
            if ( obj1 == null && obj2 == null )
            {
                return 0;
            }
            if ( obj1 == null )
            {
                return -1;
            }
            return obj1.CompareTo( obj2 );
        }
    }
}
