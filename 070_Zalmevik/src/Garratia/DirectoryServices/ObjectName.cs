/*
 * Represents a directory object name that starts as either a distinguished name or a canonical
 * name and fills in the other forms on demand. Getters translate and cache. A DN whose first
 * component matches the prefix pattern is parsed locally by _DN. Any other DN goes through a
 * syntax-only DsCrackNames call that needs no server. GetDistinguishedNameObject translates the
 * other way through a bound server and falls back to walking the directory tree. CrackNames
 * obtains the native credential, bind and result handles and frees each in its finally block, and
 * the cached fields are serialized together.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Zalmevik.Garratia;
using System.Globalization;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
	[Serializable]
	public class ObjectName : ISerializable
	{
		/// <summary>
		/// Parses a comma-separated distinguished name without native calls: DC components are
		/// joined with dots into the domain, and the other components are reversed and joined with
		/// slashes. For CN=a,OU=b,DC=x,DC=com the domain is x.com and the canonical name x.com/b/a.
		/// </summary>
		public struct _DN
		{
			static readonly string[] PREFIXES = new string[] {"CN", "OU", "DC"};
			const char ESCAPE_CHAR = '\\';
			const char SEPARATOR = ',';
			const char EQUAL = '=';
			const string DC = "DC";  // Domain component
			string m_dn;
			string m_domain;
			string m_name;
			
			/// <summary>
			/// Parses eagerly, so a malformed name throws here rather than on first property
			/// access.
			/// </summary>
			public static _DN Get(string dn)
			{
				_DN x = new _DN();
				x.m_dn = dn;
				x.Parse();
				return x;
			}
			
			private void Parse()
			{
				// A null or empty name leaves both results null, so the properties return null.
				if (string.IsNullOrEmpty(m_dn))
				{
					return;
				}
				List<string> list = new List<string>();
				StringBuilder str = new StringBuilder();
				for (int i = 0; i < m_dn.Length; i++)
				{
					// A backslash copies the following character literally, so an escaped comma
					// stays inside its component; a backslash with fewer than two characters after
					// it throws.
					if (m_dn[i] == ESCAPE_CHAR)
					{
						if (i+1 < (m_dn.Length-1))
						{
							str.Append(m_dn[i+1]);
							i++;
						}
						else //Error
						{
							throw new ArgumentException(SafeFormat.Format("Malformed DN {0}", m_dn));
						}
					}
					else if (m_dn[i] == SEPARATOR)
					{
						list.Add(str.ToString());
						str = new StringBuilder();
					}
					else
					{
						// The last character also closes the final component, because no separator
						// follows it.
						if (i == m_dn.Length-1)
						{
							str.Append(m_dn[i]);
							list.Add(str.ToString());
						}
						else
						{
							str.Append(m_dn[i]);
						}
					}
				}
				
				List<string> alternateList = new List<string>();
				List<string> domain = new List<string>();
				foreach (string cur in list)
				{
					// Splits at the first equals sign only, so a value may itself contain '='; a
					// component without one throws.
					string[] pos = cur.Split(new char[] {'='}, 2);
					if (pos.Length < 2)
					{
						throw new ArgumentException(SafeFormat.Format("Malformed DN {0}", m_dn));
					}
					string prefix = pos[0];
					string val = pos[1];
					// The prefix comparison ignores case, so dc= and DC= both count as domain
					// parts.
					if (string.Compare(DC, prefix, true) == 0)
					{
						domain.Add(val);
					}
					else
					{
						// Inserting at the front reverses the order, turning leaf-first DN order
						// into root-first path order.
						alternateList.Insert(0, val);
					}
				}
				string domainTemp = string.Join("/", alternateList.ToArray());
				m_domain = string.Join(".", domain.ToArray());
				m_name = string.Format("{0}/{1}", m_domain, domainTemp);
			}
			
			/// <summary>
			/// Reparses only when the cached value is null, as for a default-constructed struct or
			/// an empty name.
			/// </summary>
			public string CanonicalName
			{
				get
				{
					if (m_name == null)
					{
						Parse();
					}
					return m_name;
				}
			}
			
			public string Domain
			{
				get
				{
					if (m_domain == null)
					{
						Parse();
					}
					return m_domain;
				}
			}
		}
		
		/// <summary>
		/// Each factory method sets one of m_dn and m_canonicalName; the remaining fields are
		/// caches filled by the getters.
		/// </summary>
		private string m_dn;
		private string m_canonicalName;
		private string m_domain;
		private CanonicalName m_canonicalNameObject;
		private DistinguishedName m_parentDN;
		/// <summary>
		/// Case-insensitive match for a name whose first component is cn=s followed by three
		/// hyphen-separated runs of the bracketed characters; such names are parsed locally instead
		/// of by DsCrackNames.
		/// </summary>
		private const string PATTERN_PREFIX_WITH_SID = @"^cn=s\-[0-9|a-z]+\-[0-9|a-z]+\-[0-9|a-z]+";

		//  Throw TranslationException if the DsCrackNames returns non DS_NAME_NO_ERROR status
		static void ThrowTranslationExceptionFromHR(uint hr, string source, NativeMethods.DS_NAME_FORMAT targetFormat)
		{
			// Any value other than DS_NAME_NO_ERROR, which is zero, raises a TranslationException
			// carrying the source name, the target format and the raw code.
			if (hr != (uint) NativeMethods.DS_NAME_ERROR.DS_NAME_NO_ERROR)
			{
				throw new TranslationException(
					string.Format(
						CultureInfo.CurrentCulture,
						Zalmevik.Garratia.Properties.Resources.ERROR_CANONICAL_NAME_TRANSLATION,
						source, targetFormat, hr
					)
				);
			}
		}
	
		//  Throw TranslationException if the DsCrackNames returns non DS_NAME_NO_ERROR status
		static void ThrowTranslationExceptionFromStatus(NativeMethods.DS_NAME_ERROR err, string source, NativeMethods.DS_NAME_FORMAT targetFormat)
		{
			// Applies the same check to the per-item status inside a result that the call itself
			// reported as successful.
			if (err != NativeMethods.DS_NAME_ERROR.DS_NAME_NO_ERROR)
			{
				throw new TranslationException(
					string.Format(
						CultureInfo.CurrentCulture,
						Zalmevik.Garratia.Properties.Resources.ERROR_CANONICAL_NAME_TRANSLATION,
						source, targetFormat, err
					)
				);
			}	
		}

		
		private ObjectName()
		{
		}
		
		
		/// <summary>
		/// No validation happens here; a bad DN surfaces only when a getter parses or translates
		/// it.
		/// </summary>
		public static ObjectName CreateInstanceFromDN(string dn)
		{
			ObjectName instance = new ObjectName();
			instance.m_dn = dn;
			return instance;
		}
		
		
		public static ObjectName CreateInstanceFromCanonicalName(string canonicalName)
		{
			ObjectName instance = new ObjectName();
			instance.m_canonicalName = canonicalName;
			return instance;
		}


		//
		// Helper for translating a dn to a CanonicalName
		//
		static void TranslateDnToCanonicalName(string dn, out string canonicalName, out string domain)
		{
			string c = String.Empty;
			string d = String.Empty;
			// Matching names go through _DN; all others use a syntax-only DsCrackNames call with
			// no server handle.
			if (Regex.Match(dn, PATTERN_PREFIX_WITH_SID, RegexOptions.IgnoreCase).Success) {
				var _dn = ObjectName._DN.Get(dn);
				canonicalName = _dn.CanonicalName;
				domain = _dn.Domain;
			} else {
				CrackNames(
					dn,
					NativeMethods.DS_NAME_FORMAT.DS_FQDN_1779_NAME,
					NativeMethods.DS_NAME_FORMAT.DS_CANONICAL_NAME,
					NativeMethods.DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY,
					null,
					out c,
					out d
				);
				canonicalName = c;
				domain = d;
			}
		}

		//
		// For testing
		//
		public static void TestCrackNames(string dn, out string canonicalName, out string domain)
		{
			string c, d;
			CrackNames(
				dn,
				NativeMethods.DS_NAME_FORMAT.DS_FQDN_1779_NAME,
				NativeMethods.DS_NAME_FORMAT.DS_CANONICAL_NAME,
				NativeMethods.DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY,
				null,
				out c,
				out d
			);
			canonicalName = c;
			domain = d;

		}

		//
		// Helper for DsCrackNames
		//
		static void CrackNames(
			string source,
			NativeMethods.DS_NAME_FORMAT sourceFormat,
			NativeMethods.DS_NAME_FORMAT targetFormat,
			NativeMethods.DS_NAME_FLAGS flags,
			DirectoryService ds,
			out string name,
			out string domain
		)
		{
			Log.Trace(
				"Entered ObjectName.CrackNames, sourceFormat: {0}, targetFormat: {1}, flags: {2}, ds: {3}",
				sourceFormat.ToString(),
				targetFormat.ToString(),
				flags.ToString(),
				ds == null ? "(null)" : ds.Server
			);
		   
			// Exactly one name is translated per call, so only the first result item is read
			// below.
			const int MAX_NAMES = 1;

			uint ret;
			IntPtr dsCreds = (IntPtr) 0;
			IntPtr pDS = (IntPtr) 0;
			IntPtr pResult = (IntPtr) 0;

			try
			{
				// Syntax-only translation needs no server, so credentials and binding are skipped
				// and pDS stays zero; otherwise ds must be non-null.
				if (( flags & NativeMethods.DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY) == 0) 
				{
					if (!string.IsNullOrEmpty(ds.UserName))
					{
						string username;
						string userdomain;

						if (ds.UserName.IndexOf('@') >= 0)
						{
							username = ds.UserName;
							userdomain = null;
						}
						else if (ds.UserName.IndexOf('\\') >= 0)
						{
							string[] domainAndUser = ds.UserName.Split(new Char[] {'\\'}, 2);
							username = domainAndUser[1];
							userdomain = domainAndUser[0];
						}
						else
						{
							username = ds.UserName;
							userdomain = null;
						}

						ret = NativeMethods.DsMakePasswordCredentials(
							username, 
							userdomain,
							ds.Password,
							out dsCreds
						);
						Log.Trace("DsMakePasswordCredentials '{0}': {1}", ds.UserName, ret);
						ThrowTranslationExceptionFromHR(ret, source, targetFormat);
					}
				
					// Bind to an server with the credentials
					ret = NativeMethods.DsBindWithCred(
						ds.ServerHostName,
						null, // the credential as a DomainName
						dsCreds,
						out pDS
					);
					// When ds has no user name, dsCreds is still zero at the bind.
					Log.Trace("DsBindWithCred '{0}': {1}", ds.ServerHostName, ret);
					ThrowTranslationExceptionFromHR(ret, source, targetFormat);
				}
					
				// Crack names
				ret = NativeMethods.DsCrackNames(
					pDS,
					flags, 
					sourceFormat,
					targetFormat,
					MAX_NAMES,
					new string[]{source},
					out pResult
				);
				Log.Trace("DsCrackNames '{0}': {1}", source, ret);
				ThrowTranslationExceptionFromHR(ret, source, targetFormat);

				long prdbuff = Marshal.ReadIntPtr(pResult).ToInt64();
		
				// The result block holds an item count followed by a pointer to the item array, so
				// reading one pointer-width in reaches the first item. Marshaling copies its
				// strings into managed strings before the block is freed in finally.
				NativeMethods.DS_NAME_RESULT_ITEM rdDsObject = (NativeMethods.DS_NAME_RESULT_ITEM)Marshal.PtrToStructure(
					Marshal.ReadIntPtr(pResult, IntPtr.Size),
					typeof(NativeMethods.DS_NAME_RESULT_ITEM)
				);

				// A successful call can still report a per-item failure, which is checked
				// separately.
				ThrowTranslationExceptionFromStatus(rdDsObject.status, source, targetFormat);
		
				name = rdDsObject.pName;
				domain = rdDsObject.pDomain;
				Log.Trace("DsCraskNames '{0}': {1}, {2}", source, name, domain);
			}
			finally	// in the case of a  ARGUMENT_EXCEPTION, Dispose of references
			{
				// Each handle is released only if it was obtained, so a failure at any step frees
				// just what exists. An unbind failure is logged rather than thrown, leaving any
				// exception already in flight unchanged.
				if (pDS != (IntPtr) 0)
				{
					ret = NativeMethods.DsUnBind(ref pDS);
					if (ret != (uint) NativeMethods.DS_NAME_ERROR.DS_NAME_NO_ERROR)
					{
						Log.Verbose(
							"Failed to do DsUnBind: {0}",
							ret
						);
					}
				}

				if (dsCreds != (IntPtr) 0)
				{
					NativeMethods.DsFreePasswordCredentials(dsCreds);
				}

				if (pResult != (IntPtr) 0)
				{
					NativeMethods.DsFreeNameResult(pResult);
				}
			
				Log.Trace("Leaving ObjectName.CrackNames...");
			}
		}
		
		
		//
		// Helper for parsing a canonical name
		//
		static void GetNamesFromCanonicalName(string canonicalName, out string[] objectNames, out string domainName)
		{
			// Splits on '/' and takes the first piece as the domain: x.com/b/a yields domain x.com
			// and names [b, a]. A null or empty input sets both outputs to null.
			ArrayList list = new ArrayList();
			if ((canonicalName != null) && (canonicalName.Length > 0)) 
			{
				// StringBuilder allows us to efficiently build strings from arbitrary char data.
				StringBuilder rdn = new StringBuilder();
				
				for (int n = 0; n < canonicalName.Length; n++) 
				{
					// The backslash itself is dropped, and a backslash at the very end stops the
					// scan.
					if (canonicalName[n] == '\\') 
					{
						n++;
						if (n >= canonicalName.Length)
							break;
					}

					if (canonicalName[n] == '/') 
					{
						list.Add(rdn.ToString());
						rdn = new StringBuilder();
					}
					else 
					{
						rdn.Append(canonicalName[n]);
					}
				}
				// A trailing slash leaves the builder empty, so no empty leaf is added.
				if (rdn.Length > 0) 
				{
					list.Add(rdn.ToString());	// get leaf node
				}
			}

			if (list.Count > 0) {
				// grab the domain name from the list
				domainName = (string)list[0];
				list.RemoveAt(0);
				// convert the rest to an array of strings
				objectNames = (string[])list.ToArray(typeof(string));
			}
			else {
				domainName = null;
				objectNames = null;
			}
		}
		
		
		public string Domain
		{
			get
			{
				// Computed once and cached; if neither name is set it stays null and is retried on
				// each call.
				if (m_domain == null)
				{
					// return domain portion of canonical name
					if (m_dn != null)
					{
						string s;
						// Only the domain is kept from this translation, so CanonicalNameString
						// translates again later.
						TranslateDnToCanonicalName(m_dn, out s, out m_domain);
					}
					else if (m_canonicalName != null)
					{
						// Without a DN the domain is the text before the first slash, or the whole
						// canonical name when there is no slash.
						int pos = m_canonicalName.IndexOf('/');
						m_domain = (pos < 0) ? m_canonicalName : m_canonicalName.Substring(0, pos);
					}
				}
				
				return m_domain;
			}
		}
		
		public string CanonicalNameString
		{
			get
			{
				// The translation starts from the DN and also overwrites the cached domain with
				// the value from the same translation.
				if (m_canonicalName == null)
				{
					string s, d;
					TranslateDnToCanonicalName(m_dn, out s, out d);
					m_domain = d;
					m_canonicalName = s;
				}
				return m_canonicalName;
			}
		}
		
		public CanonicalName CanonicalNameObject
		{
			get
			{
				if (m_canonicalNameObject == null)
				{
					// Reading CanonicalNameString here can trigger a translation from the DN.
					m_canonicalNameObject = CanonicalName.CreateInstance(CanonicalNameString);
				}
				return m_canonicalNameObject;
			}
		}

		public DistinguishedName ParentDistinguishedNameObject  // parent object
		{
			get  
			{
				// The parent is everything after the first ',' or ';' that is neither escaped nor
				// inside quotes. For CN=a\,b,OU=x,DC=y the parent is OU=x,DC=y.
				if (m_parentDN == null && m_dn != null) // In case it is null and we have a DN, calculate first
				{
					// we need to find the first "," or ";" char that does *not* appear within an attribute value
					StringBuilder str = new StringBuilder();
					string parentStr = null;
					bool valStart = false;

					for (int i=0; i<m_dn.Length; i++)
					{
						if (!valStart)  // Outside Attribute Value, normal processing
						{
							if (m_dn[i] == ',' || m_dn[i]== ';')
							{
								parentStr = (m_dn.Length > i+1) ? m_dn.Substring(i+1) : String.Empty;
								break;		// done
							}
							// else accumulate string
							str.Append(m_dn[i]);
							// The escape check follows the append, so the backslash is kept in the
							// accumulated text together with the character after it.
							if (m_dn[i] == '\\')
							{
								//this is an attribute escape, take the next char no matter what it is
								try
								{
									str.Append(m_dn[++i]);
								}
								catch (IndexOutOfRangeException)
								{
									//there is an error in the DN
									throw new ArgumentException("Invalid DN: DNs aren't allowed to end with an escape character.", m_dn);
								}
							}
							else if (m_dn[i] == '"')
							{
								// An opening quote switches to the inner branch, where separators
								// are ignored until the closing quote.
								valStart = true;
							}
						}
						else  // Inside Attribute Value, let's just collect the chars till we find the end
						{
							str.Append(m_dn[i]);
							if (m_dn[i] == '\\')
							{
								//this is an attribute escape, take the next char no matter what it is
								try
								{
									str.Append(m_dn[++i]);
								}
								catch (IndexOutOfRangeException)
								{
									//there is an error in the DN
									throw new ArgumentException("Invalid DN: DNs aren't allowed to end with an escape character.", m_dn);
								}
							}
							else if (m_dn[i] == '"')
							{
								valStart = false;
							}
						}
					}
					
					// A DN without a separator, or ending in one, yields no parent; m_parentDN
					// then stays null and is recomputed on every call.
					if (!String.IsNullOrEmpty(parentStr))
					{
						m_parentDN = DistinguishedName.CreateInstance(parentStr);
					}
				}
				
				return m_parentDN;
			}
		}
		
		public string DistinguishedNameString
		{
			get
			{
				return m_dn;
			}
		}
		
		// Return a DN object if we didn't have one ourselves
		public DistinguishedName GetDistinguishedNameObject(DirectoryService ds)
		{
			DistinguishedName dn;
			try
			{
				// Without a DN, the canonical name is translated through a server bound with ds,
				// and both the DN and the domain are cached from the result.
				if (m_dn == null)
				{
					string s, d;
					CrackNames(
						m_canonicalName,
						NativeMethods.DS_NAME_FORMAT.DS_CANONICAL_NAME,
						NativeMethods.DS_NAME_FORMAT.DS_FQDN_1779_NAME,
						NativeMethods.DS_NAME_FLAGS.DS_NAME_FLAG_TRUST_REFERRAL,
						ds,
						out s,
						out d
					);
					m_domain = d;
					m_dn = s;
				}
				dn = DistinguishedName.CreateInstance(m_dn);
			}
			catch (TranslationException e)
			{
				// Only TranslationException triggers this fallback; other exceptions from
				// CrackNames or CreateInstance propagate.
				Log.Verbose(SafeFormat.Format("Translation canonicalname to dn failed, {0}", e));
				// the Crack call can fail due to insufficient permission
				// or the name is partially translated.
				// try a different way to find the object.
			
				// get the components from the canonicalName object
				string[] names;
				string domainName;

				GetNamesFromCanonicalName(m_canonicalName, out names, out domainName);
				
				DirectoryObject obj = null;
				// The search starts at the local naming context of the server for the canonical
				// name's domain; with no domain, obj stays null and the result is null.
				if (domainName != null)
				{
					obj = ds.GetServer(domainName).LocalNamingContext.DirectoryObject;
				}

				// traverse down the tree finding the first name
				for (int i = 0; obj != null && i < names.Length; ++i) 
				{
					// An empty component cannot be matched by RDN, so the walk gives up and
					// returns null.
					if (names[i] == null || names[i].Length == 0) 
					{
						obj = null;
						break;
					}

					using (
						IDirectoryObjectCollection col = obj.Find(
							SearchScope.OneLevel,
							SearchFilter.EqualityMatch(AttributeType.Rdn, names[i])
						)
					) 
					{
						// Each step searches only the direct children for a matching RDN and takes
						// the first hit; no hit makes obj null and ends the loop.
						obj = col.FirstOne();
					}
				}
				dn = (obj == null) ? null : obj.DN;
			}
			return dn;
		}

		#region Serialization Framework
		protected ObjectName(
			SerializationInfo info,
			StreamingContext context
		) {
			if(info == null) {
				throw new ArgumentNullException("info");
			}

			// Cached values are restored as stored, so a deserialized name keeps the translations
			// already made.
			m_canonicalName = info.GetString("ObjectName::m_canonicalName");
			m_canonicalNameObject = (CanonicalName)info.GetValue("ObjectName::m_canonicalNameObject", typeof(CanonicalName));
			m_dn = info.GetString("ObjectName::m_dn");
			m_domain = info.GetString("ObjectName::m_domain");
			m_parentDN = (DistinguishedName)info.GetValue("ObjectName::m_parentDN", typeof(DistinguishedName));
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public virtual void GetObjectData(
			SerializationInfo	info,
			StreamingContext	context
		) {
			if(info == null) {
				throw new ArgumentNullException("info");
			}

			// These keys must stay in step with the ones the deserializing constructor reads.
			info.AddValue("ObjectName::m_canonicalName", m_canonicalName);
			info.AddValue("ObjectName::m_canonicalNameObject", m_canonicalNameObject, typeof(CanonicalName));
			info.AddValue("ObjectName::m_dn", m_dn);
			info.AddValue("ObjectName::m_domain", m_domain);
			info.AddValue("ObjectName::m_parentDN", m_parentDN, typeof(DistinguishedName));
		}
		#endregion

		static class NativeMethods
		{
			// Values returned by DsCrackNames reported as DS_NAME_RESULT_ITEM->status
			internal enum DS_NAME_ERROR
			{
				DS_NAME_NO_ERROR            = 0,
				DS_NAME_ERROR_RESOLVING     = 1,
				DS_NAME_ERROR_NOT_FOUND     = 2,
				DS_NAME_ERROR_NOT_UNIQUE    = 3,
				DS_NAME_ERROR_NO_MAPPING    = 4,
				DS_NAME_ERROR_DOMAIN_ONLY   = 5,
				DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING    = 6,
				DS_NAME_ERROR_TRUST_REFERRAL            = 7
				};

			// Flag values
			[Flags]
			internal enum DS_NAME_FLAGS
			{
				DS_NAME_NO_FLAGS            = 0x0,  
				DS_NAME_FLAG_SYNTACTICAL_ONLY       = 0x1,
				DS_NAME_FLAG_EVAL_AT_DC         = 0x2,
				DS_NAME_FLAG_GCVERIFY           = 0x4,
				DS_NAME_FLAG_TRUST_REFERRAL         = 0x8
				};

			// Format offered and desired
			internal enum DS_NAME_FORMAT
			{
				DS_UNKNOWN_NAME             = 0,    
				DS_FQDN_1779_NAME           = 1,    // CN=Group,OU=Unit,DC=example,DC=com
				DS_NT4_ACCOUNT_NAME         = 2,    // DOMAIN\Username
				DS_DISPLAY_NAME             = 3,
				DS_UNIQUE_ID_NAME           = 6,    // guid
				DS_CANONICAL_NAME           = 7,
				DS_USER_PRINCIPAL_NAME      = 8,
				DS_CANONICAL_NAME_EX            = 9,
				DS_SERVICE_PRINCIPAL_NAME       = 10,
				DS_SID_OR_SID_HISTORY_NAME      = 11,
				DS_DNS_DOMAIN_NAME          = 12,
				};

			// Structure that defines one of the results.
			[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
			internal struct DS_NAME_RESULT_ITEM
			{
				/// <summary>
				/// The field order and CharSet.Auto must match the native item layout, because
				/// PtrToStructure maps fields by position.
				/// </summary>
				public DS_NAME_ERROR status;
				public string pDomain;
				public string pName; 
				}


			//
			// DLL Imports
			//
			// Binds to an AD server, domain must be FQD

			[DllImport( "ntdsapi.dll", CharSet=CharSet.Auto )]
			internal static extern uint DsBindWithCred( 
				string DomainControllerName,
				string DnsDomainName,
				IntPtr AuthIdentity,
				out IntPtr phDS
				);  

			// Unbinds from AD
			[DllImport("ntdsapi.dll", CharSet=CharSet.Auto)]
			internal static extern uint DsUnBind (ref IntPtr phDS);

			// Makes a Credential object
			[DllImport("ntdsapi.dll", CharSet=CharSet.Auto)]
			internal static extern uint DsMakePasswordCredentials (
				string User,    // User for Auth, may be NULL or empty string
				string Domain,  // Domain for Auth, may be NULL or empty string
				string Password,    // Password
				out IntPtr pAuthIdentity    // pointer for the returned Structure
				);
		
			// Free the AuthIdentity structure that was allocated by DsCredentials
			[DllImport("ntdsapi.dll", CharSet=CharSet.Auto)]
			internal static extern void DsFreePasswordCredentials(IntPtr AuthIdentity);

			// Translate account name formats.
			[DllImport( "ntdsapi.dll", CharSet=CharSet.Auto )]
			internal static extern uint DsCrackNames (
				IntPtr hDS,
				DS_NAME_FLAGS flags,
				DS_NAME_FORMAT formatOffered,
				DS_NAME_FORMAT formatDesired,
				uint cNames,
				string[] rpNames,
				out IntPtr ppResult
				);

			// Free the result structure returned by DsCrackNames
			[DllImport( "ntdsapi.dll", CharSet=CharSet.Auto )]
			internal static extern void DsFreeNameResult (
				IntPtr pResult
				);
		}
	}
}
