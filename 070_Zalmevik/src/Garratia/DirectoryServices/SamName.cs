using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Equals and GetHashCode both ignore case, so names that differ only in case act as the same
    /// key in hash-based collections.
    /// </summary>
    public class SamName : Serializable, ICloneable
    {
        /// <summary>
        /// Leaves Domain and User null until they are set or read back by Deserialize.
        /// </summary>
        public SamName() { }

        public SamName(string samName)
        {
            // An empty string throws the same ArgumentNullException as null does.
            if (string.IsNullOrEmpty(samName))
            {
                throw new ArgumentNullException("samName");
            }

            // "CORP\alice" gives Domain "CORP" and User "alice". "alice" gives one part and leaves
            // Domain null. "a\b\c" gives three parts and throws. "\alice" gives Domain "" and User
            // "alice".
            string[] parsedName = samName.Split('\\');
            if (parsedName.Length > 2)
            {
                throw new ArgumentException(SafeFormat.Format("Sam name must be in format domain\\user, not '{0}'", samName), "samName");
            }
            if (parsedName.Length == 2)
            {
                Domain = parsedName[0];
                User = parsedName[1];
            }
            else
            {
                User = samName;
            }
        }

        /// <summary>
        /// Stores both parts as given, with no parsing and no null checks.
        /// </summary>
        public SamName(string domain, string user)
        {
            Domain = domain;
            User = user;
        }

        public string Domain { get; set; }
        public string User { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Deserialize reads the two strings back in this same order, so the order here must
            // match it.
            simpleBinaryWriter.Write(Domain);
            simpleBinaryWriter.Write(User);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Domain = simpleBinaryReader.ReadString();
            User = simpleBinaryReader.ReadString();
        }

        public override int GetHashCode()
        {
            // Ordinal case-insensitive hashing keeps the hash consistent with the case-insensitive Equals below; a
            // null part hashes as zero.
            int domainHashCode = Domain == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Domain);
            int userHashCode = User == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(User);
            // XOR of the two case-insensitive hashes, so names that differ only in case hash
            // alike, as Equals requires.
            return domainHashCode ^ userHashCode;
        }

        public override bool Equals(object obj)
        {
            bool ret = false;

            // The is test also rejects null, so null or any other type is simply unequal.
            if ((obj == null) || (!(obj is SamName)))
            {
                return false;
            }

            SamName savedSamName = (SamName)obj;
            // String.Equals treats two nulls as equal but null and "" as unequal, so
            // SamName("CORP", null) does not equal SamName("CORP", "").
            if (String.Equals(savedSamName.Domain, Domain, StringComparison.OrdinalIgnoreCase) &&
                String.Equals(savedSamName.User, User, StringComparison.OrdinalIgnoreCase))
            {
                ret = true;
            }

            return (ret);
        }

        /// <summary>
        /// Each later stage runs only while upn is still empty. The last stage needs no lookup and
        /// always assigns a value.
        /// </summary>
        public string ToUpn(SecurityIdentifier sid)
        {
            string upn = string.Empty;
            string samName = this.ToString();
            try
            {
                // Only a COMException is caught here; any other exception from this call leaves
                // the method.
                upn = NameFormats.TranslateName(samName, NameFormats.ExtendedNameFormat.NameSamCompatible, NameFormats.ExtendedNameFormat.NameUserPrincipalName);
            }
            catch (COMException exception)
            {
                Log.Verbose("Failed to translate from samName to upn: {0}", new object[] { exception });
            }
            if (string.IsNullOrEmpty(upn))
            {
                try
                {
                    string distinguishedName = NameFormats.TranslateName(samName, NameFormats.ExtendedNameFormat.NameSamCompatible, NameFormats.ExtendedNameFormat.NameFullyQualifiedDN);
                    if (!(string.IsNullOrEmpty(distinguishedName) || string.IsNullOrEmpty(this.User)))
                    {
                        upn = SafeFormat.Format("{0}@{1}", this.User, DistinguishedName.Get(distinguishedName).Domain);
                        Log.Verbose("upn {0} is composed by dn {1}", new object[] { upn, distinguishedName });
                    }
                }
                catch (Exception exception2)
                {
                    Log.Warning("Failed to translate from samName {0} to DN: {1}", new object[] { samName, exception2 });
                }
            }
            // The forest lookup needs the SID, so a null sid goes straight to composing from the
            // name's own parts.
            if (string.IsNullOrEmpty(upn) && (sid != null))
            {
                try
                {
                    using (Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest forest = Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.CreateInstance())
                    {
                        forest.Connect();
                        using (DirectoryObject account = forest.GetDirectoryObject(sid))
                        {
                            if (account == null)
                            {
                                // Thrown into the catch below, which logs it and moves on to the
                                // last stage.
                                throw new Exception(SafeFormat.Format("Unable to find UPN for {0}", sid));
                            }
                            Log.Verbose("Found account {0} in forest", new object[] { sid });
                            // Uses the stored UPN attribute when it is present; when it is empty,
                            // the user part is joined with the domain of the account's DN instead.
                            upn = (string)account.Properties[AttributeType.UserPrincipalName];
                            if (string.IsNullOrEmpty(upn))
                            {
                                Log.Verbose("upn is not set for user {0}", new object[] { sid });
                                if (!string.IsNullOrEmpty(this.User))
                                {
                                    DistinguishedName dn = account.DN;
                                    upn = SafeFormat.Format("{0}@{1}", this.User, dn.Domain);
                                    Log.Verbose("upn {0} was composed by dn {1} from forest", new object[] { upn, dn });
                                }
                            }
                            else
                            {
                                Log.Verbose("upn {0} was retrieved from AD user {1}", new object[] { upn, account.DN });
                            }
                        }
                    }
                }
                catch (Exception exception3)
                {
                    Log.Verbose("Failed to translate upn from forest: {0}", new object[] { exception3 });
                }
            }
            if (string.IsNullOrEmpty(upn))
            {
                // Domain "CORP" and User "alice" give "alice@CORP"; no Domain gives just "alice";
                // no Domain and no User give "".
                if (string.IsNullOrEmpty(Domain))
                {
                    if (string.IsNullOrEmpty(this.User))
                    {
                        upn = string.Empty;
                    }
                    else
                    {
                        upn = this.User;
                    }
                }
                else
                {
                    upn = SafeFormat.Format("{0}@{1}", this.User ?? string.Empty, Domain);
                }
                Log.Verbose("UserPrincipalName of {0} is empty, compose the upn by samName: {1}", new object[] { samName, upn });
            }
            return upn;
        }

        /// <summary>
        /// The UPN stored for the account, or null when it has none (no composed name).
        /// </summary>
        public string ToExplicitUpn(SecurityIdentifier sid = null)
        {
            try
            {
                // Uses only the directory translation; an empty result or any exception becomes
                // null, and no name is composed.
                string upn = NameFormats.TranslateName(this.ToString(), NameFormats.ExtendedNameFormat.NameSamCompatible, NameFormats.ExtendedNameFormat.NameUserPrincipalName);
                return string.IsNullOrEmpty(upn) ? null : upn;
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to translate from samName {0} to upn: {1}", this, e);
                return null;
            }
        }

        /// <summary>
        /// Unlike ToUpn, this ignores any stored UPN: the result is always User joined with a
        /// domain taken from the translated DN, then from the forest object for the SID, then from
        /// Domain.
        /// </summary>
        public string ToImplicitUpn(SecurityIdentifier sid = null)
        {
            string domainStr = null;
            string samName = this.ToString();
            try
            {
                string strDN = NameFormats.TranslateName(samName, NameFormats.ExtendedNameFormat.NameSamCompatible, NameFormats.ExtendedNameFormat.NameFullyQualifiedDN);
                if (!string.IsNullOrEmpty(strDN))
                {
                    domainStr = DistinguishedName.Get(strDN).Domain;
                }
            }
            catch (Exception e)
            {
                Log.Warning("Failed to translate from samName {0} to DN: {1}", samName, e);
            }
            if (string.IsNullOrEmpty(domainStr) && sid != null)
            {
                // Declared outside the try so the finally block can dispose whichever of them was
                // created.
                Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest forest = null;
                DirectoryObject dObj = null;
                try
                {
                    forest = Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.CreateInstance();
                    dObj = forest.GetDirectoryObject(sid);
                    if (dObj != null)
                    {
                        domainStr = dObj.DN.Domain;
                    }
                }
                catch (Exception e)
                {
                    Log.Verbose("Failed to translate upn from forest: {0}", e);
                }
                finally
                {
                    if (forest != null)
                    {
                        forest.Dispose();
                    }
                    if (dObj != null)
                    {
                        dObj.Dispose();
                    }
                }
            }
            if (string.IsNullOrEmpty(domainStr))
            {
                domainStr = this.Domain;
            }
            // Same fallback as the last stage of ToUpn: with no domain the result is User alone,
            // or "" when User is also empty.
            if (string.IsNullOrEmpty(domainStr))
            {
                if (string.IsNullOrEmpty(User))
                {
                    return string.Empty;
                }
                else
                {
                    return User;
                }
            }
            else
            {
                return SafeFormat.Format("{0}@{1}", User ?? string.Empty, domainStr);
            }
        }

        public override string ToString()
        {
            // The inverse of the single-string constructor: Domain "CORP" and User "alice" give
            // "CORP\alice", a null User gives "CORP\", and no Domain gives just the user name.
            if (string.IsNullOrEmpty(Domain))
            {
                if (string.IsNullOrEmpty(User))
                {
                    return string.Empty;
                }
                else
                {
                    return User;
                }
            }
            else
            {
                return SafeFormat.Format("{0}\\{1}", this.Domain, this.User ?? string.Empty);
            }
        }
    }
}
