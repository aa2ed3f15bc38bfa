/*
 * Formats the list as its strings joined by commas inside parentheses, so "a" and "b" give "(a,b)"
 * and an empty list gives "()".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalmevik.Garratia
{
    public class StringList : List<String>
    {
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            foreach (System.String str in this)
            {
                if (result.Length > 0)
                    result.Append(",");
                result.Append(str);
            }
            return (System.String.Format("({0})", result));
        }
    }
}
