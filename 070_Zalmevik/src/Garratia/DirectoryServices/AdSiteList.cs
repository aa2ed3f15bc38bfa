/*
 * Renders a list of AdSite values as one line: each site's own string, joined by ", " and wrapped
 * in parentheses. Sites A and B give "(A, B)", and an empty list gives "()".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalmevik.Garratia.DirectoryServices
{
    public class AdSiteList : List<AdSite>
    {
        public override string ToString()
        {
            StringBuilder sitelist = new StringBuilder();

            foreach (AdSite s in this)
            {
                if (sitelist.Length > 0)
                {
                    sitelist.Append(", ");
                }
                sitelist.Append(s);
            }

            return String.Format("({0})", sitelist);
        }
    }
}
