using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.Collections;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// A class to deal with "crammed" attributes.  Crammed attributes are when values are placed in an
    /// existing attribute (e.g. Zalmevik datum "cramms" it's vdata into altSecurityIdentities).
    ///
    /// To make room, the original values are typically removed prior to setting our information, and
    /// maintenance of this information is generally done in this class.
    /// </summary>
    public class CrammedAttributes
    {
        /// <summary>
        /// Crammed values have the form "key:value"; the key is everything before the first colon.
        /// </summary>
        private static char[] ATTRIBUTE_VALUE_SEPARATORS = new char[] { ':' };

        /// <summary>
        /// Provide an iterator that returns values of "right half" (post ':') where attributes match 'left half'
        /// </summary>
        /// <param name="values">List of string values</param>
        /// <param name="attribute">Attribute keyword to return</param>
        public static IEnumerable<string> GetAttributes(IEnumerable<string> values, string attribute)
        {
            string matchAttr = string.Format("{0}:", attribute);
            return values.Where(identity => identity.StartsWith(matchAttr)).Select(identity => identity.Substring(matchAttr.Length));
        }

        /// <summary>
        /// Get an attribute from altSecurityIdentities
        /// </summary>
        /// <param name="adObj">AD Object to retrieve attribute 'attribute' from, assume attribute is altSecurityIdentities</param>
        /// <param name="attribute">Attribute to retrieve</param>
        /// <returns>String when found, or null if the attribute was not found</returns>
        public static string GetIdentityAttribute(AbstractDirectoryEntry adObj, string attribute)
        {
            // Returns the first match in stored order, or null when none matches; the Get helpers
            // below use the same attribute, matching and order.
            return GetAttributes(adObj.GetValues<string>("altSecurityIdentities"), attribute).FirstOrDefault();
        }

        /// <summary>
        /// Get a keyword from keywords
        /// </summary>
        /// <param name="adObj">AD Object to retrieve attribute 'attribute' from, assume attribute is keywords</param>
        /// <param name="attribute">Attribute to retrieve</param>
        /// <returns>String when found, or null if the attribute was not found</returns>
        public static string GetKeywordsAttribute(AbstractDirectoryEntry adObj, string attribute)
        {
            return GetAttributes(adObj.GetValues<string>("keywords"), attribute).FirstOrDefault();
        }


        /// <summary>
        /// Get multiple identity attributes from altSecurityIdentities
        /// </summary>
        /// <param name="adObj">AD Object to retrieve attribute 'attribute' from, assume attribute is altSecurityIdentities</param>
        /// <param name="attribute">Attribute to retrieve</param>
        /// <returns>List of object identities matching</returns>
        public static List<string> GetMultiIdentityAttribute(AbstractDirectoryEntry adObj, string attribute)
        {
            return GetAttributes(adObj.GetValues<string>("altSecurityIdentities"), attribute).ToList();
        }

        /// <summary>
        /// Get multiple keywords attributes from keywords
        /// </summary>
        /// <param name="adObj">AD Object to retrieve attribute 'attribute' from, assume attribute is keywords</param>
        /// <param name="attribute">Attribute to retrieve</param>
        /// <returns>List of keywords matching</returns>
        public static List<string> GetMultiKeywordsAttribute(AbstractDirectoryEntry adObj, string attribute)
        {
            return GetAttributes(adObj.GetValues<string>("keywords"), attribute).ToList();
        }

        /// <summary>
        /// Set crammed attributes on a DirectoryEntry
        /// </summary>
        /// <param name="adObj">Object supporting NewProperty with commit</param>
        /// <param name="property">Property to set, e.g. altSecurityIdentities</param>
        /// <param name="attributes">Enumeration of keys to set (e.g. x500dn, x509sha1, etc.)</param>
        /// <param name="values">Enumeration of values to set</param>
        /// <param name="commit">Flag should commit</param>
        public static void SetAttributes(DirectoryEntry adObj, string property, IEnumerable<string> attributes, IEnumerable<string> values, bool commit)
        {
            // Keys become "key:" so that removal is a full-key prefix match rather than a partial
            // one.
            var newAttrs = attributes.Select(k => k + ":");
            // ToArray takes the surviving values before Clear, since the query reads the same
            // collection that Clear empties.
            var oldValues = adObj.Properties[property].OfType<string>().Where(v => !newAttrs.Any(k => v.StartsWith(k, StringComparison.Ordinal))).ToArray();
            adObj.Properties[property].Clear();
            adObj.Properties[property].AddRange(oldValues);
            // Zip pairs keys and values by position and stops at the shorter list; a null value
            // drops that pair, so e.g. keys [a,b] and values [1,null] write only "a:1".
            var newValues = attributes.Zip(values, (k, v) => (v == null) ? null : String.Format("{0}:{1}", k, v)).Where(v => v != null).ToArray();
            adObj.Properties[property].AddRange(newValues);

            // Without commit the changes stay only on the DirectoryEntry until the caller commits.
            if (commit)
            {
                adObj.CommitChanges();
            }
        }

        /// <summary>
        /// Set a crammed attribute into an AD Object.
        /// </summary>
        /// <param name="adObj">Object to set attributes in</param>
        /// <param name="property">Attribute to set</param>
        /// <param name="attribute">Specific properties to set</param>
        /// <param name="value">Value to set</param>
        /// <param name="commit">Flag to commit changes</param>
        public static void SetAttribute(DirectoryEntry adObj, string property, string attribute, string value, bool commit)
        {
            SetAttributes(adObj, property, new string[] { attribute }, new string[] { value }, commit);
        }



        /// <summary>
        /// Set an attribute in the altSecurityIdentities list
        ///
        /// Existing attributes of the same type will be removed.  If value is null, the
        /// attribute will not be written.
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="value">Value to set</param>
        /// <param name="commit">Should commit changes</param>
        public static void SetIdentityAttribute(DirectoryEntry adObj, string attribute, string value, bool commit)
        {
            SetAttribute(adObj, "altSecurityIdentities", attribute, value, commit);
        }

        /// <summary>
        /// Set an attribute in the altSecurityIdentities list -- assume commit
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="value">Value to set</param>
        public static void SetIdentityAttribute(DirectoryEntry adObj, string attribute, string value)
        {
            SetIdentityAttribute(adObj, attribute, value, true);
        }
        
        /// <summary>
        /// Set a crammed attribute into an AD Object.
        /// </summary>
        /// <param name="adObj">Object to set attributes in</param>
        /// <param name="attributes">Attributes to modify</param>
        /// <param name="values">Values to set respetively</param>
        public static void SetIdentityAttributes(DirectoryEntry adObj, IEnumerable<string> attributes, IEnumerable<string> values, bool commit = true)
        {
            SetAttributes(adObj, "altSecurityIdentities", attributes, values, commit);
        }

        /// <summary>
        /// Set an attribute in the keywords list
        ///
        /// Existing attributes of the same type will be removed.  If value is null, the
        /// attribute will not be written.
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="value">Value to set</param>
        /// <param name="commit">Should commit changes</param>
        public static void SetKeywordAttribute(DirectoryEntry adObj, string attribute, string value, bool commit)
        {
            SetAttribute(adObj, "keywords", attribute, value, commit);
        }

        /// <summary>
        /// Set multiple attributes without commit
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void SetMultiAttributeWithoutCommit(DirectoryEntry adObj, string property, string attribute, List<string> values)
        {
            // Replaces every "attribute:" value with the new list and keeps the others; duplicates
            // in values are written as they stand.
            string matchAttr = attribute + ":";
            List<string> existingAttributes = new List<string>();
            // The kept values are read into a list before Clear, since the collection cannot be
            // cleared while being read.
            foreach (string existing in adObj.Properties[property])
            {
                if (!existing.StartsWith(matchAttr))
                {
                    existingAttributes.Add(existing);
                }
            }
            adObj.Properties[property].Clear();
            foreach (string existing in existingAttributes)
            {
                adObj.Properties[property].Add(existing);
            }
            foreach (string value in values)
            {
                string setting = attribute + ":" + value;
                adObj.Properties[property].Add(setting);
            }
        }

        /// <summary>
        /// Add the specified values, keeping the other existing ones
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void AddToMultiAttribute(DirectoryEntry adObj, string property, string attribute, List<string> values)
        {
            string matchAttr = attribute + ":";
            List<string> existingAttributes = new List<string>();
            foreach (string existing in adObj.Properties[property])
            {
                // keep others
                if (existing.StartsWith(matchAttr))
                {
                    // The prefix sits at index 0 here, so this takes everything after
                    // "attribute:".
                    string identity = existing.Substring(existing.IndexOf(matchAttr) + matchAttr.Length);
                    if (!values.Contains(identity))
                    {
                        existingAttributes.Add(existing);
                    }
                }
                else
                {
                    existingAttributes.Add(existing);
                }
            }
            adObj.Properties[property].Clear();
            foreach (string existing in existingAttributes)
            {
                adObj.Properties[property].Add(existing);
            }
            foreach (string value in values)
            {
                string setting = attribute + ":" + value;
                adObj.Properties[property].Add(setting);
            }
            // Unlike SetMultiAttributeWithoutCommit, this always commits.
            adObj.CommitChanges();
        }

        /// <summary>
        /// Set multiple identity attributes
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void SetMultiIdentityAttribute(DirectoryEntry adObj, string attribute, List<string> values)
        {
            SetMultiAttributeWithoutCommit(adObj, "altSecurityIdentities", attribute, values);
            adObj.CommitChanges();
        }
        /// <summary>
        /// Set multiple identity attributes without commit
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void SetMultiIdentityAttributeWithoutCommit(DirectoryEntry adObj, string attribute, List<string> values)
        {
            SetMultiAttributeWithoutCommit(adObj, "altSecurityIdentities", attribute, values);
        }

        /// <summary>
        /// Set multiple keywords attributes
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void SetMultiKeywordsAttribute(DirectoryEntry adObj, string attribute, List<string> values)
        {
            SetMultiAttributeWithoutCommit(adObj, "keywords", attribute, values);
            adObj.CommitChanges();
        }

        /// <summary>
        /// Add the specified values, keeping the other existing ones
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void AddToMultiIdentityAttribute(DirectoryEntry adObj, string attribute, List<string> values)
        {
            AddToMultiAttribute(adObj, "altSecurityIdentities", attribute, values);
        }

        /// <summary>
        /// Add the specified value, keeping the other existing ones
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="value">Value to add</param>
        public static void AddToMultiIdentityAttribute(DirectoryEntry adObj, string attribute, string value)
        {
            AddToMultiIdentityAttribute(adObj, attribute, new List<string> { value });
        }

        /// <summary>
        /// Add the specified values, keeping the other existing ones
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="values">Values to set</param>
        public static void AddToMultiKeywordsAttribute(DirectoryEntry adObj, string attribute, List<string> values)
        {
            AddToMultiAttribute(adObj, "keywords", attribute, values);
        }

        /// <summary>
        /// Add the specified value, keeping the other existing ones
        /// </summary>
        /// <param name="adObj">Object manipulate</param>
        /// <param name="attribute">Attribute to modify</param>
        /// <param name="value">Value to add</param>
        public static void AddToMultiKeywordsAttribute(DirectoryEntry adObj, string attribute, string value)
        {
            AddToMultiKeywordsAttribute(adObj, attribute, new List<string> { value });
        }
    }
}
