/*
 * Adds one name/value pair to a URI's query string. It parses the existing query into a
 * collection, appends the pair and re-encodes every entry. Because entries are regrouped by key,
 * repeated keys come out next to each other: "?a=1&b=2&a=3" plus c=4 becomes "a=1&a=3&b=2&c=4".
 */
using System;
using System.Text;
using System.Web;

namespace Zalmevik.Cloud.Mobile.DerivedCredsPlugin
{
    public static class UriUtility
    {
        public static Uri AddQuery(this Uri uri, string name, string value)
        {
            var httpValueCollection = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(uri.Query);
            query.Add(name, value);

            if (query.Count == 0)
            {
                httpValueCollection.Query = string.Empty;
            }
            else
            {
                var stringBuilder = new StringBuilder();
                for (var i = 0; i < query.Count; ++i)
                {
                    var key = query.GetKey(i);
                    key = HttpUtility.UrlEncode(key);
                    // A null key comes from a query item without '=', such as "?flag". It is
                    // written back as the bare value, with no "=" prefix.
                    var text = (key != null) ? key + "=" : string.Empty;
                    var values = query.GetValues(i);
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append('&');
                    }
                    if (values == null || values.Length == 0)
                    {
                        stringBuilder.Append(text);
                    }
                    else if (values.Length == 1)
                    {
                        stringBuilder.Append(text);
                        // Values are re-encoded with HttpUtility.UrlEncode, which writes spaces as
                        // '+'.
                        stringBuilder.Append(HttpUtility.UrlEncode(values[0]));
                    }
                    else
                    {
                        for (var j = 0; j < values.Length; ++j)
                        {
                            if (j > 0)
                            {
                                stringBuilder.Append('&');
                            }

                            stringBuilder.Append(text);
                            stringBuilder.Append(HttpUtility.UrlEncode(values[j]));
                        }
                    }
                }
                httpValueCollection.Query = stringBuilder.ToString();
            }
            return httpValueCollection.Uri;
        }
    }
}
