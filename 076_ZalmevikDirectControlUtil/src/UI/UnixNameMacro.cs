/*
 * Checks and expands macros embedded in name, shell, home directory and GECOS templates. A macro
 * is '$' or '%' followed by a braced body. The body is either a plain name such as zone or user,
 * or u:attr / g:attr naming a directory attribute of a user or group, which must appear in the
 * lowercase whitelist built in the static constructor. Each public Validate method passes
 * StartValidate four predicates that decide which body kinds each sigil may use. Each public
 * Replace method first swaps ${user} and ${zone} by plain string replacement. It then gives
 * StartReplace delegates that read '$' attributes from a DirectoryEntry and leave '%' macros as
 * written.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Text.RegularExpressions;
using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.Util.UI
{
    public static class UnixNameMacro
    {
        /// <summary>
        /// User and Group demand the u: or g: prefix in attribute macros; None accepts no attribute
        /// macro at all.
        /// </summary>
        private enum VariableType
        {
            User,
            Group,
            None
        }

        /// <summary>
        /// Substituted by plain, case-sensitive String.Replace in the Replace methods before any
        /// macro scanning.
        /// </summary>
        private const string DEF_ZONE = "${zone}";
        private const string DEF_USER = "${user}";

        private const string PROF_ZONE_ATTR = "%{zone}";
        private const string PROF_HOME_ATTR = "%{home}";
        private const string PROF_USER_ATTR = "%{user}";
        private const string PROF_SHELL_ATTR = "%{shell}";
        private const string PROF_HOST_ATTR = "%{host}";

        private const string ZONE_ATTR = "zone";
        private const string HOME_ATTR = "home";
        private const string USER_ATTR = "user";
        private const string SHELL_ATTR = "shell";
        private const string HOST_ATTR = "host";

        /// <summary>
        /// Prefixes before the colon in attribute macros, compared ignoring case, e.g. ${u:mail} or
        /// ${g:cn}.
        /// </summary>
        private const string AD_USER_ATTR = "u";
        private const string AD_GROUP_ATTR = "g";
        /// <summary>
        /// Whitelist of attribute names allowed after u: or g:. Every entry is lowercase and
        /// lookups lowercase the name first, so matching ignores case.
        /// </summary>
        private static List<string> g_attrList
            = new List<string>();

        /// <summary>
        /// Fills the whitelist once, before any member of the class is used.
        /// </summary>
        static UnixNameMacro()
        {
            AddADAttr("accountexpires");
            AddADAttr("admindescription");
            AddADAttr("adminpropertypages");
            AddADAttr("allowedattributes");
            AddADAttr("allowedattributeseffective");
            AddADAttr("allowedchildclasses");
            AddADAttr("allowedchildclasseseffective");
            AddADAttr("altsecurityidentities");
            AddADAttr("auxiliaryclass");
            AddADAttr("canonicalname");
            AddADAttr("cn");
            AddADAttr("company");
            AddADAttr("configurationnamingcontext");
            AddADAttr("co");
            AddADAttr("createtimestamp");
            AddADAttr("currenttime");
            AddADAttr("dc");
            AddADAttr("defaultnamingcontext");
            AddADAttr("defaultsecuritydescriptor");
            AddADAttr("department");
            AddADAttr("description");
            AddADAttr("directreports");
            AddADAttr("displayname");
            AddADAttr("distinguishedname");
            AddADAttr("dnshostname");
            AddADAttr("dnsroot");
            AddADAttr("dsservicename");
            AddADAttr("dsuiadminnotification");
            AddADAttr("employeeid");
            AddADAttr("facsimiletelephonenumber");
            AddADAttr("forestfunctionality");
            AddADAttr("fsmoroleowner");
            AddADAttr("gecos");
            AddADAttr("gidnumber");
            AddADAttr("givenname");
            AddADAttr("grouptype");
            AddADAttr("homedirectory");
            AddADAttr("homedrive");
            AddADAttr("homephone");
            AddADAttr("initials");
            AddADAttr("ipphone");
            AddADAttr("isglobalcatalogready");
            AddADAttr("issinglevalued");
            AddADAttr("keywords");
            AddADAttr("lastlogontimestamp");
            AddADAttr("ldapdisplayname");
            AddADAttr("l");
            AddADAttr("location");
            AddADAttr("lockoutduration");
            AddADAttr("lockoutobservationwindow");
            AddADAttr("lockoutthreshold");
            AddADAttr("lockouttime");
            AddADAttr("loginshell");
            AddADAttr("mail");
            AddADAttr("managedby");
            AddADAttr("manager");
            AddADAttr("masteredby");
            AddADAttr("maxpwdage");
            AddADAttr("maycontain");
            AddADAttr("member");
            AddADAttr("memberof");
            AddADAttr("minpwdage");
            AddADAttr("minpwdlength");
            AddADAttr("mobile");
            AddADAttr("msds-azapplicationdata");
            AddADAttr("msds-azapplicationname");
            AddADAttr("msds-azapplicationversion");
            AddADAttr("msds-behavior-version");
            AddADAttr("msnpallowdialin");
            AddADAttr("msnpcallingstationid");
            AddADAttr("msradiuscallbacknumber");
            AddADAttr("msradiusframedipaddress");
            AddADAttr("msraiusframedroute");
            AddADAttr("msradiusservicetype");
            AddADAttr("mssfu30gecos");
            AddADAttr("mssfu30gidnumber");
            AddADAttr("mssfu30homedirectory");
            AddADAttr("mssfu30loginshell");
            AddADAttr("mssfu30name");
            AddADAttr("mssfu30nisdomain");
            AddADAttr("mssfu30password");
            AddADAttr("mssfu30uidnumber");
            AddADAttr("mustcontain");
            AddADAttr("namingcontexts");
            AddADAttr("ncname");
            AddADAttr("netbiosname");
            AddADAttr("ntmixeddomain");
            AddADAttr("objectcategory");
            AddADAttr("objectclass");
            AddADAttr("objectguid");
            AddADAttr("objectsid");
            AddADAttr("operatingsystem");
            AddADAttr("operatingsystemhotfix");
            AddADAttr("operatingsystemservicepack");
            AddADAttr("operatingsystemversion");
            AddADAttr("options");
            AddADAttr("otherfacsimiletelephonenumber");
            AddADAttr("otherhomephone");
            AddADAttr("otheripphone");
            AddADAttr("othermobile");
            AddADAttr("otherpager");
            AddADAttr("othertelephone");
            AddADAttr("ou");
            AddADAttr("pager");
            AddADAttr("physicaldeliveryofficename");
            AddADAttr("postalcode");
            AddADAttr("postofficebox");
            AddADAttr("primarygroupid");
            AddADAttr("primarygrouptoken");
            AddADAttr("profilepath");
            AddADAttr("pwdhistorylength");
            AddADAttr("pwdlastset");
            AddADAttr("pwdproperties");
            AddADAttr("name");
            AddADAttr("rdnattid");
            AddADAttr("rootdomainnamingcontext");
            AddADAttr("samaccountname");
            AddADAttr("schemaidguid");
            AddADAttr("schemanamingcontext");
            AddADAttr("scriptpath");
            AddADAttr("securityidentifier");
            AddADAttr("servicebindinginformation");
            AddADAttr("serviceprincipalname");
            AddADAttr("sidhistory");
            AddADAttr("st");
            AddADAttr("streetaddress");
            AddADAttr("subclassof");
            AddADAttr("sn");
            AddADAttr("systemauxiliaryclass");
            AddADAttr("systemflags");
            AddADAttr("systemmaycontain");
            AddADAttr("systemmustcontain");
            AddADAttr("telephonenumber");
            AddADAttr("title");
            AddADAttr("tokengroups");
            AddADAttr("tokengroupsglobalanduniversal");
            AddADAttr("tokengroupsnogcacceptable");
            AddADAttr("trustattributes");
            AddADAttr("trustdirection");
            AddADAttr("trustparent");
            AddADAttr("trustpartner");
            AddADAttr("trusttype");
            AddADAttr("uid");
            AddADAttr("uidnumber");
            AddADAttr("unixhomedirectory");
            AddADAttr("unixuserpassword");
            AddADAttr("url");
            AddADAttr("useraccountcontrol");
            AddADAttr("userprincipalname");
            AddADAttr("wbempath");
            AddADAttr("whencreated");
            AddADAttr("wwwhomepage");
        }

        /// <summary>
        /// Adds the name unless its lowercase form is already listed. The name is stored as given,
        /// so lowercased lookups only find names that were passed in lowercase, as all of these
        /// are.
        /// </summary>
        private static void AddADAttr(string attr)
        {
            if (!g_attrList.Contains(attr.ToLower()))
            {
                g_attrList.Add(attr);
            }
        }

        /// <summary>
        /// Scans left to right and returns false at the first macro that is malformed or that the
        /// predicates reject; text outside macros is ignored, and an empty string is valid. The
        /// first two predicates judge plain bodies and the last two judge the attribute name of
        /// u:/g: bodies. Each pair is split into '$' (default) and '%' (profile).
        /// </summary>
        private static bool StartValidate(string input,
            VariableType varType,
            Predicate<string> defaultWellKnownCheckFunc,
            Predicate<string> profileWellKnownCheckFunc,
            Predicate<string> defaultADAttrCheckFunc,
            Predicate<string> profileADAttrCheckFunc)
        {
            bool result = true;

            for (int index = 0; index < input.Length; index++)
            {
                if (!result)
                {
                    break;
                }

                char currentChar = input[index];

                // A sigil in the last two positions cannot start a complete macro and is treated
                // as literal text, so 'ab$' and 'ab${' both pass.
                if (index < input.Length - 2)
                {
                    if (currentChar == '$' || currentChar == '%')
                    {
                        string slice = input.Substring(index + 1);

                        // A sigil not directly followed by '{' is plain text, so 'a$b c'
                        // validates.
                        if (slice.StartsWith("{", StringComparison.OrdinalIgnoreCase))
                        {
                            string var = slice.Substring(1);
                            int endIndex = var.IndexOf('}');
                            // endIndex is the position of the first '}' within the body: -1
                            // (unclosed) and 0 (empty braces, as in '${}') both fail.
                            if (endIndex > 0)
                            {
                                var = var.Substring(0, endIndex);

                                if (var.StartsWith(AD_USER_ATTR + ":", StringComparison.OrdinalIgnoreCase)
                                    || var.StartsWith(AD_GROUP_ATTR + ":", StringComparison.OrdinalIgnoreCase))
                                {
                                    int firstCount = var.IndexOf(':');
                                    int secondCount = var.LastIndexOf(':');

                                    // Equal first and last colon positions mean exactly one colon,
                                    // so 'u:mail' goes on while 'u:a:b' fails.
                                    if (firstCount == secondCount)
                                    {
                                        result = (currentChar == '$') ? StartValidateADAttr(var, varType, defaultADAttrCheckFunc) :
                                            StartValidateADAttr(var, varType, profileADAttrCheckFunc);
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(var) && !var.Contains(":"))
                                {
                                    // Plain bodies with no colon go to the well-known predicate
                                    // for the sigil, e.g. 'zone' under '$'.
                                    result = (currentChar == '$') ?
                                        defaultWellKnownCheckFunc.Invoke(var) :
                                        profileWellKnownCheckFunc.Invoke(var);
                                }
                                else
                                {
                                    // Covers bodies that have a colon but no u: or g: prefix, such
                                    // as 'x:mail'.
                                    result = false;
                                }

                                // Moves index onto the closing '}' so the loop's increment resumes
                                // after it. For 'a${zone}b', the '$' at 1 gives 1 + 2 + 4 = 7,
                                // which is the '}', and scanning continues at 'b'.
                                index = index + 2 + var.Length;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// True only when the prefix fits the expected kind, ignoring case: 'u' for User, 'g' for
        /// Group. None rejects every prefix.
        /// </summary>
        private static bool ValidateType(VariableType varType, string typeVar)
        {
            bool result = true;

            switch (varType)
            {
                case VariableType.User:
                    result = typeVar.Equals(AD_USER_ATTR, StringComparison.OrdinalIgnoreCase);
                    break;
                case VariableType.Group:
                    result = typeVar.Equals(AD_GROUP_ATTR, StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks, in order, a two-part colon split, the prefix kind, whitelist membership of the
        /// lowercased attribute, and finally the caller's predicate on the attribute as written.
        /// &amp;&amp; stops at the first failure. Example: 'u:mail' with User passes the first
        /// three checks, then depends on the predicate.
        /// </summary>
        private static bool StartValidateADAttr(string checkInput,
            VariableType type,
            Predicate<string> adAttrCheckFunc)
        {
            bool result = true;

            string[] categories = checkInput.Split(':');
            result = result && categories.Length == 2;
            result = result && ValidateType(type, categories[0]);
            result = result && g_attrList.Contains(categories[1].ToLower());
            result = result && adAttrCheckFunc.Invoke(categories[1]);

            return result;
        }

        /// <summary>
        /// Receives the full macro text (e.g. '${u:mail}') and the attribute name, and returns the
        /// text to put in its place.
        /// </summary>
        private delegate string ADAttrReplaceDelegate(string input, string attrType);

        /// <summary>
        /// Copies the input into a builder, swapping each u:/g: macro for the result of the
        /// delegate chosen by its sigil; plain-name macros are copied unchanged. If any macro is
        /// unclosed, has several colons, or has a colon without a u:/g: prefix, the whole original
        /// input is returned, never a partly replaced string.
        /// </summary>
        private static string StartReplace(string input,
            VariableType varType,
            ADAttrReplaceDelegate defaultADAttrReplFunc,
            ADAttrReplaceDelegate profileADAttrReplFunc)
        {
            bool canReplace = true;
            StringBuilder replacedUserOrGroupName = new StringBuilder();

            for (int index = 0; index < input.Length; index++)
            {
                if (!canReplace)
                {
                    break;
                }

                char currentChar = input[index];

                if (index < input.Length - 2)
                {
                    if (currentChar == '$' || currentChar == '%')
                    {
                        string slice = input.Substring(index + 1);
                        if (slice.StartsWith("{", StringComparison.OrdinalIgnoreCase))
                        {
                            string var = slice.Substring(1);
                            int endIndex = var.IndexOf('}');

                            if (endIndex > 0)
                            {
                                // fullVar is the macro from the sigil through the first '}', e.g.
                                // '${u:sn}', and is what gets appended or replaced.
                                string fullVar = input.Substring(index);
                                fullVar = fullVar.Substring(0, fullVar.IndexOf('}') + 1);
                                string shortVar = var.Substring(0, endIndex);
                                if (shortVar.StartsWith(AD_USER_ATTR + ":", StringComparison.OrdinalIgnoreCase)
                                    || shortVar.StartsWith(AD_GROUP_ATTR + ":", StringComparison.OrdinalIgnoreCase))
                                {
                                    int firstCount = shortVar.IndexOf(':');
                                    int secondCount = shortVar.LastIndexOf(':');

                                    if (firstCount == secondCount)
                                    {
                                        // A well-formed attribute macro whose prefix or name is
                                        // not accepted comes back unchanged from
                                        // StartReplaceADAttr and is copied literally.
                                        fullVar = (currentChar == '$') ? StartReplaceADAttr(fullVar, shortVar, varType, defaultADAttrReplFunc) :
                                            StartReplaceADAttr(fullVar, shortVar, varType, profileADAttrReplFunc);
                                    }
                                    else
                                    {
                                        canReplace = false;
                                    }
                                }
                                else if (string.IsNullOrEmpty(shortVar) || shortVar.Contains(":"))
                                {
                                    canReplace = false;
                                }

                                if (canReplace)
                                {
                                    replacedUserOrGroupName.Append(fullVar);
                                }

                                // Jumps to the closing '}' as in StartValidate, and continue skips
                                // the append below so the macro's characters are not copied again.
                                // Example: '${u:sn}-x' with sn Doe gives index 6, then '-' and 'x'
                                // are copied, producing 'Doe-x'.
                                index = index + 2 + shortVar.Length;
                                continue;
                            }
                            else
                            {
                                // After an unclosed brace the current character is still appended,
                                // but the loop stops on the next pass and the input is returned as
                                // is.
                                canReplace = false;
                            }
                        }
                    }
                }

                replacedUserOrGroupName.Append(currentChar);
            }

            if (!canReplace)
            {
                return input;
            }

            return replacedUserOrGroupName.ToString();
        }

        /// <summary>
        /// No predicate is consulted here; the prefix kind and the whitelist alone decide. A
        /// rejected macro is returned verbatim and does not fail the whole replacement.
        /// </summary>
        private static string StartReplaceADAttr(string varInput,
            string checkInput,
            VariableType varType,
            ADAttrReplaceDelegate adAttrReplFunc)
        {
            bool canReplace = true;

            string[] categories = checkInput.Split(':');
            canReplace = canReplace && categories.Length == 2;
            canReplace = canReplace && ValidateType(varType, categories[0]);
            canReplace = canReplace && g_attrList.Contains(categories[1].ToLower());

            if (!canReplace)
            {
                return varInput;
            }

            return adAttrReplFunc.Invoke(varInput, categories[1]);
        }

        /// <summary>
        /// True only when the whole string is one macro: a sigil, '{', one or more letters, digits,
        /// underscores or colons, then '}'. '${u:mail}' matches; 'x${zone}' and '${}' do not.
        /// </summary>
        public static bool IsMacro(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            return Regex.IsMatch(input, @"^[\$\%]\{[\w\:]+\}$");
        }
        /// <summary>
        /// Allows '${zone}' and '${g:attr}' for whitelisted attributes. '${user}', every '%' macro
        /// and all u: macros are rejected.
        /// </summary>
        public static bool ValidateDefaultGroupName(string defaultGroupName)
        {
            if (defaultGroupName == null)
            {
                throw new ArgumentNullException("defaultGroupName");
            }

            return StartValidate(defaultGroupName,
                VariableType.Group,
                typeVar => typeVar.Equals(ZONE_ATTR),
                typeVar => false,
                attrType => true,
                attrType => false);
        }

        /// <summary>
        /// Same rules as the group form but with u: attributes: '${zone}' and '${u:attr}' pass.
        /// </summary>
        public static bool ValidateDefaultUserName(string defaultUserName)
        {
            if (defaultUserName == null)
            {
                throw new ArgumentNullException("defaultUserName");
            }

            return StartValidate(defaultUserName,
                VariableType.User,
                typeVar => typeVar.Equals(ZONE_ATTR),
                typeVar => false,
                attrType => true,
                attrType => false);
        }

        /// <summary>
        /// Under '$', only zone and user are accepted as plain names, while '%' takes any plain
        /// name. Whitelisted u: attributes pass under either sigil, and g: attributes never do.
        /// </summary>
        public static bool ValidateDefaultShell(string defaultShell)
        {
            if (defaultShell == null)
            {
                throw new ArgumentNullException("defaultShell");
            }

            return StartValidate(defaultShell,
                VariableType.User,
                typeVar => typeVar.Equals(ZONE_ATTR) || typeVar.Equals(USER_ATTR),
                typeVar => true,
                attrType => true,
                attrType => true);
        }

        /// <summary>
        /// Same rules as ValidateDefaultShell.
        /// </summary>
        public static bool ValidateDefaultHomeDirectory(string defaultHomeDirectory)
        {
            if (defaultHomeDirectory == null)
            {
                throw new ArgumentNullException("defaultHomeDirectory");
            }


            return StartValidate(defaultHomeDirectory,
                VariableType.User,
                typeVar => typeVar.Equals(ZONE_ATTR) || typeVar.Equals(USER_ATTR),
                typeVar => true,
                attrType => true,
                attrType => true);
        }

        /// <summary>
        /// Same rules as ValidateDefaultShell.
        /// </summary>
        public static bool ValidateDefaultGecos(string defaultGecos)
        {
            if (defaultGecos == null)
            {
                throw new ArgumentNullException("defaultGecos");
            }


            return StartValidate(defaultGecos,
                VariableType.User,
                typeVar => typeVar.Equals(ZONE_ATTR) || typeVar.Equals(USER_ATTR),
                typeVar => true,
                attrType => true,
                attrType => true);
        }

        /// <summary>
        /// Every predicate is false and None fails ValidateType, so the string is valid only when
        /// no sigil-brace sequence is found. '/bin/bash' passes, while '${zone}' and an unclosed
        /// '${x' fail.
        /// </summary>
        public static bool ValidateLiteralString(string var)
        {
            if (var == null)
            {
                throw new ArgumentNullException("var");
            }

            return StartValidate(var,
                VariableType.None,
                typeVar => false,
                typeVar => false,
                attrType => false,
                attrType => false);
        }

        /// <summary>
        /// Only '%' macros are allowed, either with any plain name or with a whitelisted u:
        /// attribute; every '$' macro fails.
        /// </summary>
        public static bool ValidateShell(string shell)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(SHELL_ATTR);
            }

            return StartValidate(shell,
                VariableType.User,
                typeVar => false,
                typeVar => true,
                attrType => false,
                attrType => true);

        }

        /// <summary>
        /// Same rules as ValidateShell.
        /// </summary>
        public static bool ValidateHomeDirectory(string homeDirectory)
        {
            if (homeDirectory == null)
            {
                throw new ArgumentNullException("homeDirectory");
            }



            return StartValidate(homeDirectory,
                VariableType.User,
                typeVar => false,
                typeVar => true,
                attrType => false,
                attrType => true);
        }

        /// <summary>
        /// Same rules as ValidateShell.
        /// </summary>
        public static bool ValidateGecos(string gecos)
        {
            if (gecos == null)
            {
                throw new ArgumentNullException("gecos");
            }


            return StartValidate(gecos,
                VariableType.User,
                typeVar => false,
                typeVar => true,
                attrType => false,
                attrType => true);
        }

        /// <summary>
        /// ${user} is removed and ${zone} becomes the zone text before scanning, so a zone value
        /// that itself contains a macro is scanned too. '${g:attr}' takes the group's value from
        /// DirectoryEntryEx.GetProperties when the entry has that property. '%' attribute macros
        /// and u: macros stay as written.
        /// </summary>
        public static string ReplaceDefaultGroupNameAttributes(string input,
            string zone,
            DirectoryEntry group)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (zone == null)
            {
                throw new ArgumentNullException(ZONE_ATTR);
            }

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return StartReplace(input.Replace(DEF_USER, string.Empty).Replace(DEF_ZONE, zone),
                VariableType.Group,
                (var, attr) =>
                {

                    // A missing attribute leaves the macro text in the result.
                    if (group.Properties.Contains(attr))
                    {
                        var = DirectoryEntryEx.GetProperties(group, attr).Value.ToString();
                    }

                    return var;
                },
                (var, attrType) =>
                {
                    // '%' macros are returned unchanged and so remain in the output.
                    return var;
                });
        }

        /// <summary>
        /// Same as the group version but reads u: attributes from the user entry. For example,
        /// '${zone}_${u:sn}' with zone 'eng' and sn 'Doe' becomes 'eng_Doe'.
        /// </summary>
        public static string ReplaceDefaultUserNameAttributes(string input,
            string zone,
            DirectoryEntry deUser)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (zone == null)
            {
                throw new ArgumentNullException(ZONE_ATTR);
            }

            if (deUser == null)
            {
                throw new ArgumentNullException("deUser");
            }

            return StartReplace(input.Replace(DEF_USER, string.Empty).Replace(DEF_ZONE, zone),
                VariableType.User,
                (var, attr) =>
                {

                    if (deUser.Properties.Contains(attr))
                    {
                        var = DirectoryEntryEx.GetProperties(deUser, attr).Value.ToString();
                    }

                    return var;
                },
                (var, attrType) =>
                {
                    return var;
                });
        }

        /// <summary>
        /// Unlike the name methods, here ${user} is replaced with the given user text instead of
        /// being removed.
        /// </summary>
        public static string ReplaceDefaultShellAttributes(string input,
            string zone,
            string user,
            DirectoryEntry deUser)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (zone == null)
            {
                throw new ArgumentNullException(ZONE_ATTR);
            }


            if (user == null)
            {
                throw new ArgumentNullException(USER_ATTR);
            }

            if (deUser == null)
            {
                throw new ArgumentNullException("deUser");
            }

            return StartReplace(input.Replace(DEF_USER, user).Replace(DEF_ZONE, zone),
                VariableType.User,
                (var, attr) =>
                {

                    if (deUser.Properties.Contains(attr))
                    {
                        var = DirectoryEntryEx.GetProperties(deUser, attr).Value.ToString();
                    }

                    return var;
                },
                (var, attrType) =>
                {
                    return var;
                });
        }

        /// <summary>
        /// Same expansion as ReplaceDefaultShellAttributes.
        /// </summary>
        public static string ReplaceDefaultHomeDirectoryAttributes(string input,
            string zone,
            string user,
            DirectoryEntry deUser)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (zone == null)
            {
                throw new ArgumentNullException(ZONE_ATTR);
            }

            if (user == null)
            {
                throw new ArgumentNullException(USER_ATTR);
            }

            if (deUser == null)
            {
                throw new ArgumentNullException("deUser");
            }

            return StartReplace(input.Replace(DEF_USER, user).Replace(DEF_ZONE, zone),
                VariableType.User,
                (var, attr) =>
                {

                    if (deUser.Properties.Contains(attr))
                    {
                        var = DirectoryEntryEx.GetProperties(deUser, attr).Value.ToString();
                    }

                    return var;
                },
                (var, attr) =>
                {
                    return var;
                });
        }

        /// <summary>
        /// Same expansion as ReplaceDefaultShellAttributes.
        /// </summary>
        public static string ReplaceDefaultGecosAttributes(string input,
            string zone,
            string user,
            DirectoryEntry deUser)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (zone == null)
            {
                throw new ArgumentNullException(ZONE_ATTR);
            }

            if (user == null)
            {
                throw new ArgumentNullException(USER_ATTR);
            }

            if (deUser == null)
            {
                throw new ArgumentNullException("deUser");
            }

            return StartReplace(input.Replace(DEF_USER, user).Replace(DEF_ZONE, zone),
                VariableType.User,
                (var, attr) =>
                {
                    if (deUser.Properties.Contains(attr))
                    {
                        var = DirectoryEntryEx.GetProperties(deUser, attr).Value.ToString();
                    }

                    return var;
                },
                (var, attr) =>
                {
                    return var;
                });
        }
    }
}
