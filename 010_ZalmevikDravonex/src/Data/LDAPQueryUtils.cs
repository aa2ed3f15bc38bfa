/*
 * Builds LDAP search filter strings from a parsed filter tree and offers helpers for object-class
 * lists and distinguished-name parsing. A JSON query goes through JsonQueryParser.Parse into a
 * FilterDef. MakeFilter then walks that tree with Traverse, turning each clause into an escaped
 * LDAP clause and joining siblings with & or |. Every MakeFilter result has the form (&<object
 * classes><clauses>). For users and groups the object-class part comes from the StopGap methods
 * and is stored in the shared FilterParts table before being read back; for computers it is the
 * fixed table entry. LDAPServiceConstants supplies the default object-class and attribute lists
 * that the StopGap methods start from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalmevik.Dravonex.Data
{
    public static class LDAPQueryUtils
    {
        /// <summary>
        /// These are the operator texts inserted between attribute and value, both by the
        /// FilterParts templates and by plain attribute clauses.
        /// </summary>
        private const string OP_EQ = "=";
        private const string OP_GE = ">=";
        private const string OP_GT = ">";

        private const string OP_LE = "<=";

        private const string OP_LT = "<";

        /// <summary>
        /// Returns the default group object classes plus each comma-separated entry of the argument
        /// that is not already present. Union keeps the defaults first and drops exact,
        /// case-sensitive duplicates. Entries are not trimmed, so "posixgroup, custom" adds "
        /// custom" with its leading space.
        /// </summary>
        public static string[] GetGroupObjectClassesArrayStopGap(string groupObjectClassesOneLineCSV)
        {
            if (string.IsNullOrWhiteSpace(groupObjectClassesOneLineCSV))
                return LDAPServiceConstants.GroupObjectClassesArray;
            else
                return LDAPServiceConstants.GroupObjectClassesArray.Union(groupObjectClassesOneLineCSV.Split(',')).ToArray();
        }

        /// <summary>
        /// Builds an OR of objectclass tests over the four default group classes, then appends
        /// extra classes by turning each comma into a clause boundary. Example: "a,b" yields the
        /// defaults followed by (objectclass=a)(objectclass=b) inside the same (|...). Unlike the
        /// array version, duplicates of the defaults are kept.
        /// </summary>
        public static string GetGroupObjectClassFilterExpressionStopGap(string groupObjectClassesOneLineCSV)
        {
            if (string.IsNullOrWhiteSpace(groupObjectClassesOneLineCSV))
                return "(|(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias))";
            else
                return @"(|(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias)(objectclass=" + groupObjectClassesOneLineCSV.Replace(",", ")(objectclass=") + "))";
        }

        /// <summary>
        /// Does the same merge as the group version, over the ten default user classes.
        /// </summary>
        public static string[] GetUserObjectClassesArrayStopGap(string userObjectClassesOneLineCSV)
        {
            if (string.IsNullOrWhiteSpace(userObjectClassesOneLineCSV))
                return LDAPServiceConstants.UserObjectClassesArray;
            else
                return LDAPServiceConstants.UserObjectClassesArray.Union(userObjectClassesOneLineCSV.Split(',')).ToArray();
        }

        /// <summary>
        /// Uses the same construction as the group filter expression: the default user classes come
        /// first, and each CSV entry is appended as its own (objectclass=...) test.
        /// </summary>
        public static string GetUserObjectClassFilterExpressionStopGap(string userObjectClassesOneLineCSV)
        {
            if (string.IsNullOrWhiteSpace(userObjectClassesOneLineCSV))
                return "(|(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser))";
            else
                return @"(|(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser)(objectclass=" + userObjectClassesOneLineCSV.Replace(",", ")(objectclass=") + "))";
        }

        /// <summary>
        /// With no translation table, attribute names pass through unchanged.
        /// </summary>
        public static string MakeFilter(string jsonQuery, SearchType searchType, string objectClassesOneLineCSV)
        {
            return MakeFilter(jsonQuery, searchType, objectClassesOneLineCSV, null);
        }

        /// <summary>
        /// Parses the JSON query into a FilterDef and hands it to the tree-based overload.
        /// </summary>
        public static string MakeFilter(string jsonQuery, SearchType searchType, string objectClassesOneLineCSV, IDictionary<string, string> attributeTranslations)
        {
            var filter = JsonQueryParser.Parse(jsonQuery);
            return MakeFilter(filter, searchType, objectClassesOneLineCSV, attributeTranslations);
        }

        /// <summary>
        /// With a null filter, or a tree whose clauses all drop out, the result is only the
        /// object-class test wrapped in (&amp;...). Operators outside the handled sets throw
        /// FilterException.
        /// </summary>
        public static string MakeFilter(FilterDef filter, SearchType searchType, string objectClassesOneLineCSV, IDictionary<string, string> attributeTranslations)
        {
            var sb = new StringBuilder();

            // Set the object classes specific to the search object 
            //
            if (searchType == SearchType.User)
            {
                // Overwrites the shared per-type table entry, so the value read just below is the
                // one computed from this call's CSV. The Computer entry is never rewritten and
                // keeps its fixed text.
                FilterParts[searchType][FilterAspects.ObjectClasses] = GetUserObjectClassFilterExpressionStopGap(objectClassesOneLineCSV);
            }
            else if (searchType == SearchType.Group)
            {
                FilterParts[searchType][FilterAspects.ObjectClasses] = GetGroupObjectClassFilterExpressionStopGap(objectClassesOneLineCSV);
            }

            // Opens the outer AND; the matching ) is appended only after any clause text.
            sb.AppendFormat("(&{0}", FilterParts[searchType][FilterAspects.ObjectClasses]);

            if (filter != null)
            {
                // The lambda receives each node plus two strings, lhs and rhs, which the logical
                // branch below joins. A null string means that side contributes nothing.
                var part = filter.Traverse<string>((f, lhs, rhs) =>
                {
                    if (f.IsClause())
                    {
                        // An objecttype clause is not sent to the directory as an attribute. A
                        // value of user, in any case, is dropped by returning null; any other
                        // value becomes a test for objectClass=undefinedclass.
                        if (f.LHS.Item1.ToLower() == "objecttype")
                        {
                            if (f.RHS.ToString().ToLower() != "user")
                            {
                                return "(objectClass=undefinedclass)";
                            }
                            else
                            {
                                return null;
                            }
                        }

                        // The operator text is used only by the comparison cases; Between and Like
                        // always build an = test with a trailing wildcard.
                        string op = TranslateOp(f.Operation);

                        // Below we interpret the into a variety of filter clauses based on clause type, data type, etc.

                        object dataValue = f.RHS;

                        switch (f.Operation)
                        {
                            case FilterDef.FilterOp.OpEqual:
                            case FilterDef.FilterOp.OpLessThan:
                            case FilterDef.FilterOp.OpLessThanEqual:
                            case FilterDef.FilterOp.OpGreaterThan:
                            case FilterDef.FilterOp.OpGreaterThanEqual:
                            {
                                // LHS is one of the fixed search categories?
                                //
                                if (Enum.TryParse<FilterAspects>(f.LHS.Item1, true, out var lhs1))
                                {
                                    // The LHS parsed as a FilterAspects name (case-insensitive,
                                    // and numeric text parses too), so the per-type template
                                    // supplies the attributes. Example for a User search with
                                    // DisplayName = "a*b": the result is
                                    // (|(displayName=a\2ab)(uid=a\2ab)(cn=a\2ab)(mail=a\2ab)). The
                                    // Computer table holds only an ObjectClasses entry.
                                    return string.Format(FilterParts[searchType][lhs1], op, EscapeFilterValue(dataValue));
                                }

                                // Normal attribute query
                                //
                                return string.Format("({0}{1}{2})", FilterAttribute(f.LHS.Item1, attributeTranslations, filter), op, EscapeFilterValue(dataValue));
                            }

                            case FilterDef.FilterOp.OpBetween:
                            {
                                // Between expects RHS to be a Tuple<object, object>, and only
                                // Item1 is used, as a prefix. A non-string Item1 becomes null,
                                // which EscapeFilterValue turns into an empty string, giving
                                // (attr=*).
                                var values = (Tuple<object, object>)f.RHS;
                                var value1 = values.Item1 as string;

                                if (Enum.TryParse<FilterAspects>(f.LHS.Item1, true, out var lhs2))
                                {
                                    // The * is appended after escaping, so it stays a wildcard
                                    // while any * inside the value becomes \2a.
                                    return string.Format(FilterParts[searchType][lhs2], "=", EscapeFilterValue(value1) + "*");
                                }

                                return string.Format("({0}={1}*)", FilterAttribute(f.LHS.Item1, attributeTranslations, filter), EscapeFilterValue(value1));
                            }

                            // Like is a prefix match: the value "jo" on attribute uid gives
                            // (uid=jo*).
                            case FilterDef.FilterOp.OpLike:
                            {
                                if (Enum.TryParse<FilterAspects>(f.LHS.Item1, true, out var lhs3))
                                {
                                    return string.Format(FilterParts[searchType][lhs3], "=", EscapeFilterValue(dataValue) + "*");
                                }

                                return string.Format("({0}={1}*)", FilterAttribute(f.LHS.Item1, attributeTranslations, filter), EscapeFilterValue(dataValue));
                            }

                            default:
                                // The exception carries the whole filter tree, not just the
                                // failing clause.
                                throw new FilterException("Unknown filter operator.", filter.ToString());
                        }
                    }
                    else if (f.IsLogical())
                    {
                        // When one side dropped out, for example an objecttype=user clause, the
                        // other side stands alone instead of being wrapped. If both sides are
                        // null, the null propagates upward.
                        if (lhs == null) return rhs;
                        if (rhs == null) return lhs;

                        switch (f.Operation)
                        {
                            case FilterDef.FilterOp.OpAnd:
                                return string.Format("(&{0}{1})", lhs, rhs);
                            case FilterDef.FilterOp.OpOr:
                                return string.Format("(|{0}{1})", lhs, rhs);
                            // Not is rejected here, along with any operator other than And and Or.
                            case FilterDef.FilterOp.OpNot:
                            default:
                                throw new FilterException("Unsupported filter operator.", filter.ToString());
                        }
                    }
                    else
                    {
                        throw new FilterException("Filter is neither Clause nor Logical!", f.ToString());
                    }
                });

                if (part != null)
                    sb.Append(part);
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// These are names a query may use in place of a raw attribute, each looked up in
        /// FilterParts. ObjectClasses also holds the per-type object-class expression that
        /// MakeFilter rewrites.
        /// </summary>
        private enum FilterAspects
        {
            ObjectClasses,
            DisplayName,
            SystemName,
            InternalName,
            EMail
        }

        /// <summary>
        /// Per-type clause templates where {0} is the operator and {1} is the escaped value. A User
        /// DisplayName test spans four attributes, while a Group one checks only cn. The table is
        /// static and shared, and its User and Group ObjectClasses entries are replaced whenever
        /// MakeFilter runs for that type.
        /// </summary>
        private static Dictionary<SearchType, Dictionary<FilterAspects, string>> FilterParts = new Dictionary<SearchType, Dictionary<FilterAspects, string>>()
        {
            { SearchType.User,
                new Dictionary<FilterAspects, string>()
                {
                    { FilterAspects.ObjectClasses, "(|(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser))" },
                    { FilterAspects.DisplayName, "(|(displayName{0}{1})(uid{0}{1})(cn{0}{1})(mail{0}{1}))" },
                    { FilterAspects.SystemName,  "(|(cn{0}{1})(uid{0}{1}))" },
                    { FilterAspects.InternalName,  "(entryUuid{0}{1})" },
                    { FilterAspects.EMail,  "(mail{0}{1})" }
                }
            },
            { SearchType.Group,
                new Dictionary<FilterAspects, string>()
                {
                    { FilterAspects.ObjectClasses, "(|(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias))" },
                    { FilterAspects.DisplayName, "(cn{0}{1})" },
                    { FilterAspects.SystemName,  "(cn{0}{1})" },
                    { FilterAspects.InternalName,  "(entryUuid{0}{1})" },
                    { FilterAspects.EMail,  "(mail{0}{1})" }
                }
             }, 
            { SearchType.Computer,
                 new Dictionary<FilterAspects, string>()
                {
                    { FilterAspects.ObjectClasses, "(objectcategory=computer)" },
                }
            }
        };

        public enum SearchType
        {
            User,
            Group,
            Computer
        }

        /// <summary>
        /// Maps the five comparison operators to their filter text. Any other operator yields "?",
        /// which MakeFilter never inserts because it branches on the operator first.
        /// </summary>
        public static string TranslateOp(FilterDef.FilterOp op)
        {
            switch (op)
            {
                case FilterDef.FilterOp.OpEqual: return LDAPQueryUtils.OP_EQ;
                case FilterDef.FilterOp.OpGreaterThanEqual: return LDAPQueryUtils.OP_GE;
                case FilterDef.FilterOp.OpGreaterThan: return LDAPQueryUtils.OP_GT;
                case FilterDef.FilterOp.OpLessThanEqual: return LDAPQueryUtils.OP_LE;
                case FilterDef.FilterOp.OpLessThan: return LDAPQueryUtils.OP_LT;
                default: return "?";
            }
        }

        /// <summary>
        /// These are characters that would change filter structure if they appeared in an attribute
        /// name; NUL is included.
        /// </summary>
        private static readonly char[] FilterSyntaxChars = { '(', ')', '=', '*', '\\', '<', '>', '~', '&', '|', '!', '\0' };

        /// <summary>
        /// Translates the query name, then throws FilterException if the result is empty,
        /// whitespace, or contains any filter syntax character. Values are escaped separately by
        /// EscapeFilterValue.
        /// </summary>
        private static string FilterAttribute(string attribute, IDictionary<string, string> attributeTranslations, FilterDef filter)
        {
            var name = TranslateAttribute(attribute, attributeTranslations);
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(FilterSyntaxChars) >= 0)
                throw new FilterException("Invalid attribute name.", filter.ToString());
            return name;
        }

        /// <summary>
        /// Escapes backslash, *, (, ) and NUL as a backslash plus two hex digits, so "a(b*" becomes
        /// "a\28b\2a". Non-string values are formatted with string.Format, and null becomes an
        /// empty string.
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            var s = value as string ?? string.Format("{0}", value);
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the mapped name when a table is supplied and contains the attribute under the
        /// dictionary's own key comparer; otherwise the name comes back unchanged.
        /// </summary>
        private static string TranslateAttribute(string attribute, IDictionary<string, string> attributeTranslations)
        {
            if (attributeTranslations == null) return attribute;
            if (!attributeTranslations.TryGetValue(attribute, out var externalAttr)) return attribute;
            return externalAttr;
        }

        /// <summary>
        /// Maps a logical attribute to a directory attribute, a bit mask, and a flag that negates
        /// the test when false. Only Enabled is listed.
        /// </summary>
        private static Dictionary<string, Tuple<string, int, bool>> BIT_FIELD_MAP = new Dictionary<string, Tuple<string, int, bool>>
        {
            {
                "Enabled",
                Tuple.Create("userAccountControl", 0x0002, false)
            }
        };

        private const string LDAP_MATCHING_RULE_BIT_AND = "1.2.840.113556.1.4.803";
        private const string LDAP_MATCHING_RULE_BIT_OR = "1.2.840.113556.1.4.804";

        /// <summary>
        /// Builds a test using the bitwise AND matching rule for mapped attributes. Example:
        /// Enabled with OpEqual gives (!userAccountControl:1.2.840.113556.1.4.803:=2), where the !
        /// comes from the false flag. Unmapped names return null, and any operator other than
        /// equality throws ApplicationException.
        /// </summary>
        public static string BitFieldQuery(string attrName, FilterDef.FilterOp filterOp, object p)
        {
            if (!BIT_FIELD_MAP.TryGetValue(attrName, out var bitfield))
                return null;

            if (filterOp == FilterDef.FilterOp.OpEqual)
            {
                return string.Format("({2}{0}:{3}:={1})", bitfield.Item1, bitfield.Item2, bitfield.Item3 ? "" : "!", LDAP_MATCHING_RULE_BIT_AND);
            }
            throw new ApplicationException("Unsupported bitfield operation on: " + attrName);
        }

        /// <summary>
        /// Returns the value of the first comma-separated component that starts with dcName=,
        /// matched case-sensitively with no trimming. Example: "cn=x,dc=corp,dc=local" with "dc"
        /// gives "corp". A space after a comma keeps that component from matching, and a value
        /// containing = is cut at it. A null or blank DN returns null.
        /// </summary>
        public static string GetFirstNamedDCValue(string DN, string dcName)
        {
            if (string.IsNullOrWhiteSpace(DN))
                return null;

            var split = DN.Split(',');
            foreach (var s in split)
            {
                if (s.StartsWith(dcName + "="))
                {
                    var equalssplit = s.Split('=');
                    return equalssplit[1];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-empty comma-separated component, trimmed of commas and spaces, so
        /// "cn=Jo, ou=x" gives "cn=Jo". An empty DN has no component and throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string GetRdn(string DN)
        {
            var split = DN.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return split[0].Trim(new[] { ',', ' ' });
        }

        /// <summary>
        /// Takes the text after the first = of the RDN, trimmed, so "cn=Jo" gives "Jo". Text after
        /// a second = is dropped, and an RDN with nothing after = throws IndexOutOfRangeException.
        /// </summary>
        public static string GetRdnValue(string DN)
        {
            var rdn = GetRdn(DN);

            var split = rdn.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            return split[1].Trim();
        }

    }

    /// <summary>
    /// Holds the default object-class and attribute lists as CSV strings. The arrays are split from
    /// these strings once, at type initialization, and the StopGap methods merge extra classes into
    /// them.
    /// </summary>
    public static class LDAPServiceConstants
    {
        public const string CommonEntityAttributes = "description,distinguishedname,entryuuid,cn,objectclass";

        private const string GroupObjectClasses = "posixgroup,groupofnames,groupofuniquenames,alias";

        public const string Tenant_Flag_Core_LDAP_Search_ObjectClasses_Group = "Core.LDAP.Search.ObjectClasses.Group";
        internal const string GroupObjectClassFilterPart = "(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias)";
        internal const string GroupObjectClassFilterExpression = "(|(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias))";
        internal static readonly string[] GroupObjectClassesArray = GroupObjectClasses.Split(',');

        // Not comprehensive
        public const string GroupAttributes = "cn,gidnumber,memberId,memberUid,uniqueMember,member";

        /// <summary>
        /// Common attributes come first, then group ones, with duplicates removed by Union; cn is
        /// in both lists and is kept once.
        /// </summary>
        public static readonly string[] GroupAttributeFilter = CommonEntityAttributes.Split(',').Union(GroupAttributes.Split(',')).ToArray();

        private const string UserObjectClasses = "posixaccount,account,person,alias,user,organizationalPerson,residentialPerson,inetorgperson,starorgperson,cftUser";

        public const string Tenant_Flag_Core_LDAP_Search_ObjectClasses_User = "Core.LDAP.Search.ObjectClasses.User";
        internal const string UserObjectClassFilterPart = "(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser)";
        internal const string UserObjectClassFilterExpression = "(|(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser))";
        internal static readonly string[] UserObjectClassesArray = UserObjectClasses.Split(',');

        // Not comprehensive, but the more important user attributes.
        public const string UserAttributes = "mail,uid,uidNumber,displayname,homephone,shadowlastchange,mobile,telephoneNunber,shadowexpire,givenname,sn,gecos,initials,gidnumber";
        public static readonly string[] UserAttributeFilter = CommonEntityAttributes.Split(',').Union(UserAttributes.Split(',')).ToArray();

        public const string ComputerObjectClassFilterPart = "(objectcategory=computer)";
        public const string ComputerObjectClassFilterExpression = "(objectcategory=computer)";

        public const string AllObjectClassFilterPart = UserObjectClassFilterPart + GroupObjectClassFilterPart;
        /// <summary>
        /// The parts are concatenated at compile time. alias appears in both the user and the group
        /// part, so it is tested twice inside the OR.
        /// </summary>
        public const string AllObjectClassesFilterExpression = "(|" + UserObjectClassFilterPart + GroupObjectClassFilterPart + ")";

        /// <summary>
        /// The union of all three lists is case-sensitive, so gidnumber, which both the group and
        /// user lists contain, collapses to one entry.
        /// </summary>
        public static readonly string[] AllAttributesFilter = CommonEntityAttributes.Split(',').Union(GroupAttributes.Split(',')).Union(UserAttributes.Split(',')).ToArray();

        public const string Tenant_Flag_Core_LDAP_Search_RequiredAttributes_UnspecifiedEntryType_prefix = "Core.LDAP.Search.RequiredAttributes.UnspecifiedEntryType.";

        public const string Tenant_Flag_Core_LDAP_Search_RequiredAttributes_ShallowGroup_prefix = "Core.LDAP.Search.RequiredAttributes.ShallowGroup.";

        public const string SOURCE_DS_TYPE = "SourceDsType";
    }
}
