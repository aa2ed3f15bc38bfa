/*
 * Wraps one Active Directory entry, addressed by an ADsPath, behind a lazily bound DirectoryEntry,
 * an attribute cache and a security view. Instances come from the CreateInstance factories (a
 * path, a search result whose loaded attributes are precached, or an existing entry); the entry is
 * bound only on first use, after GC and SID/GUID paths are rewritten to DN-based ones. Attribute
 * reads go through the nested PropertiesList, which fetches and caches values on demand and
 * records changed attributes; Commit writes those to the entry, renames and moves it, and resets
 * the cache. ADSI COM failures become typed exceptions in HandleComException, and directory round
 * trips run inside DirectoryAccess scopes that count and time concurrent accesses per id.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.DirectoryServices;
using System.Security;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using Zalmevik.Garratia.Properties;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Zalmevik.Garratia.DirectoryServices
{
	/// <summary>
	/// Serialized through ISerializable: the bound DirectoryEntry and the looked-up naming context
	/// are not written, so a deserialized object starts unbound and binds again from its stored
	/// path the first time the entry is needed.
	/// </summary>
	[Serializable]
	public class DirectoryObject : IDisposable, ISerializable
	{
		internal const bool IsEnforceSecurityIdentifier = false;

		#region win32 error code
		/// <summary>
		/// HRESULT values compared with COMException.ErrorCode, in HandleComException to pick the
		/// exception type and in DeleteTree to decide whether to retry.
		/// </summary>
		private const int ERROR_LOGON_FAILURE = -2147023570;
		private const int ERROR_NO_SUCH_DOMAIN = -2147023541;
		private const int ERROR_OBJECT_ALREADY_EXISTS = -2147019886;
		private const int ERROR_DS_SERVER_DOWN = -2147016646;
		private const int ERROR_DS_UNAVAILABLE = -2147016689;
		private const int ERROR_DS_OPERATIONS_ERROR = -2147016672;
		private const int ERROR_DS_REFERRAL = -2147016661;
		private const int ERROR_DS_NO_SUCH_OBJECT = -2147016656;
		private const int ERROR_DS_CANT_ON_NON_LEAF = -2147016683;
		private const int ERROR_DS_CONSTRAINT_VIOLATION = -2147016657;
		private const int ERROR_DS_ADMIN_LIMIT_EXCEED = -2147016668;
		private const int ERROR_DS_UNWILLING_TO_PERFORM = -2147016651;
		private const int ERROR_GEN_FAILURE = -2147024865;
		private const int ERROR_DS_INVALID_ATTRIBUTE_SYNTAX = -2147016693;
		private const int ERROR_DS_NO_ATTRIBUTE_OR_VALUE = -2147016694;
		private const int ERROR_DS_INVALID_DN_SYNTAX = -1878581198;
		private const int ERROR_PASSWORD_NOT_MEET_REQUIREMENT = -2147022651;
		private const int ERROR_LOCAL_ERROR = -2147016645;
		private const int ERROR_UNKNOWN_ERROR = -2147463168;
		#endregion

		/// <summary>
		/// distinguishedName is always added to the attributes a search loads, so every found
		/// object has its DN cached and the DN property needs no extra round trip.
		/// </summary>
		internal readonly static string[] PRELOADED_ATTRIBUTES = { AttributeType.DistinguishedName.AttributeName };
		private DirectoryService m_ds = null;
		private string m_path = null;
		private PropertiesList m_properties = null;
		private ObjectSecurityImpl m_security = null;
		/// <summary>
		/// Bound lazily by InternalDirectoryEntry, or supplied by the DirectoryEntry factory; its
		/// Disposed event is wired to OnDisposeManagedResources, so disposing the entry disposes
		/// this object.
		/// </summary>
		private DirectoryEntry m_de = null;
		/// <summary>
		/// Set once ClassType has been resolved or preset by CreateChild; it also controls whether
		/// the class type is serialized.
		/// </summary>
		private bool m_isClassTypeDefined = false;
		private ClassType m_classType = null;
		private DirectoryObject m_parent = null;
		/// <summary>
		/// Set by the Parent setter when the requested parent differs from the current one; Commit
		/// then moves the entry and clears it.
		/// </summary>
		private bool m_isParentChanged = false;
		private DistinguishedName m_dn = null;
		private NamingContext m_namingContext = null;
		/// <summary>
		/// Guarded by lock(this) in Dispose and OnDisposeManagedResources so cleanup runs at most
		/// once, whichever path gets there first.
		/// </summary>
		private bool m_hasDisposed = false;

		/// <summary>
		/// Gets or sets whether an exception would be thrown when a disposed directory object is used.
		/// If set to false, nothing would happen.
		/// </summary>
		public static bool ThrowIfDirectoryObjectDisposed = false;

		/// <summary>
		/// Initializes the static members of the <see cref="DirectoryObject"/> class.
		/// </summary>
		static DirectoryObject()
		{
			// Default page size for Find; searches are paged 500 results at a time unless
			// LdapPageSize is changed.
			LdapPageSize = 500;
		}

		/// <summary>
		/// Every construction path creates a fresh property cache and security view bound to this
		/// instance; useOnlyCachedValues makes the cache refuse attributes that were not preloaded.
		/// </summary>
		protected DirectoryObject(bool useOnlyCachedValues)
		{
			m_properties = new PropertiesList(this, useOnlyCachedValues);
			m_security = new ObjectSecurityImpl(this);
		}

		protected internal static DirectoryObject CreateInstance(DirectoryService ds, string path)
		{
			// Nothing is bound and nothing is cached yet; the first attribute access or entry use
			// binds to the path.
			return new DirectoryObject(false) { m_ds = ds, m_path = path };
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		protected internal static DirectoryObject CreateInstance(DirectoryService ds, SearchResult result, string[] loadedProperties, bool useOnlyCachedValues)
		{
			// Builds an object from a search hit without binding: the path comes from the result
			// and each loaded attribute is put into the cache, so reads of those attributes need
			// no server call.
			DirectoryObject obj = new DirectoryObject(useOnlyCachedValues);
			obj.m_ds = ds;
			obj.m_path = result.Path;

			PropertiesList list = (PropertiesList)obj.Properties;
			foreach (string item in loadedProperties)
			{
				// Attribute names the schema does not know (null AttributeType) are skipped, so
				// they are fetched from the server later if at all.
				AttributeType type = ds.GetAttributeType(item);
				if (type != null)
				{
					object value = null;
					ResultPropertyValueCollection collection = result.Properties[item];
					// A value is stored in the same shape as a single ADSI value: no values become
					// null, one value is stored as itself, and several become an object[]; for
					// example two member DNs become a two-element array.
					if (collection.Count <= 0)
					{
						value = null;
					}
					else if (collection.Count == 1)
					{
						value = collection[0];
					}
					else
					{
						object[] values = new object[collection.Count];
						collection.CopyTo(values, 0);
						value = values;
					}
					// PrecacheValue keeps the first value for a key, so a name listed twice in
					// loadedProperties is cached only once.
					list.PrecacheValue(type, value);
				}
			}
			return obj;
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		protected internal static DirectoryObject CreateInstance(DirectoryService ds, DirectoryEntry de)
		{
			// The given entry is adopted rather than rebound; subscribing to its Disposed event
			// means that disposing the entry through any holder also disposes this object.
			DirectoryObject obj = new DirectoryObject(false);
			obj.m_ds = ds;
			obj.m_path = de.Path;
			obj.m_de = de;
			de.Disposed += obj.OnDisposeManagedResources; // To prevent unfinished code to use the disposed one
			return obj;
		}

		protected virtual void Dispose(bool isDisposing)
		{
			// Locks on this instance, the same monitor OnDisposeManagedResources takes, so the two
			// cleanup paths cannot interleave.
			lock (this)
			{
				if (!m_hasDisposed)
				{
					if (isDisposing)
					{
						// Disposing the bound entry raises its Disposed event, which runs
						// OnDisposeManagedResources on this thread (the lock is re-entrant);
						// without a bound entry the same cleanup is called directly.
						if (m_de != null)
							m_de.Dispose();
						else
							OnDisposeManagedResources(this, EventArgs.Empty);
					}
				}
				// Set even on the finalizer path, where no managed cleanup is done, so a later
				// Dispose call does nothing.
				m_hasDisposed = true;
			}
		}

		~DirectoryObject()
		{
			// Finalization only marks the object as disposed; the entry, parent and cache are left
			// to their own finalizers.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void ThrowIfDisposed()
		{
			// Disposal is reported only when the static flag is on; with the default false,
			// members keep working on a disposed object, for example rebinding the entry on
			// demand.
			if (ThrowIfDirectoryObjectDisposed && m_hasDisposed)
				throw new System.ObjectDisposedException("DirectoryObject");
		}

		#region ISerializable Members

		/// <summary>
		/// Deserialize the object
		/// </summary>
		/// <param name="info">
		/// A SerializationInfo object containing the information required to serialize the object
		/// </param>
		/// <param name="context">
		/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
		/// </param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected DirectoryObject(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// Reads fields under the same keys GetObjectData writes; the class type is read only
			// when the stored flag says it was written.
			m_ds = (DirectoryService)info.GetValue("DirectoryObject::m_ds", typeof(DirectoryService));
			m_path = info.GetString("DirectoryObject::m_path");
			m_properties = (PropertiesList)info.GetValue("DirectoryObject::m_properties", typeof(PropertiesList));
			m_security = (ObjectSecurityImpl)info.GetValue("DirectoryObject::m_security", typeof(ObjectSecurityImpl));
			m_hasDisposed = info.GetBoolean("DirectoryObject::m_hasDisposed");
			m_isClassTypeDefined = info.GetBoolean("DirectoryObject::m_isClassTypeDefined");
			// Without this guard GetValue would fail on streams where the class type was never
			// resolved, because GetObjectData skips the key then.
			if (m_isClassTypeDefined)
			{
				m_classType = (ClassType)info.GetValue("DirectoryObject::m_classType", typeof(ClassType));
			}
			m_parent = (DirectoryObject)info.GetValue("DirectoryObject::m_parent", typeof(DirectoryObject));
			m_isParentChanged = info.GetBoolean("DirectoryObject::m_isParentChanged");
			m_dn = (DistinguishedName)info.GetValue("DirectoryObject::m_dn", typeof(DistinguishedName));
		}

		/// <summary>
		/// Serializes this object
		/// </summary>
		/// <param name="info">
		/// A SerializationInfo object containing the information required to serialize the object
		/// </param>
		/// <param name="context">
		/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
		/// </param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// m_ds, m_properties and m_security are written with their runtime types, so all three
			// must be non-null when serializing.
			info.AddValue("DirectoryObject::m_ds", m_ds, m_ds.GetType());
			info.AddValue("DirectoryObject::m_path", m_path);
			info.AddValue("DirectoryObject::m_properties", m_properties, m_properties.GetType());
			info.AddValue("DirectoryObject::m_security", m_security, m_security.GetType());
			info.AddValue("DirectoryObject::m_hasDisposed", m_hasDisposed);
			info.AddValue("DirectoryObject::m_isClassTypeDefined", m_isClassTypeDefined);
			if (m_isClassTypeDefined)
			{
				info.AddValue("DirectoryObject::m_classType", m_classType);
			}
			// Parent and DN are written with declared types because they may be null; the path is
			// enough to rebind the entry after deserialization.
			info.AddValue("DirectoryObject::m_parent", m_parent, typeof(DirectoryObject));
			info.AddValue("DirectoryObject::m_isParentChanged", m_isParentChanged);
			info.AddValue("DirectoryObject::m_dn", m_dn, typeof(DistinguishedName));
		}

		#endregion

		/// <summary>
		/// Callers wrap each directory round trip in a using block with this scope so concurrent
		/// accesses with the same id are counted and timed.
		/// </summary>
		internal static IDisposable StartDirectoryAccess(string id)
		{
			return new DirectoryAccess(id);
		}

		internal static string EncodeDN(string dnComponentValue)
		{
			// Escapes one RDN value: comma, plus, quote, backslash, angle brackets, equals,
			// semicolon and hash get a backslash prefix, as do a leading and a trailing space.
			ArrayList chars = new ArrayList(",+\"\\<>=;#".ToCharArray());
			StringBuilder buff = new StringBuilder();

			if (dnComponentValue != null)
			{
				for (int index = 0; index < dnComponentValue.Length; ++index)
				{
					char c = dnComponentValue[index];

					// For example "Smith, J " becomes "Smith\, J\ ": the comma is listed and the
					// space is last; an inner space stays as is.
					if (chars.Contains(c) ||
						 ((index == 0) && (c == ' ')) ||
						 ((index == dnComponentValue.Length - 1) && (c == ' ')))
					{
						buff.AppendFormat("\\{0}", c);
					}
					else if (c < ' ')
					{
						// Other characters below space are written as backslash and two hex
						// digits, so a tab becomes "\09"; a null value gives an empty string.
						buff.AppendFormat("\\{0:X2}", (int)c);
					}
					else
					{
						buff.Append(c);
					}
				}
			}
			return buff.ToString();
		}

		/// <summary>
		/// Prefixes each listed character with a backslash and leaves everything else, including
		/// existing backslashes, unchanged; EscapeDN("a/b", '/') gives "a\/b" and null gives "".
		/// </summary>
		internal static string EscapeDN(string val, params char[] specialChars)
		{
			StringBuilder buff = new StringBuilder();
			if (val != null)
			{
				ArrayList chars = new ArrayList(specialChars);
				for (int index = 0; index < val.Length; ++index)
				{
					if (chars.Contains(val[index]))
						buff.Append('\\');
					buff.Append(val[index]);
				}
			}
			return buff.ToString();
		}

		/// <summary>
		/// Reverses EscapeDN for the listed characters only: UnEscapeDN("a\/b", '/') gives "a/b",
		/// while "a\,b" with only '/' listed stays unchanged.
		/// </summary>
		internal static string UnEscapeDN(string val, params char[] specialChars)
		{
			StringBuilder buff = new StringBuilder();
			if (val != null)
			{
				ArrayList chars = new ArrayList(specialChars);
				for (int index = 0; index < val.Length; ++index)
				{
					try
					{
						// CDC 3595: In J4UX, if a distinguish name has been escaped, S4UX finds given name and escape it again when SaveChanges.
						// But S4UX will lead to search entity again, then try to escape it again, finally, in AD, but there must be a '\' in
						// ou name.
						// UnEscapeDN tries to replace '\\' with '', it will lead to cannot find given dn any more
						// so, one solution is not to support special chars.  Another is to check whether a dn has been escaped.
						if (val[index] == '\\' && chars.Contains(val[index + 1]))
						{
							// The backslash is dropped and the escaped character is kept; index is
							// advanced past it so it is not inspected again.
							buff.Append(val[index + 1]);
							++index;
						}
						else
						{
							buff.Append(val[index]);
						}
					}
					catch (System.IndexOutOfRangeException)
					{
						// A backslash as the last character makes val[index + 1] throw; catching
						// it keeps that backslash as a literal, so "a\" comes back unchanged.
						buff.Append(val[index]);
					}
				}
			}
			return buff.ToString();
		}

		/// <summary>
		/// Same mapping with an empty path, which only affects the log text and the
		/// ObjectNotFoundException path.
		/// </summary>
		protected internal static bool HandleComException(COMException exception)
		{
			return HandleComException(exception, String.Empty);
		}

		/// <summary>
		/// Maps ADSI error codes to typed exceptions: each listed code is logged and thrown as its
		/// own exception type with the COM exception as inner exception; any other code is logged
		/// and false is returned, so callers rethrow the original.
		/// </summary>
		protected internal static bool HandleComException(COMException exception, string path)
		{
			bool retVal = false;

			if (exception.ErrorCode == ERROR_LOGON_FAILURE)
			{
				Log.Verbose("Unknown user name or bad password for {0}: {1}", path, exception.Message);
				throw new AuthenticationException(Resources.ERROR_LOGON_FAILURE, exception);		// bad username or password
			}
			else if (exception.ErrorCode == ERROR_DS_SERVER_DOWN)
			{
				Log.Verbose("The server is not operational for {0}: {1}", path, exception.Message);
				throw new ServerNotOperationalException(Resources.ERROR_DS_SERVER_DOWN, exception);	// timeout
			}
			else if (exception.ErrorCode == ERROR_DS_UNAVAILABLE)
			{
				Log.Verbose("The server is not available for {0}: {1}", path, exception.Message);
				throw new ServerNotOperationalException(Resources.ERROR_DS_SERVER_UNAVAILABLE, exception);	// timeout
			}
			else if (exception.ErrorCode == ERROR_NO_SUCH_DOMAIN)
			{
				Log.Verbose("The specified domain did not exist for {0}: {1}", path, exception.Message);
				throw new ServerNotOperationalException(Resources.ERROR_NO_SUCH_DOMAIN, exception);
			}
			else if (exception.ErrorCode == ERROR_LOCAL_ERROR)
			{
				Log.Verbose("Local error occurred on specified domain {0}: {1}", path, exception.Message);
				throw new ServerNotOperationalException(Resources.ERROR_LOCAL_ERROR, exception);
			}
			else if (exception.ErrorCode == ERROR_OBJECT_ALREADY_EXISTS)
			{
				Log.Verbose("The object already exists for {0}: {1}", path, exception.Message);
				throw new ObjectAlreadyExistException(Resources.ERROR_OBJECT_ALREADY_EXISTS, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_REFERRAL)
			{
				Log.Verbose("Cannot resolve referral for {0}: {1}", path, exception.Message);
				throw new ReferralException(Resources.ERROR_DS_REFERRAL, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_NO_SUCH_OBJECT)
			{
				Log.Verbose("Object not found at {0}: {1}", path, exception.Message);
				// Only this exception carries the path, so callers that know the path should pass
				// it for not-found reports to name the object.
				throw new ObjectNotFoundException(Resources.ERROR_DS_NO_SUCH_OBJECT, path, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_CANT_ON_NON_LEAF)
			{
				Log.Verbose("Operation is not allowed on a non-leaf object {0}: {1}", path, exception.Message);
				throw new NotAllowedOnNonLeafObjectException(Resources.ERROR_DS_CANT_ON_NON_LEAF, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_CONSTRAINT_VIOLATION)
			{
				Log.Verbose("A constraint violation occurred on {0}: {1}", path, exception.Message);
				throw new ConstraintViolationException(Resources.ERROR_DS_CONSTRAINT_VIOLATION, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_ADMIN_LIMIT_EXCEED)
			{
				Log.Verbose("Administrative limited exceeded on {0}: {1}", path, exception.Message);
				throw new AdminLimitException(Resources.ERROR_DS_ADMIN_LIMIT_EXCEED, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_UNWILLING_TO_PERFORM)
			{
				Log.Verbose("Server cannot perform operation on {0}: {1}", path, exception.Message);
				throw new UnwillingToPerformException(Resources.ERROR_DS_UNWILLING_TO_PERFORM, exception);
			}
			else if ((exception.ErrorCode == ERROR_GEN_FAILURE) || (exception.ErrorCode == ERROR_UNKNOWN_ERROR))
			{
				// Both the general failure and the unknown-error codes surface as
				// GeneralFailureException.
				Log.Verbose("Unknown error on {0}: {1}", path, exception.Message);
				throw new GeneralFailureException(Resources.ERROR_GEN_FAILURE, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_INVALID_ATTRIBUTE_SYNTAX)
			{
				Log.Verbose("Invalid attribute syntax on {0}: {1}", path, exception.Message);
				throw new InvalidAttributeSyntaxException(Resources.ERROR_DS_INVALID_ATTRIBUTE_SYNTAX, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_NO_ATTRIBUTE_OR_VALUE)
			{
				Log.Verbose("The specified directory service attribute or value does not exist for {0}: {1}", path, exception.Message);
				throw new RequestedAttributeNotExist(Resources.ERROR_DS_NO_ATTRIBUTE_OR_VALUE, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_OPERATIONS_ERROR)
			{
				Log.Verbose("Operation error occurred on {0}: {1}", path, exception.Message);
				throw new OperationsErrorException(Resources.ERROR_DS_OPERATIONS_ERROR, exception);
			}
			else if (exception.ErrorCode == ERROR_DS_INVALID_DN_SYNTAX)
			{
				Log.Verbose("Invalid DN syntax for {0}: {1}", path, exception.Message);
				throw new InvalidDNSyntaxException(Resources.ERROR_DS_INVALID_DN_SYNTAX, exception);
			}
			else if (exception.ErrorCode == ERROR_PASSWORD_NOT_MEET_REQUIREMENT)
			{
				Log.Verbose("The password does not meet the password policy requirements for {0}: {1}", path, exception.Message);
				throw new PasswordNotMeetPolicyRequirementException(Resources.ERROR_PASSWORD_NOT_MEET_REQUIREMENT, exception);
			}
			else
			{
				// The code is logged in eight hex digits; the caller decides what to do with the
				// original exception.
				Log.Verbose("Unexpected exception during directory access.  All errors should either be handled in the directory access code or prevented from happening: 0x{0:X8}", exception.ErrorCode);
			}
			return retVal;
		}

		/// <summary>
		/// Reads objectClass through GetValueWithoutCheck, which bypasses IsValidKey; going through
		/// the normal indexer would call CanRead, which calls this method again.
		/// </summary>
		private static bool CheckTopClass(PropertiesList properties)
		{
			return properties.GetValueWithoutCheck(AttributeType.ObjectClass).Contains(ClassType.Top.Name);
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		internal static object RetrieveAttribute(DirectoryEntry de, AttributeType attributeType)
		{
			// Reads one attribute of the given entry inside a DirectoryAccess scope named by entry
			// path and attribute; COM errors are translated by HandleComException.
			object value = null;
			using (StartDirectoryAccess(de.Path + " @ " + attributeType.AttributeName))
			{
				try
				{
					// Large multi-valued attributes are read in ranged chunks through a searcher
					// instead of from the entry's property cache.
					if (attributeType.IsLargeData)
					{
						value = RetrieveLargeDataAttribute(de, attributeType);
					}
					else
					{
						// we need to refresh the cache for computed values.
						if (attributeType.IsComputedValue)
						{
							// Computed attributes are not in the entry's default cache, so they
							// are requested by name before reading.
							de.RefreshCache(new[] { attributeType.AttributeName });
						}
						// ADSI's Value yields null, a single object or an object[] depending on
						// the value count, the same shapes the search-result factory produces.
						value = de.Properties[attributeType.AttributeName].Value;
					}
				}
				catch (COMException e)
				{
					if (!HandleComException(e, de.Path))
						throw;
				}
			}
			return value;
		}

		/// <summary>
		/// Read data from large data attributes directly without set value to null
		/// </summary>
		/// <param name="de">The directory entry needed to populate</param>
		/// <param name="attributeType">The large data attribute.</param>
		/// <returns></returns>
		private static object RetrieveLargeDataAttribute(DirectoryEntry de, AttributeType attributeType)
		{
			// Reads a multi-valued attribute in chunks of 1000 with ranged attribute names.
			// Bounded ranges "0-999", "1000-1999" and so on are requested while the result
			// contains that exact name; the first miss switches to an open range from the same low
			// bound, and that request ends the loop whether or not it returns values. For 2500
			// values: 0-999 and 1000-1999 match, 2000-2999 misses, then "2000-*" returns the rest.
			List<object> result = new List<object>();

			// construct searcher based on parent directory entry
			DirectorySearcher searcher = new DirectorySearcher(de);
			// The filter matches any object; only the ranged attribute listed in PropertiesToLoad
			// is loaded.
			searcher.Filter = "(objectClass=*)";

			// batch member properties load
			uint chunkSize = 1000;
			uint chunkLowBound = 0;
			// Inclusive bounds: 0 and 999 give exactly chunkSize values per bounded request.
			uint chunkHighBound = chunkLowBound + (chunkSize - 1);

			bool firstTime = true; // Flag to help handle large/small groups
			bool moreData = false; // Loop control

			do
			{
				// Get current chunk
				string attributeName;
				if (firstTime)
				{
					attributeName = string.Format("{0};range={1}-{2}", attributeType.AttributeName, chunkLowBound, chunkHighBound);
				}
				else
				{
					// last chunk:  open right boundary
					attributeName = string.Format("{0};range={1}-*", attributeType.AttributeName, chunkLowBound);
				}
				// Each pass replaces the single ranged attribute name, so the result's property
				// key equals the name just requested.
				searcher.PropertiesToLoad.Clear();
				searcher.PropertiesToLoad.Add(attributeName);
				SearchResult srch = searcher.FindOne();

				// Load the new members
				if (srch.Properties.Contains(attributeName))
				{
					foreach (object val in srch.Properties[attributeName])
					{
						result.Add(val);
					}

					// The open-ended last chunk was read: normal exit.
					if (!firstTime)
					{
						// Here firstTime is false, so this was the open-ended request and the loop
						// ends after collecting it.
						moreData = true;
					}
				}
				else
				{
					// A miss on the open-ended request also ends the loop, keeping what earlier
					// chunks returned.
					if (!firstTime)
					{
						// Last chunk was empty, assume previous chunk was the last one
						moreData = true;
					}
					// Bounded range not returned: continue with the open-ended range
					firstTime = false;
				}

				// Get ready for next set (if any)
				if (firstTime)
				{
					// Only while bounded requests keep succeeding do the bounds move on; after the
					// switch the low bound stays where the miss happened.
					chunkLowBound = chunkHighBound + 1;
					chunkHighBound = chunkLowBound + (chunkSize - 1);
				}
			} while (!moreData);

			// Returned as object[], the multi-valued shape PropertyValueCollection expands into
			// separate values.
			return result.ToArray();
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		private object RetrieveAttribute(AttributeType attributeType)
		{
			// Binds the entry on demand through InternalDirectoryEntry before reading.
			return RetrieveAttribute(InternalDirectoryEntry, attributeType);
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		internal static SearchResultCollection FindAll(System.DirectoryServices.DirectorySearcher searcher)
		{
			// Runs the search inside a DirectoryAccess scope named by search root and filter; COM
			// errors are translated, and a null collection can only come back if
			// HandleComException returns true.
			SearchResultCollection src = null;
			using (StartDirectoryAccess(searcher.SearchRoot.Path + " / " + searcher.Filter))
			{
				try
				{
					src = searcher.FindAll();
				}
				catch (COMException e)
				{
					if (!HandleComException(e, "SearchRoot: " + searcher.SearchRoot.Path))
						throw;
				}
			}
			return src;
		}

		/// <summary>
		/// Binds an entry for the current path with the service's credentials, secure and
		/// server-bound. GC paths are first rebound to the domain's default controller and
		/// SID/GUID/WKGUID paths are rewritten to DN form; both rewrites update m_path, so they
		/// persist for later binds, Equals and GetHashCode.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		protected virtual DirectoryEntry GetDirectoryEntry()
		{
			DirectoryEntry retVal = null;
			try
			{
				if (m_path.StartsWith("GC://", StringComparison.Ordinal))
				{
					// Paths are kept in ADsPath syntax; a '/' that is part of a name is escaped with a backslash.
					// Bind to the default domain controller of the object's domain instead of the global catalog when possible.
					string temp = this.m_path.Substring("GC://".Length);
					string[] componentInDN = temp.Split(new string[] { "/" }, StringSplitOptions.None);		// '/' is allowed to be in the name, so the first part might be not server.
					if (!componentInDN[0].Contains("="))
					{
						temp = string.Join("/", componentInDN, 1, componentInDN.Length - 1);
					}
					// The path form escapes '/' inside names; DN parsing needs them plain, and
					// GetADsPath builds the path form again.
					temp = DirectoryObject.UnEscapeDN(temp, '/');
					DistinguishedName dn = DistinguishedName.CreateInstance(temp);
					// This rebinding requires the directory service to be an ADForest with a
					// domain map.
					ADForest adForest = (ADForest)this.DirectoryService;
					try
					{
						// Only an unreachable controller falls back; other failures of the lookup
						// or bind propagate to the caller.
						string serverName = adForest.DomainNameMap[dn.Domain].DefaultDomainController;
						Server dc = this.DirectoryService.GetServer(serverName);
						this.m_path = dc.GetADsPath(dn.ToString());
					}
					catch (ServerNotOperationalException e)
					{
						// m_path keeps the GC path here, so the bind below goes to the global
						// catalog.
						Log.Information("Failed to access internal DirectoryEntry {0} in DC on {1} and fallback to GC: {2}", this.m_path, dn.Domain, e);
					}
				}

				// GUID/SID binding test ...
				int index = m_path.IndexOf("<SID=", StringComparison.Ordinal);
				// Marker preference is SID, then GUID, then WKGUID; index marks where the
				// bracketed part starts so everything from it on can be replaced by the DN.
				index = index >= 0 ? index : m_path.IndexOf("<GUID=", StringComparison.Ordinal);
				index = index >= 0 ? index : m_path.IndexOf("<WKGUID=", StringComparison.Ordinal);
				if (index >= 0)
				{
					// A temporary bind through the SID/GUID form, disposed after the DN has been
					// read.
					using (DirectoryEntry de = DirectoryEntryHelper.GetDirectoryEntry(m_path, m_ds.UserName, m_ds.Password, AuthenticationTypes.Secure | AuthenticationTypes.ServerBind))
					using (StartDirectoryAccess(m_parent + " resolving DN"))
					{
						// distinguishedName is requested explicitly so the value comes from the
						// server rather than an empty cache.
						de.RefreshCache(new string[] { "distinguishedName" });
						string dn = de.Properties["distinguishedName"].Value as string;
						// Escaping '/' keeps the DN valid inside an ADsPath, matching the GC
						// branch above which unescapes it.
						dn = EscapeDN(dn, '/'); // escaping '/' which is possible to occur in DN value
						// An unresolved DN leaves the SID/GUID path in place and the bind below is
						// attempted with it.
						if (string.IsNullOrEmpty(dn))
						{
							// didn't resolve? try it anyway ...
							Log.Verbose("Failed to resolve LDAP path to bind by DN : {0}", m_path);
						}
						else
						{
							// replace GUID or SID w/ DN ...
							m_path = m_path.Substring(0, index) + dn;
						}
					}
				}

				// create directory entry ...
				using (StartDirectoryAccess(m_path + " init"))
				{
					// The final bind uses the possibly rewritten m_path.
					retVal = DirectoryEntryHelper.GetDirectoryEntry(m_path, m_ds.UserName, m_ds.Password, AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);
					// Reading NativeObject forces ADSI to bind now, so a bad path or credentials
					// fail here as a COMException handled below, not on some later property
					// access.
					object dummy = retVal.NativeObject;
				}
			}
			catch (COMException e)
			{
				// Known codes become typed exceptions; others are rethrown unchanged.
				if (!HandleComException(e, m_path))
					throw;
			}
			return retVal;
		}

		private DirectoryEntry InternalDirectoryEntry
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				// Binds on first access and keeps the entry; the Disposed subscription makes
				// disposal of this entry, by anyone, dispose this object.
				if (m_de == null)
				{
					m_de = GetDirectoryEntry();
					if (m_de != null)
					{
						m_de.Disposed += OnDisposeManagedResources;
					}
				}
				return m_de;
			}
		}

		/// <summary>
		/// Returns the same shared entry without a disposed check; disposing it disposes this
		/// object too.
		/// </summary>
		public DirectoryEntry DirectoryEntry
		{
			get
			{
				return InternalDirectoryEntry;
			}
		}

		/// <summary>
		/// Shared cleanup for Dispose and for the bound entry's Disposed event: it detaches from
		/// the entry, disposes the cached parent and clears and disposes the property cache, all at
		/// most once.
		/// </summary>
		private void OnDisposeManagedResources(object sender, EventArgs e)
		{
			lock (this)
			{
				if (!m_hasDisposed)
				{
					if (m_de != null)
					{
						// Unsubscribing before dropping the reference stops a second Disposed
						// notification from reaching this object.
						m_de.Disposed -= OnDisposeManagedResources;
						m_de = null;
					}
					if (m_parent != null)
					{
						// The parent wrapper was created by this object, so it is disposed along
						// with it.
						m_parent.Dispose();
					}

					if (m_properties != null)
					{
						// Clear drops cached values and pending dirty markers before the cache
						// itself is disposed.
						m_properties.Clear();
						m_properties.Dispose();
					}
				}
				m_hasDisposed = true;
			}
		}

		/// <summary>
		/// Setting the path does not rebind an entry that is already bound or reset the cached DN.
		/// </summary>
		protected string Path
		{
			get
			{
				return m_path;
			}
			set
			{
				m_path = value;
			}
		}

		protected string UserName
		{
			get
			{
				// Credentials come from the shared DirectoryService; every bind made here uses
				// them.
				return m_ds.UserName;
			}
		}

		protected string Password
		{
			get
			{
				return m_ds.Password;
			}
		}

		public virtual CanonicalName CanonicalName
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				// Derived from the DN, so first use reads distinguishedName unless it was
				// preloaded.
				return this.DN.CanonicalName;
			}
		}

		/// <summary>
		/// Resolves the class once from objectClass and caches it; CreateChild presets it because a
		/// new uncommitted entry has no readable objectClass.
		/// </summary>
		public virtual ClassType ClassType
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				if (!m_isClassTypeDefined)
				{
					ClassType[] objectClasses = (ClassType[])this.Properties[AttributeType.ObjectClass];
					if (objectClasses == null || objectClasses.Length == 0)
					{
						throw new UnknownClassException();
					}
					// The last objectClass value is taken as the object's class; an empty or
					// missing list throws UnknownClassException instead.
					m_classType = objectClasses[objectClasses.Length - 1];
					m_isClassTypeDefined = true;
				}
				return m_classType;
			}
		}

		public virtual DirectoryService DirectoryService
		{
			get
			{
				ThrowIfDisposed();
				return m_ds;
			}
			protected set
			{
				m_ds = value;
			}
		}

		/// <summary>
		/// Parsed once from distinguishedName and cached; stays null while the attribute is empty,
		/// so the next access tries again. Commit resets it after rename or move.
		/// </summary>
		public virtual DistinguishedName DN
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				if (m_dn == null)
				{
					string dn = (string)this.Properties[AttributeType.DistinguishedName];
					if (!string.IsNullOrEmpty(dn))
					{
						m_dn = DirectoryServices.DistinguishedName.CreateInstance(dn);
					}
				}
				return m_dn;
			}
		}

		/// <summary>
		/// Picks the first naming context of the service whose domain matches this object's DN
		/// domain, ignoring case; a match is cached, a miss is logged and retried on every access.
		/// </summary>
		public virtual NamingContext NamingContext
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				if (m_namingContext == null)
				{
					foreach (NamingContext nc in this.DirectoryService.NamingContexts)
					{
						string domain = DirectoryServices.DistinguishedName.Get(nc.NCName).Domain;
						if (this.DN.Domain.Equals(domain, StringComparison.OrdinalIgnoreCase))
						{
							m_namingContext = nc;
							break;
						}
					}
				}
				if (m_namingContext == null)
				{
					Log.Verbose("Failed to lookup naming context of directory object: {0}", this.m_path);
				}
				return m_namingContext;
			}
		}

		/// <summary>
		/// Checks existence by binding a fresh entry and disposing it; not-found, referral and
		/// unwilling-to-perform count as false, while other failures such as a down server or bad
		/// logon propagate.
		/// </summary>
		public virtual bool IsExists
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				bool retVal = false;
				try
				{
					// GetDirectoryEntry may rewrite m_path as a side effect even though the entry
					// it returns is discarded.
					using (DirectoryEntry de = this.GetDirectoryEntry())
					{
						retVal = de != null;
					}
				}
				catch (ObjectNotFoundException e)
				{
					Log.Verbose("Checked directory object not existed at {0}: {1}", this.m_path, e.Message);
					retVal = false;
				}
				catch (ReferralException e)
				{
					Log.Information("Check directory object lead to referral exception. You may avoid this by connecting to the domain of {0}: {1}", this.m_path, e.Message);
					retVal = false;
				}
				catch (UnwillingToPerformException e)
				{
					Log.Verbose("Check directory object lead to unwilling to perform error at {0}: {1}", this.m_path, e.Message);
					retVal = false; // An incomplete but safe behavior.
				}
				return retVal;
			}
		}

		public virtual object NativeObject
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				// Reading the native object binds the entry if it is not yet bound.
				return InternalDirectoryEntry.NativeObject;
			}
		}

		public virtual Guid ObjectGuid
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				// Comes from the bound entry, not from the attribute cache.
				return InternalDirectoryEntry.Guid;
			}
		}

		public virtual ObjectSecurity ObjectSecurity
		{
			get
			{
				ThrowIfDisposed();
				// The security view reads and edits the bound entry's security descriptor; edits
				// reach the server on Commit.
				return m_security;
			}
		}

		/// <summary>
		/// The getter wraps the bound entry's parent in a new object and caches it; that wrapper is
		/// disposed with this object.
		/// </summary>
		public virtual DirectoryObject Parent
		{
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			get
			{
				ThrowIfDisposed();
				if (m_parent == null)
				{
					m_parent = CreateInstance(m_ds, InternalDirectoryEntry.Parent);
				}
				return m_parent;
			}
			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			set
			{
				ThrowIfDisposed();
				m_parent = value;

				// Once a move is pending it stays pending; otherwise the new parent is compared by
				// path with the current one, and a missing or different current parent marks a
				// move for Commit.
				if (!m_isParentChanged)
				{
					using (DirectoryObject parent = CreateInstance(m_ds, InternalDirectoryEntry.Parent))
						if (!parent.IsExists || !parent.Equals(value))
							m_isParentChanged = true;
				}
			}
		}

		/// <summary>
		/// Exposes the lazy attribute cache; indexing an attribute that is not cached reads it from
		/// the server unless the cache was built with useOnlyCachedValues.
		/// </summary>
		public virtual IDictionary<AttributeType, ValueCollection> Properties
		{
			get
			{
				ThrowIfDisposed();
				return m_properties;
			}
		}

		/// <summary>
		/// True only when each named attribute is listed in allowedAttributes; an empty argument
		/// list gives true. Objects whose objectClass lacks top return true at the first attribute
		/// without checking allowedAttributes.
		/// </summary>
		public virtual bool CanRead(params AttributeType[] attributeType)
		{
			ThrowIfDisposed();
			bool retVal = true;
			bool isNoneTop = false;
			PropertiesList properties = (PropertiesList)this.Properties;
			foreach (AttributeType a in attributeType)
			{
				// The top check runs only for the first attribute; isNoneTop records that it
				// passed.
				if (!isNoneTop && !CheckTopClass(properties))
				{
					retVal = true;
					break;
				}
				isNoneTop = true;
				// The list is read with GetValueWithoutCheck, which keeps IsValidKey from calling
				// back into this method.
				retVal = properties.GetValueWithoutCheck(AttributeType.AllowedAttributes).Contains(a.AttributeName);
				if (!retVal)
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Same walk as CanRead but against allowedAttributesEffective, and objects without top in
		/// objectClass give false instead of true.
		/// </summary>
		public virtual bool CanWrite(params AttributeType[] attributeType)
		{
			ThrowIfDisposed();
			bool retVal = true;
			bool isNoneTop = false;
			PropertiesList properties = (PropertiesList)this.Properties;
			foreach (AttributeType a in attributeType)
			{
				if (!isNoneTop && !CheckTopClass(properties))
				{
					retVal = false;
					break;
				}
				isNoneTop = true;
				retVal = properties.GetValueWithoutCheck(AttributeType.AllowedAttributesEffective).Contains(a.AttributeName);
				if (!retVal)
					break;
			}
			return retVal;
		}

		/// <summary>
		/// True only when each class name is in allowedChildClassesEffective; no arguments gives
		/// true, and objects without top give false.
		/// </summary>
		public virtual bool CanCreateChild(params ClassType[] classType)
		{
			ThrowIfDisposed();
			bool retVal = true;
			bool isNoneTop = false;
			PropertiesList properties = (PropertiesList)this.Properties;
			foreach (ClassType c in classType)
			{
				if (!isNoneTop && !CheckTopClass(properties))
				{
					retVal = false;
					break;
				}
				isNoneTop = true;
				retVal = properties.GetValueWithoutCheck(AttributeType.AllowedChildClassesEffective).Contains(c.Name);
				if (!retVal)
					break;
			}
			return retVal;
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public virtual DirectoryObject CreateChild(string name, ClassType classType)
		{
			ThrowIfDisposed();
			// The name is RDN-escaped and prefixed with the class's RDN attribute: "Smith, J" for
			// a class whose RDN attribute is cn gives "cn=Smith\, J".
			string val = EncodeDN(name);
			string rdn = string.Format(CultureInfo.InvariantCulture, "{0}={1}", classType.RdnAttribute.AttributeName, val);
			// Children.Add creates the entry in memory only; it reaches the server when the new
			// object is committed.
			DirectoryEntry de = InternalDirectoryEntry.Children.Add(rdn, classType.Name);
			DirectoryObject newObj = CreateInstance(m_ds, de);
			// objectClass cannot be read from an uncommitted entry, so the class type is set here;
			// Commit needs it to recognise the RDN attribute.
			newObj.m_classType = classType;
			newObj.m_isClassTypeDefined = true;
			return newObj;
		}

		/// <summary>
		/// The value of the "key:value" entry of a multi-valued attribute (SetCrammedData), or null.
		/// </summary>
		public virtual string GetCrammedData(string key, AttributeType attribute)
		{
			// Scans the attribute's values for a string whose text before the first ':' equals
			// key, ignoring case, and returns the rest: for "dept:Sales:East" and key "DEPT" it
			// returns "Sales:East". Non-string values are skipped; no match gives null.
			ThrowIfDisposed();
			foreach (object entry in this.Properties[attribute])
			{
				string text = entry as string;
				int pos = text == null ? -1 : text.IndexOf(':');
				if (pos >= 0 && string.Equals(text.Substring(0, pos), key, StringComparison.OrdinalIgnoreCase))
					return text.Substring(pos + 1);
			}
			return null;
		}

		/// <summary>
		/// Sets one "key:value" entry of a multi-valued attribute that holds such entries (other
		/// keys stay) and commits the object.
		/// </summary>
		public virtual void SetCrammedData(string key, string value, AttributeType attribute)
		{
			// Rebuilds the attribute's value list: entries with the same key are removed, other
			// string entries are kept in order and the new "key:value" goes last; non-string
			// values are dropped. The object is committed straight away.
			ThrowIfDisposed();
			var entries = new System.Collections.Generic.List<string>();
			foreach (object entry in this.Properties[attribute])
			{
				string text = entry as string;
				int pos = text == null ? -1 : text.IndexOf(':');
				if (pos >= 0 && string.Equals(text.Substring(0, pos), key, StringComparison.OrdinalIgnoreCase))
					continue;
				if (text != null)
					entries.Add(text);
			}
			entries.Add(key + ":" + value);
			// Set only marks the attribute dirty when the new list differs, so an unchanged list
			// makes Commit write nothing for it.
			this.Properties[attribute].Set(entries.ToArray());
			Commit();
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public virtual void Commit()
		{
			// Writes pending edits in a fixed order: dirty attributes are copied to the entry,
			// changes are committed, then a pending rename and a pending move are applied. Each
			// rename or move resets DN, path and the attribute cache because the old path no
			// longer names the object.
			ThrowIfDisposed();
			string newRDN = null;

			// The dirty list can name the same attribute more than once, since each Add or Remove
			// records it; each occurrence writes the current full value again.
			if (m_properties.DirtyAttributes.Count > 0)
			{
				foreach (AttributeType type in m_properties.DirtyAttributes)
				{
					ValueCollection vc = this.Properties[type];

					// Changing either the generic RDN attribute or the class's own RDN attribute
					// becomes a rename instead of a property write; the value must be a non-empty
					// string.
					if ((type == AttributeType.Rdn) || (type == this.ClassType.RdnAttribute))
					{
						newRDN = (string)vc;
						if (string.IsNullOrEmpty(newRDN))
							throw new InvalidDataException();
						// With class RDN attribute cn and value "A+B" the rename target is
						// "cn=A\+B".
						newRDN = string.Format(CultureInfo.InvariantCulture, "{0}={1}", this.ClassType.RdnAttribute.AttributeName, EncodeDN(newRDN));
					}
					else if (vc.Count == 0)
					{
						// An emptied collection clears the attribute on the entry rather than
						// writing an empty value.
						InternalDirectoryEntry.Properties[type.AttributeName].Clear();
					}
					else
					{
						// The cache is converted to the attribute's native type through its
						// IConvertible implementation, for example string[] or byte[].
						InternalDirectoryEntry.Properties[type.AttributeName].Value = Convert.ChangeType(vc, type.NativeType, CultureInfo.CurrentCulture);
					}
				}
			}

			using (StartDirectoryAccess(InternalDirectoryEntry.Path + " commit"))
			{
				try
				{
					// Setting the DACL security mask makes CommitChanges also write access rules
					// added or removed through ObjectSecurity.
					this.InternalDirectoryEntry.Options.SecurityMasks = SecurityMasks.Dacl;
					this.InternalDirectoryEntry.CommitChanges();
					if (newRDN != null)
					{
						// Rename runs after CommitChanges so attribute changes are saved under the
						// old name first.
						this.InternalDirectoryEntry.Rename(newRDN);

						// reset DN, Path and properties after the rename
						m_dn = null;
						m_path = this.InternalDirectoryEntry.Path;
						m_properties.Reset();
					}
					// Dirty markers are cleared only after a successful commit; on failure they
					// stay and the next Commit retries them.
					m_properties.ClearDirtyAttributes();

					if (m_isParentChanged)
					{
						// The move uses the parent set through the Parent setter and commits again
						// so the new location is saved.
						this.InternalDirectoryEntry.MoveTo(this.Parent.InternalDirectoryEntry);
						this.InternalDirectoryEntry.CommitChanges();
						m_isParentChanged = false;

						// reset DN and Path
						m_dn = null;
						m_path = this.InternalDirectoryEntry.Path;

						// reset properties
						m_properties.Reset();
					}

					// Reset the cached properties when the object classes cannot be read.
					ClassType[] objectClasses = (ClassType[])m_properties[AttributeType.ObjectClass];
					// objectClass is re-read after the commit; when it comes back empty the cache
					// is cleared so later reads go to the server.
					if (objectClasses == null || objectClasses.Length == 0)
					{
						// reset properties
						m_properties.Reset();
					}
				}
				catch (COMException e)
				{
					if (!HandleComException(e, m_path))
						throw;
				}
			}
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public virtual void Delete()
		{
			ThrowIfDisposed();
			try
			{
				// The object is removed through its parent's Children collection; only leaf
				// objects can be removed this way, a non-leaf raises
				// NotAllowedOnNonLeafObjectException via HandleComException.
				this.InternalDirectoryEntry.Parent.Children.Remove(InternalDirectoryEntry);
				// On success the wrapper is disposed, which also disposes the bound entry.
				Dispose();
			}
			catch (COMException e)
			{
				if (!HandleComException(e, m_path))
					throw;
			}
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public virtual void DeleteTree()
		{
			ThrowIfDisposed();
			// Deletes the object and its whole subtree, retrying for as long as the server reports
			// its administrative limit as exceeded.
			DirectoryEntry bad = InternalDirectoryEntry;
			bool retry;
			do
			{
				try
				{
					bad.DeleteTree();
					retry = false;
				}
				catch (COMException e)
				{
					// An admin-limit error is treated as a partial delete and the same call is
					// repeated on the remaining tree.
					if (e.ErrorCode == ERROR_DS_ADMIN_LIMIT_EXCEED)
					{
						Log.Verbose("AdminLimit exceeded when deleting '{0}': {1}", bad.Path, e.Message);
						retry = true;
					}
					else if (!HandleComException(e, m_path))
					{
						throw;
					}
					else
					{
						retry = false;
					}
				}
			} while (retry);

			// The wrapper is disposed once the subtree is gone.
			Dispose();
		}

		/// <summary>
		/// Sets default property page size when directory searcher search large object. 
		/// </summary>
		public static int LdapPageSize { get; set; }

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public virtual IDirectoryObjectCollection Find(SearchScope scope, SearchFilter filter, params AttributeType[] propertiesToLoad)
		{
			// Values not preloaded by the search are fetched on demand from each found object.
			return Find(scope, filter, false, propertiesToLoad);
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public virtual IDirectoryObjectCollection Find(SearchScope scope, SearchFilter filter, bool useOnlyCachedValues, params AttributeType[] propertiesToLoad)
		{
			if (propertiesToLoad == null)
			{
				throw new ArgumentNullException("propertiesToLoad");
			}

			ThrowIfDisposed();

			// Requested names are deduplicated after distinguishedName, so passing
			// DistinguishedName again adds nothing.
			List<string> attributes = new List<string>();
			attributes.AddRange(PRELOADED_ATTRIBUTES);
			foreach (AttributeType type in propertiesToLoad)
			{
				if (!attributes.Contains(type.AttributeName))
				{
					attributes.Add(type.AttributeName);
				}
			}

			SearchResultCollection results = null;
			using (DirectorySearcher searcher = new DirectorySearcher(InternalDirectoryEntry))
			{
				// Paging uses the static LdapPageSize, shared by every search in the process.
				searcher.PageSize = LdapPageSize;
				searcher.CacheResults = true;
				// The library's SearchScope is cast by numeric value, so its members must line up
				// with System.DirectoryServices.SearchScope.
				searcher.SearchScope = (System.DirectoryServices.SearchScope)scope;
				if (filter != null)
				{
					// Without a filter the searcher keeps its default filter.
					searcher.Filter = filter.ToString();
				}
				searcher.PropertiesToLoad.AddRange(attributes.ToArray());
				Log.Trace("{0} search: subtree under <{1}>, filter: <{2}>",
						scope.ToString(), searcher.SearchRoot.Path, searcher.Filter);
				results = FindAll(searcher);
			}

			// The result collection is passed with the loaded attribute names so each found object
			// is built with those values precached.
			return new FoundDirectoryObjects(this.DirectoryService, results, useOnlyCachedValues, attributes.ToArray());
		}

		/// <summary>
		/// Indicates whether some other object is equal to this object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			// Equality is plain string equality of the paths: the same entry reached through a GC
			// path and an LDAP path, or a GUID path before resolution, compares unequal.
			bool retVal = false;
			DirectoryObject d = obj as DirectoryObject;
			if (d != null && d.m_path == m_path)
			{
				retVal = true;
				// no secondary check is used to avoid server round turip.
			}
			return retVal;
		}

		/// <summary>
		/// Overrides Object.GetHashCode.
		/// </summary>
		/// <returns>A hash code for the object on which it was called.</returns>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		public override int GetHashCode()
		{
			// Hashes the same path Equals compares; because GetDirectoryEntry can rewrite m_path,
			// the hash of an object can change once it binds.
			return m_path == null ? 0 : m_path.GetHashCode();
		}

		#region PropertiesList interface

		/// <summary>
		/// Attribute cache behind Properties: values come from precaching or are read from the
		/// server on first access and then kept. Keys are the schema's attribute types, accepted
		/// only if cached, readable or writable for the object; changes made through the value
		/// collections are listed for Commit.
		/// </summary>
		[Serializable]
		private class PropertiesList : LateBindingDictionary<AttributeType, ValueCollection>
		{
			/// <summary>
			/// While true, IsValidKey accepts any key; GetValueWithoutCheck sets it around one
			/// lookup and restores it in a finally block.
			/// </summary>
			private bool m_skipCheck = false;
			Dictionary<AttributeType, ValueCollection> m_cachedValues = new Dictionary<AttributeType, ValueCollection>();
			private DirectoryObject m_obj = null;
			/// <summary>
			/// When true, GetValue throws for attributes not precached instead of contacting the
			/// server.
			/// </summary>
			private bool m_useOnlyCachedValues;
			/// <summary>
			/// Filled by PropertyValueCollection edits and drained by Commit; it may hold
			/// duplicates.
			/// </summary>
			List<AttributeType> m_dirtyAttributes = new List<AttributeType>();

			public PropertiesList(DirectoryObject obj, bool useOnlyCachedValues)
			{
				m_obj = obj;
				m_useOnlyCachedValues = useOnlyCachedValues;
			}

			/// <summary>
			/// Drops cached values and pending edits but leaves the skip flag and the base
			/// dictionary state as they are.
			/// </summary>
			public override void Clear()
			{
				m_cachedValues.Clear();
				m_dirtyAttributes.Clear();
			}

			protected override IEnumerator GetKeysEnumerator()
			{
				// Enumerating keys lists every attribute type the directory service knows, not
				// only the cached ones.
				return m_obj.m_ds.GetAttributeTypes().GetEnumerator();
			}

			protected override bool IsValidKey(AttributeType key)
			{
				// Order matters: the skip flag and the cache are checked before CanRead and
				// CanWrite, which read objectClass and allowed-attribute lists and may call the
				// server.
				return m_skipCheck ||
					m_cachedValues.ContainsKey(key) ||					// There must be cached (pre-loaded from search) value for this key.
					m_obj.CanRead(key) ||								// or the key is readable for this object.
					m_obj.CanWrite(key);			// or the key can be written
			}

			/// <summary>
			/// Returns a cached collection if present; otherwise reads the attribute from the bound
			/// entry and caches a new collection if the value is non-null or the key is valid, so
			/// an allowed attribute with no value is cached as an empty collection.
			/// </summary>
			protected override bool GetValue(AttributeType key, out ValueCollection value)
			{
				bool retVal = false;
				if (m_cachedValues.ContainsKey(key))
				{
					value = m_cachedValues[key];
					retVal = true;
				}
				else if (m_useOnlyCachedValues)
				{
					throw new Exception(SafeFormat.Format("Key {0} was not specified in search", key));
				}
				else
				{
					object val = m_obj.RetrieveAttribute(key);
					// A null value for an attribute the object neither allows nor has cached
					// yields no entry, so TryGetValue reports the key as missing.
					if (val != null || IsValidKey(key))  // if val is null, there should not be any cache value for this key.
					{
						value = new PropertyValueCollection(this, key, val);
						m_cachedValues.Add(key, value);
						retVal = true;
					}
					else
					{
						value = null;
					}
				}
				return retVal;
			}

			public override void Reset()
			{
				// Clears the skip flag and every cached value, so the next read of any attribute
				// goes to the server; the dirty list is not touched here.
				m_skipCheck = false;
				m_cachedValues.Clear();
				base.Reset();
			}

			public IList<AttributeType> DirtyAttributes
			{
				get
				{
					// A read-only view over the live list, so it reflects later additions and is
					// emptied by ClearDirtyAttributes.
					return m_dirtyAttributes.AsReadOnly();
				}
			}

			public void ClearDirtyAttributes()
			{
				m_dirtyAttributes.Clear();
			}

			/// <summary>
			/// Looks up a key without the IsValidKey check, returning null when the base lookup
			/// reports no value.
			/// </summary>
			public ValueCollection GetValueWithoutCheck(AttributeType key)
			{
				m_skipCheck = true;
				ValueCollection retVal;
				try
				{
					if (!this.TryGetValue(key, out retVal))
						retVal = null;
				}
				finally
				{
					m_skipCheck = false;
				}
				return retVal;
			}

			/// <summary>
			/// Caches a value from a search result; an existing entry for the key wins and the new
			/// collection is discarded.
			/// </summary>
			public void PrecacheValue(AttributeType key, object value)
			{
				ValueCollection vl = new PropertyValueCollection(this, key, value);
				if (!m_cachedValues.ContainsKey(key))
				{
					m_cachedValues.Add(key, vl);
				}
			}

			#region ISerializable Members

			/// <summary>
			/// Deserialize the object
			/// </summary>
			/// <param name="info">
			/// A SerializationInfo object containing the information required to serialize the object
			/// </param>
			/// <param name="context">
			/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
			/// </param>
			protected PropertiesList(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				if (info == null)
					throw new ArgumentNullException("info");

				// The read-only flag and the dirty list are not serialized: after deserialization
				// the cache allows server reads again and has no pending edits.
				m_skipCheck = info.GetBoolean("DirectoryObject::PropertiesList::m_skipCheck");
				m_obj = (DirectoryObject)info.GetValue("DirectoryObject::PropertiesList::m_obj", typeof(DirectoryObject));
				m_cachedValues = (Dictionary<AttributeType, ValueCollection>)info.GetValue("DirectoryObject::PropertiesList::m_cachedValues", typeof(Dictionary<AttributeType, ValueCollection>));
			}

			/// <summary>
			/// Serializes this object
			/// </summary>
			/// <param name="info">
			/// A SerializationInfo object containing the information required to serialize the object
			/// </param>
			/// <param name="context">
			/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
			/// </param>
			[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				if (info == null)
					throw new ArgumentNullException("info");

				info.AddValue("DirectoryObject::PropertiesList::m_skipCheck", m_skipCheck);
				info.AddValue("DirectoryObject::PropertiesList::m_obj", m_obj, m_obj.GetType());
				info.AddValue("DirectoryObject::PropertiesList::m_cachedValues", m_cachedValues, m_cachedValues.GetType());

				// The base dictionary adds its own state after this class's fields.
				base.GetObjectData(info, context);
			}

			#endregion

			#region PropertyValueCollection class

			/// <summary>
			/// Values of one attribute held as a flat list of native values. Every change marks the
			/// attribute dirty in the owning list, and the IConvertible members turn the list into
			/// the typed values the ValueCollection casts produce.
			/// </summary>
			[Serializable]
			private class PropertyValueCollection : ValueCollection, ISerializable
			{
				private PropertiesList m_parent;
				private AttributeType m_attribute;
				private List<object> m_values = new List<object>();

				public PropertyValueCollection(PropertiesList parent, AttributeType attribute, object value)
				{
					m_parent = parent;
					m_attribute = attribute;
					// Arrays are flattened one level: an object[] of strings becomes one value per
					// string, while a single byte[] such as an objectGUID becomes one value per
					// byte, which ToByteArray relies on.
					if (value is System.Array)
					{
						foreach (object val in (System.Array)value)
						{
							m_values.Add(val);
						}
					}
					else if (value != null)
					{
						m_values.Add(value);
					}
				}

				#region ValueCollection Members

				/// <summary>
				/// Zero values give null, one gives the value itself, several give an object[].
				/// </summary>
				[Obsolete("Use implicit cast instead.")]
				public override object Value
				{
					get
					{
						object retVal;
						if (m_values.Count <= 0)
							retVal = null;
						else if (m_values.Count == 1)
							retVal = m_values[0];
						else
							retVal = m_values.ToArray();
						return retVal;
					}
					set
					{
						this.Set(value);
					}
				}

				/// <summary>
				/// Replaces the values only when they differ: the counts must match and every new
				/// value must already be present, otherwise the list is replaced and the attribute
				/// marked dirty. Setting ["b","a"] over ["a","b"] changes nothing; null gives no
				/// values and so clears.
				/// </summary>
				public override void Set(object value)
				{
					object[] values = this.GetNativeValues(value);
					bool isNew = (m_values.Count != values.Length);
					foreach (object val in values)
					{
						if (isNew)
							break;

						isNew = !m_values.Contains(val);
					}

					if (isNew)
					{
						m_values.Clear();
						Array.ForEach(values, delegate(object val) { m_values.Add(val); });
						// The attribute goes into the shared dirty list that Commit walks.
						m_parent.m_dirtyAttributes.Add(m_attribute);
					}
				}

				public override IEnumerator<object> GetEnumerator()
				{
					return m_values.GetEnumerator();
				}

				public override bool IsReadOnly
				{
					get
					{
						return true;
					}
				}

				/// <summary>
				/// Each native value added marks the attribute dirty once, so adding a
				/// three-element array records it three times; a null item is ignored.
				/// </summary>
				public override void Add(object item)
				{
					if (item != null)
					{
						foreach (object val in this.GetNativeValues(item))
						{
							m_values.Add(val);
							m_parent.m_dirtyAttributes.Add(m_attribute);
						}
					}
				}

				/// <summary>
				/// The item is removed by its own Equals without native conversion; only a
				/// successful removal marks the attribute dirty.
				/// </summary>
				public override bool Remove(object item)
				{
					bool retVal =m_values.Remove(item);
					if (retVal)
					{
						m_parent.m_dirtyAttributes.Add(m_attribute);
					}
					return retVal;
				}

				public override void Clear()
				{
					// Clearing an already empty collection records nothing, so Commit does not
					// touch the attribute.
					if (m_values.Count > 0)
					{
						m_values.Clear();
						m_parent.m_dirtyAttributes.Add(m_attribute);
					}
				}

				/// <summary>
				/// Determines whether the <see cref="T:System.Object"/> contains a specific <paramref name="item"/> as its native data value.
				/// </summary>
				/// <returns>
				/// true if item is found in the <see cref="T:System.Array"/>; otherwise, false.
				/// </returns>
				/// <param name="item">The item to locate in the <see cref="T:System.Array"/>. The value can be null.</param>
				/// <exception cref="T:System.InvalidCastException">Thrown when item can not be cast to the correct type defined in AttributeType, when the AttributeType is enumeration.</exception>
				public override bool Contains(object item)
				{
					bool retVal = false;
					if (item == null)
					{
						retVal = false;
					}
					else
					{
						// The collection is converted to an array of the item's type through
						// ToType, so Contains("top") compares against the string array form of the
						// values.
						System.Array values = (System.Array)this.ToType(item.GetType().MakeArrayType(), CultureInfo.CurrentCulture);
						if (values != null)
						{
							foreach (object val in values)
							{
								// Array values such as byte arrays are compared element by element
								// and need equal length; other values use reference or Equals.
								if (val is System.Array)
								{
									System.Array valsa = (System.Array)val;
									System.Array itemsa = (System.Array)item;
									if (valsa.Length == itemsa.Length)
									{
										retVal = true;
										for (int index = 0; index < valsa.Length; ++index)
										{
											if (!valsa.GetValue(index).Equals(itemsa.GetValue(index)))
											{
												retVal = false;
												break;
											}
										}
									}
								}
								else
								{
									retVal = (item == val) || item.Equals(val);
								}
								if (retVal)
									break;
							}
						}
					}
					return retVal;
				}

				public override int Count
				{
					get
					{
						// SID and GUID attributes hold their bytes as separate values, so the
						// count is reported as 1 when any bytes are present and 0 otherwise.
						if (m_attribute.ValueType == typeof(SecurityIdentifier) ||
							  m_attribute.ValueType == typeof(Sid) ||
							  m_attribute.ValueType == typeof(Guid))
						{
							return (m_values.Count > 0) ? 1 : 0;
						}
						return m_values.Count;
					}
				}

				#endregion

				#region ValueCollection Integration TypeCode members

				/// <summary>
				/// Deserialize the object
				/// </summary>
				/// <param name="info">
				/// A SerializationInfo object containing the information required to serialize the object
				/// </param>
				/// <param name="context">
				/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
				/// </param>
				protected PropertyValueCollection(SerializationInfo info, StreamingContext context)
				{
					if (info == null)
						throw new ArgumentNullException("info");

					// Mirrors GetObjectData key for key; the parent reference is restored so later
					// edits still mark the attribute dirty.
					m_parent = (PropertiesList)info.GetValue("DirectoryObject::PropertiesList::PropertyValueCollection::m_parent", typeof(PropertiesList));
					m_attribute = (AttributeType)info.GetValue("DirectoryObject::PropertiesList::PropertyValueCollection::m_attribute", typeof(AttributeType));
					m_values = (List<object>)info.GetValue("DirectoryObject::PropertiesList::PropertyValueCollection::m_values", typeof(List<object>));
				}

				/// <summary>
				/// Serializes this object
				/// </summary>
				/// <param name="info">
				/// A SerializationInfo object containing the information required to serialize the object
				/// </param>
				/// <param name="context">
				/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
				/// </param>
				[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
				public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
				{
					if (info == null)
						throw new ArgumentNullException("info");

					info.AddValue("DirectoryObject::PropertiesList::PropertyValueCollection::m_parent", m_parent, m_parent.GetType());
					info.AddValue("DirectoryObject::PropertiesList::PropertyValueCollection::m_attribute", m_attribute, m_attribute.GetType());
					info.AddValue("DirectoryObject::PropertiesList::PropertyValueCollection::m_values", m_values, m_values.GetType());
				}

				#endregion

				/// <summary>
				/// For array-valued attributes the element type decides the type code, so string[]
				/// reports String.
				/// </summary>
				private Type GetValueElementType()
				{
					Type type = m_attribute.ValueType;
					if (type.HasElementType)
						type = type.GetElementType();
					return type;
				}

				/// <summary>
				/// Anything not in this list, such as Guid or byte arrays, reports Object.
				/// </summary>
				public override TypeCode GetTypeCode()
				{
					Type type = GetValueElementType();
					if (type == typeof(System.Boolean)) return TypeCode.Boolean;
					if (type == typeof(System.Byte)) return TypeCode.Byte;
					if (type == typeof(System.SByte)) return TypeCode.SByte;
					if (type == typeof(System.Char)) return TypeCode.Char;
					if (type == typeof(System.DateTime)) return TypeCode.DateTime;
					if (type == typeof(System.Decimal)) return TypeCode.Decimal;
					if (type == typeof(System.Single)) return TypeCode.Single;
					if (type == typeof(System.Double)) return TypeCode.Double;
					if (type == typeof(System.Int16)) return TypeCode.Int16;
					if (type == typeof(System.Int32)) return TypeCode.Int32;
					if (type == typeof(System.Int64)) return TypeCode.Int64;
					if (type == typeof(System.UInt16)) return TypeCode.UInt16;
					if (type == typeof(System.UInt32)) return TypeCode.UInt32;
					if (type == typeof(System.UInt64)) return TypeCode.UInt64;
					if (type == typeof(System.String)) return TypeCode.String;
					return TypeCode.Object;
				}

				/// <summary>
				/// More than one value throws; no value gives false. Strings go through
				/// bool.TryParse ("True" or "false" work, "1" throws), other IConvertible values
				/// convert themselves, and anything else non-null throws.
				/// </summary>
				public override bool ToBoolean(IFormatProvider provider)
				{
					bool retVal = false;
					if (m_values.Count > 1)
					{
						throw new InvalidCastException();
					}
					else if (m_values.Count > 0)
					{
						object val = m_values[0];
						IConvertible cnv = val as IConvertible;
						if (val is string)
						{
							if (!bool.TryParse((string)val, out retVal))
							{
								throw new InvalidCastException();
							}
						}
						else if (cnv != null)
						{
							retVal = cnv.ToBoolean(provider);
						}
						else
						{
							if (val != null)
							{
								throw new InvalidCastException();
							}
						}
					}
					return retVal;
				}

				public override byte ToByte(IFormatProvider provider)
				{
					// Goes through ToInt16 and ToInt64 and narrows with unchecked casts, so 300
					// becomes 44.
					return (byte)this.ToInt16(provider);
				}

				public override char ToChar(IFormatProvider provider)
				{
					return (char)this.ToInt16(provider);
				}

				/// <summary>
				/// Same single-value rule as ToBoolean; no value gives DateTime.MinValue.
				/// </summary>
				public override DateTime ToDateTime(IFormatProvider provider)
				{
					DateTime retVal = DateTime.MinValue;
					if (m_values.Count > 1)
					{
						throw new InvalidCastException();
					}
					else if (m_values.Count > 0)
					{
						object val = m_values[0];
						IConvertible cnv = val as IConvertible;
						if (val is string)
						{
							// Strings are parsed with the given provider, ignoring whitespace and
							// treating times without zone as UTC.
							if (!DateTime.TryParse((string)val, provider, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeUniversal, out retVal))
							{
								throw new InvalidCastException();
							}
						}
						else if (cnv != null)
							retVal = cnv.ToDateTime(provider);
						else
						{
							if (val != null)
							{
								throw new InvalidCastException();
							}
						}
					}
					return retVal;
				}

				public override decimal ToDecimal(IFormatProvider provider)
				{
					// Decimal, double and float all go through ToInt64, so only integral values
					// convert.
					return this.ToInt64(provider);
				}

				public override double ToDouble(IFormatProvider provider)
				{
					return this.ToInt64(provider);
				}

				public override short ToInt16(IFormatProvider provider)
				{
					return (Int16)this.ToInt64(provider);
				}

				public override int ToInt32(IFormatProvider provider)
				{
					return (Int32)this.ToInt64(provider);
				}

				/// <summary>
				/// Central integer conversion the other numeric casts use: more than one value
				/// throws, none gives 0. Strings parse with NumberStyles.Any, ADSI large integers
				/// are rebuilt from their halves, and other IConvertible values convert themselves.
				/// </summary>
				public override Int64 ToInt64(IFormatProvider provider)
				{
					Int64 retVal = 0;
					if (m_values.Count > 1)
					{
						throw new InvalidCastException();
					}
					else if (m_values.Count > 0)
					{
						object val = m_values[0];
						IADsLargeInteger lv = val as IADsLargeInteger;
						IConvertible cnv = val as IConvertible;
						if (val is string)
						{
							if (!Int64.TryParse((string)val, NumberStyles.Any, provider, out retVal))
							{
								throw new InvalidCastException();
							}
						}
						else if (lv != null)
						{
							// The low half is taken as unsigned so its sign bit does not spread
							// into the high half: HighPart 1 and LowPart -1 give 4294967296 |
							// 4294967295 = 8589934591.
							retVal = ((Int64)lv.HighPart << 32) | (UInt32)lv.LowPart;
						}
						else if (cnv != null)
							retVal = cnv.ToInt64(provider);
						else if (val != null)
						{
							throw new InvalidCastException();
						}
					}
					return retVal;
				}

				public override sbyte ToSByte(IFormatProvider provider)
				{
					return (sbyte)this.ToByte(provider);
				}

				public override float ToSingle(IFormatProvider provider)
				{
					return this.ToInt64(provider);
				}

				/// <summary>
				/// More than one value throws; none gives null, and a single non-string value also
				/// gives null.
				/// </summary>
				public override string ToString(IFormatProvider provider)
				{
					string retVal;
					if (m_values.Count > 1)
					{
						throw new InvalidCastException();
					}
					else if (m_values.Count <= 0)
					{
						retVal = null;
					}
					else
					{
						retVal = m_values[0] as string;
					}
					return retVal;
				}

				public override ushort ToUInt16(IFormatProvider provider)
				{
					return (UInt16)this.ToInt16(provider);
				}

				public override uint ToUInt32(IFormatProvider provider)
				{
					return (UInt32)this.ToInt32(provider);
				}

				public override ulong ToUInt64(IFormatProvider provider)
				{
					return (UInt64)this.ToInt64(provider);
				}

				protected override GroupType ToGroupType(IFormatProvider provider)
				{
					// Group type and account control flags are read as integers and cast to the
					// enum.
					return (GroupType)this.ToInt64(provider);
				}

				protected override UserAccountControl ToUserAccountControl(IFormatProvider provider)
				{
					return (UserAccountControl)this.ToInt64(provider);
				}

				#region syntax specific methods

				/// <summary>
				/// Non-string values are skipped, so a list of byte values gives an empty array.
				/// </summary>
				protected override string[] ToStringArray(IFormatProvider provider)
				{
					List<string> retVal = new List<string>();
					foreach (object val in m_values)
					{
						string v = val as string;
						if (v != null)
							retVal.Add(v);
					}
					return retVal.ToArray();
				}

				/// <summary>
				/// Handles both stored shapes: a byte[] as first value gives that one array, loose
				/// byte values give all bytes in order; any other first value throws.
				/// </summary>
				protected override byte[] ToByteArray(IFormatProvider provider)
				{
					List<byte> retVal = new List<byte>();
					if (m_values.Count > 0)
					{
						IEnumerable idx =  
							m_values[0] is byte[] ? (IEnumerable)m_values[0] :
							m_values[0] is byte ? m_values : null;
						if (idx == null)
							throw new InvalidCastException();
						foreach (byte b in idx)
						{
							retVal.Add(b);
						}						
					}
					return retVal.ToArray();
				}

				/// <summary>
				/// A list of byte[] values gives one array per value; loose byte values are treated
				/// as one value, so a single SID or GUID still yields one array.
				/// </summary>
				protected override byte[][] ToByteArrayArray(IFormatProvider provider)
				{
					List<byte[]> retVal = new List<byte[]>();
					if (m_values.Count > 0)
					{
						IEnumerable idx =
						m_values[0] is byte[] ? m_values :
						m_values[0] is byte ? new object[] { m_values } : null;
						if (idx == null)
							throw new InvalidCastException();
						foreach (object o in idx)
						{
							IEnumerable idx2 = o as IEnumerable;
							if (idx2 == null)
								throw new InvalidCastException();
							List<byte> bytes = new List<byte>();
							foreach (byte b in idx2)
							{
								bytes.Add(b);
							}
							retVal.Add(bytes.ToArray());
						}
					}
					return retVal.ToArray();
				}

				/// <summary>
				/// Unknown or empty names give AttributeType.Unknown rather than null.
				/// </summary>
				protected override AttributeType ToAttributeType(IFormatProvider provider)
				{
					AttributeType retVal = null;
					string x = this.ToString(provider);
					if (!string.IsNullOrEmpty(x))
					{
						retVal = DirectoryServices.AttributeType.Get(x);
					}
					return retVal == null ? AttributeType.Unknown : retVal;
				}

				/// <summary>
				/// Names the schema does not resolve are left out, so the result can be shorter
				/// than the value count.
				/// </summary>
				protected override AttributeType[] ToAttributeTypeArray(IFormatProvider provider)
				{
					List<AttributeType> retVal = new List<AttributeType>();
					foreach (string x in this.ToStringArray(provider))
					{
						if (!string.IsNullOrEmpty(x))
						{
							AttributeType y = DirectoryServices.AttributeType.Get(x);
							if (y != null)
								retVal.Add(y);
						}
					}
					return retVal.ToArray();
				}

				protected override ClassType ToClassType(IFormatProvider provider)
				{
					ClassType retVal = null;
					string x = this.ToString(provider);
					if (!string.IsNullOrEmpty(x))
					{
						retVal = DirectoryServices.ClassType.Get(x);
					}
					// Unknown or empty names give ClassType.Unknown, while the array form below
					// drops them.
					return retVal == null ? DirectoryServices.ClassType.Unknown : retVal;
				}

				protected override ClassType[] ToClassTypeArray(IFormatProvider provider)
				{
					List<ClassType> retVal = new List<ClassType>();
					foreach (string x in this.ToStringArray(provider))
					{
						if (!string.IsNullOrEmpty(x))
						{
							ClassType y = DirectoryServices.ClassType.Get(x);
							if (y != null)
								retVal.Add(y);
						}
					}
					return retVal.ToArray();
				}

				protected override DistinguishedName ToDistinguishedName(IFormatProvider provider)
				{
					DistinguishedName retVal = null;
					string x = this.ToString(provider);
					if (!string.IsNullOrEmpty(x))
					{
						retVal = DirectoryServices.DistinguishedName.Get(x);
					}
					return retVal;
				}

				protected override DistinguishedName[] ToDistinguishedNameArray(IFormatProvider provider)
				{
					List<DistinguishedName> retVal = new List<DistinguishedName>();
					foreach (string x in this.ToStringArray(provider))
					{
						if (!string.IsNullOrEmpty(x))
						{
							DistinguishedName y = DirectoryServices.DistinguishedName.Get(x);
							if (y != null)
								retVal.Add(y);
						}
					}
					return retVal.ToArray();
				}

				/// <summary>
				/// No bytes gives Guid.Empty, exactly 16 bytes a Guid, any other length throws.
				/// </summary>
				protected override Guid ToGuid(IFormatProvider provider)
				{
					Guid retVal;
					byte[] bytes = this.ToByteArray(provider);
					if (bytes.Length != 0 && bytes.Length != 16)
						throw new InvalidCastException();
					retVal = bytes.Length == 0 ? Guid.Empty : new Guid(bytes);
					return retVal;
				}

				/// <summary>
				/// No bytes gives null; bytes that Sid.Get cannot turn into a Sid throw.
				/// </summary>
				protected override Sid ToSid(IFormatProvider provider)
				{
					Sid retVal;
					byte[] bytes = this.ToByteArray(provider);
					retVal = bytes.Length == 0 ? null : Sid.Get(bytes);
					if (bytes.Length != 0 && retVal == null)
						throw new InvalidCastException();
					return retVal;
				}

				protected override Sid[] ToSidArray(IFormatProvider provider)
				{
					List<Sid> retVal = new List<Sid>();
					foreach (byte[] x in this.ToByteArrayArray(provider))
					{
						Sid y = Sid.Get(x);
						if (y == null)
							throw new InvalidCastException();
						retVal.Add(y);
					}
					return retVal.ToArray();
				}

				/// <summary>
				/// No bytes gives null; otherwise the SID is read from offset 0 of the joined
				/// bytes.
				/// </summary>
				protected override SecurityIdentifier ToSecurityIdentifier(IFormatProvider provider)
				{
					byte[] bytes = this.ToByteArray(provider);
					return 
						bytes.Length == 0 ? null : 
						new SecurityIdentifier(bytes, 0);
				}

				protected override SecurityIdentifier[] ToSecurityIdentifierArray(IFormatProvider provider)
				{
					List<SecurityIdentifier> retVal = new List<SecurityIdentifier>();
					foreach (byte[] x in this.ToByteArrayArray(provider))
					{
						SecurityIdentifier y = new SecurityIdentifier(x, 0);
						retVal.Add(y);
					}
					return retVal.ToArray();
				}

				#endregion

				#region comparisons

				/// <summary>
				/// Turns a value given by callers into stored form: schema types become their
				/// names, DNs their string, SIDs and GUIDs a string or bytes depending on the
				/// attribute's native type, IConvertible values stay as they are, and other
				/// enumerables are flattened recursively. null gives an empty array.
				/// </summary>
				private object[] GetNativeValues(object value)
				{
					List<object> retVal = new List<object>();
					IEnumerable items = (value as IEnumerable);

					// Computed attributes reject every write, including null and clearing through
					// Set.
					if (m_attribute.IsComputedValue)
					{
						throw new InvalidOperationException(string.Format("Computed attributed {0} cannot be set.", m_attribute.AttributeName));
					}
					else if (value != null)
					{
						if (value is AttributeType)
						{
							AttributeType type = (AttributeType)value;
							retVal.Add(type.AttributeName);
						}
						else if (value is ClassType)
						{
							ClassType type = (ClassType)value;
							retVal.Add(type.Name);
						}
						else if (value is DistinguishedName)
						{
							DistinguishedName dn = (DistinguishedName)value;
							retVal.Add(dn.ToString());
						}
						else if (value is Sid)
						{
							Sid sid = (Sid)value;
							// A string or string[] native type stores the textual form; any other
							// stores the binary form.
							if (m_attribute.NativeType == typeof(string) ||
								  m_attribute.NativeType == typeof(string[]))
							{
								retVal.Add(sid.ToString());
							}
							else
							{
								retVal.Add((byte[])sid);
							}
						}
						else if (value is SecurityIdentifier)
						{
							SecurityIdentifier sid = (SecurityIdentifier)value;
							if (m_attribute.NativeType == typeof(string) ||
								  m_attribute.NativeType == typeof(string[]))
							{
								retVal.Add(sid.ToString());
							}
							else
							{
								byte[] binaryForm = new byte[sid.BinaryLength];
								sid.GetBinaryForm(binaryForm, 0);
								retVal.Add(binaryForm);
							}
						}
						else if (value is Guid)
						{
							Guid guid = (Guid)value;
							if (m_attribute.NativeType == typeof(string) ||
								  m_attribute.NativeType == typeof(string[]))
							{
								retVal.Add(guid.ToString());
							}
							else
							{
								retVal.Add(guid.ToByteArray());
							}
						}
						else if (value is IConvertible)
						{
							// Strings are IConvertible and so stay whole here; if the IEnumerable
							// branch came first they would be split into characters.
							retVal.Add(value);
						}
						else if (items != null)
						{
							// A byte[] falls through to here and is stored as separate bytes,
							// matching how the constructor stores values read from the server.
							foreach (object item in items)
							{
								Array.ForEach(this.GetNativeValues(item), delegate(object val) { retVal.Add(val); });
							}
						}
						else
						{
							// The message names the attribute's declared value type, not the type
							// of the rejected value.
							throw new InvalidOperationException(String.Format("Unknown attribute value type: '{0}'", m_attribute.ValueType.Name));
						}
					}
					return retVal.ToArray();
				}

				/// <summary>
				/// Compares values as a multiset: counts must match and each value must remove a
				/// distinct equal value from a copy of the other list, so ["a","b"] equals
				/// ["b","a"].
				/// </summary>
				public override bool Equals(object obj)
				{
					bool retVal = false;
					PropertyValueCollection x = obj as PropertyValueCollection;
					if (x != null)
					{
						retVal = (m_values.Count == x.m_values.Count);
						if (retVal)
						{
							List<object> differences = new List<object>(x.m_values);
							foreach (object raw in m_values)
							{
								retVal = differences.Remove(raw);
								if (!retVal)
									break;
							}
						}
					}
					return retVal;
				}

				#endregion
			}

			#endregion

			/// <summary>
			/// Dispatch interface used by ToInt64 to split ADSI large-integer values into their
			/// high and low 32-bit halves.
			/// </summary>
			[ComImport]
			[Guid("9068270B-0939-11D1-8BE1-00C04FD8D503")]
			[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
			private interface IADsLargeInteger
			{
				int HighPart { get; set; }
				int LowPart { get; set; }
			}
		}

		#endregion

		#region ObjectSecurityImpl class

		/// <summary>
		/// Security view over the bound entry's ActiveDirectorySecurity: it reads rules, adds and
		/// removes allow rules, and runs access checks. Changes stay in the entry's security
		/// descriptor until DirectoryObject.Commit writes the DACL.
		/// </summary>
		[Serializable]
		private class ObjectSecurityImpl : ObjectSecurity, ISerializable
		{
			private DirectoryObject m_obj = null;
			private SecurityMasks m_securityMask;
			const SecurityMasks SUPPORTED_MASKS = SecurityMasks.Dacl;

			public ObjectSecurityImpl(DirectoryObject obj)
			{
				m_obj = obj;
			}

			private ActiveDirectorySecurity ADSecurity
			{
				get
				{
					return m_obj.InternalDirectoryEntry.ObjectSecurity;
				}
			}

			/// <summary>
			/// The mask accumulates: the requested masks are ORed with the stored ones, and the
			/// value the entry actually took is read back.
			/// </summary>
			private void SetSecurityMasks(SecurityMasks masks)
			{
				m_obj.InternalDirectoryEntry.Options.SecurityMasks = m_securityMask | masks;
				m_securityMask = m_obj.InternalDirectoryEntry.Options.SecurityMasks;
			}

			#region AD specific operations

			/// <summary>
			/// Maps library access flags to AD rights. FullControl alone gives GenericAll;
			/// otherwise read and write become generic rights when objectType is empty and property
			/// rights when it names an attribute, so ReadProperty|WriteProperty with Guid.Empty
			/// gives GenericRead|GenericWrite.
			/// </summary>
			static private ActiveDirectoryRights GetRights(Access access, Guid objectType)
			{
				ActiveDirectoryRights retVal = 0;
				if ((access & Access.FullControl) != 0)
				{
					retVal |= ActiveDirectoryRights.GenericAll;
				}
				else
				{
					Guid unspecified = Guid.Empty;
					if ((access & Access.ReadProperty) != 0)
					{
						retVal |=
							(objectType == unspecified) ?
							ActiveDirectoryRights.GenericRead : 		// read all
							ActiveDirectoryRights.ReadProperty;
					}
					if ((access & Access.WriteProperty) != 0)
					{
						retVal |=
							(objectType == unspecified) ?
							ActiveDirectoryRights.GenericWrite : 		// write all
							ActiveDirectoryRights.WriteProperty;
					}
					if ((access & Access.ValidatedWrite) != 0)
					{
						retVal |= ActiveDirectoryRights.Self;
					}
					if ((access & Access.ModifyPermission) != 0)
					{
						retVal |= ActiveDirectoryRights.WriteDacl;
					}
					// Change password, reset password, receive-as and send-as all map to
					// ExtendedRight; which right is meant is carried only by objectType.
					if ((access & Access.ChangePassword) != 0)
					{
						retVal |= ActiveDirectoryRights.ExtendedRight;
					}
					if ((access & Access.ResetPassword) != 0)
					{
						retVal |= ActiveDirectoryRights.ExtendedRight;
					}
					if ((access & Access.ReceiveAs) != 0)
					{
						retVal |= ActiveDirectoryRights.ExtendedRight;
					}
					if ((access & Access.SendAs) != 0)
					{
						retVal |= ActiveDirectoryRights.ExtendedRight;
					}
					if ((access & Access.CreateChild) != 0)
					{
						retVal |= ActiveDirectoryRights.CreateChild;
					}
					if ((access & Access.Delete) != 0)
					{
						retVal |= ActiveDirectoryRights.Delete;
					}
					if ((access & Access.DeleteChild) != 0)
					{
						retVal |= ActiveDirectoryRights.DeleteChild;
					}
					if ((access & Access.DeleteTree) != 0)
					{
						retVal |= ActiveDirectoryRights.DeleteTree;
					}
				}
				return retVal;
			}

			/// <summary>
			/// ThisObjectOnly and any unlisted scope map to None; ChildrenAndDescendents maps to
			/// Descendents.
			/// </summary>
			static private ActiveDirectorySecurityInheritance GetInheritanceFromScope(AccessScope scope)
			{
				ActiveDirectorySecurityInheritance retVal = ActiveDirectorySecurityInheritance.None;
				if (scope == AccessScope.ThisObjectOnly)
				{
					retVal = ActiveDirectorySecurityInheritance.None;
				}
				else if (scope == AccessScope.SelfAndChildren)
				{
					retVal = ActiveDirectorySecurityInheritance.SelfAndChildren;
				}
				else if (scope == AccessScope.All)
				{
					retVal = ActiveDirectorySecurityInheritance.All;
				}
				else if (scope == AccessScope.Children)
				{
					retVal = ActiveDirectorySecurityInheritance.Children;
				}
				else if (scope == AccessScope.ChildrenAndDescendents)
				{
					retVal = ActiveDirectorySecurityInheritance.Descendents;
				}

				return retVal;
			}

			/// <summary>
			/// Builds scope flags from an inheritance value: All gives
			/// ThisObjectOnly|Children|ChildrenAndDescendents, Descendents gives
			/// Children|ChildrenAndDescendents, and None gives ThisObjectOnly.
			/// </summary>
			static private AccessScope GetScopeFromInheritance(ActiveDirectorySecurityInheritance inheritance)
			{
				AccessScope retVal = AccessScope.None;
				bool hasThisObjectScope = false;
				bool hasChildScope = false;
				bool hasDescendentScope = false;
				switch (inheritance)
				{
					case ActiveDirectorySecurityInheritance.All:
						hasThisObjectScope = true;
						hasChildScope = true;
						hasDescendentScope = true;
						break;
					case ActiveDirectorySecurityInheritance.SelfAndChildren:
						hasThisObjectScope = true;
						hasChildScope = true;
						break;
					case ActiveDirectorySecurityInheritance.None:
						hasThisObjectScope = true;
						break;
					case ActiveDirectorySecurityInheritance.Children:
						hasChildScope = true;
						break;
					case ActiveDirectorySecurityInheritance.Descendents:
						hasChildScope = true;
						hasDescendentScope = true;
						break;
				}
				retVal |= hasThisObjectScope ? AccessScope.ThisObjectOnly : 0;
				retVal |= hasChildScope ? AccessScope.Children : 0;
				retVal |= hasDescendentScope ? AccessScope.ChildrenAndDescendents : 0;
				return retVal;
			}

			#endregion

			public override ICollection<IAccessRule> GetExplicitAccessRules()
			{
				List<IAccessRule> retVal = new List<IAccessRule>();
				// Explicit rules only (inherited excluded), with trustees as SIDs; rules that are
				// not ActiveDirectoryAccessRule are skipped.
				foreach (AuthorizationRule i in m_obj.InternalDirectoryEntry.ObjectSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier)))
				{
					ActiveDirectoryAccessRule m = i as ActiveDirectoryAccessRule;
					if (m != null)
					{
						retVal.Add(Ace.GetInstance(m));
					}
				}
				return retVal;
			}

			public override ICollection<IAccessRule> GetAccessRules()
			{
				List<IAccessRule> retVal = new List<IAccessRule>();
				// Same as GetExplicitAccessRules but inherited rules are included.
				foreach (AuthorizationRule i in m_obj.InternalDirectoryEntry.ObjectSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
				{
					ActiveDirectoryAccessRule m =  i as ActiveDirectoryAccessRule;
					if (m != null)
					{
						retVal.Add(Ace.GetInstance(m));
					}
				}
				return retVal;
			}

			public override byte[] GetBinaryForm()
			{
				// Both binary calls work on the bound entry's descriptor; SetBinaryForm only
				// changes it in memory until Commit.
				return ADSecurity.GetSecurityDescriptorBinaryForm();
			}

			public override void SetBinaryForm(byte[] binaryForm, AccessControlSections includeSections)
			{
				ADSecurity.SetSecurityDescriptorBinaryForm(binaryForm, includeSections);
			}

			public override SecurityIdentifier GetOwner()
			{
				return ADSecurity.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
			}

			/// <summary>
			/// Adds an allow rule for the SID built from the mapped rights and inheritance; it is
			/// written to the server on Commit.
			/// </summary>
			protected override void InternalAddAccessRule(Access access, Guid objectType, Guid inheritedObjectType, AccessScope scope, SecurityIdentifier sid)
			{
				ActiveDirectoryRights rights = GetRights(access, objectType);
				ActiveDirectorySecurityInheritance inheritedType = GetInheritanceFromScope(scope);
				ActiveDirectoryAccessRule ar = new ActiveDirectoryAccessRule(sid, rights, AccessControlType.Allow, objectType, inheritedType, inheritedObjectType);
				m_obj.InternalDirectoryEntry.ObjectSecurity.AddAccessRule(ar);
			}

			/// <summary>
			/// Removes explicit rules matching all six fields. A rule's object type is taken from
			/// its attribute's schema GUID, else its child class's, else Guid.Empty, mirroring how
			/// objectType is passed when adding.
			/// </summary>
			protected override void InternalRemoveAccessRule(Access access, AccessType accessType, Guid objectType, Guid inheritedObjectType, AccessScope scope, SecurityIdentifier sid)
			{
				ActiveDirectorySecurity adSecurity = m_obj.InternalDirectoryEntry.ObjectSecurity;
				List<ActiveDirectoryAccessRule> rulesToBeRemoved = new List<ActiveDirectoryAccessRule>();
				foreach (ActiveDirectoryAccessRule ar in adSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier)))
				{
					IAccessRule cacdAR = Ace.GetInstance(ar);
					Guid cacdObjectType = cacdAR.Attribute != null && cacdAR.Attribute.SchemaGuid != Guid.Empty ? cacdAR.Attribute.SchemaGuid :
						cacdAR.ChildClass != null && cacdAR.ChildClass.SchemaGuid != Guid.Empty ? cacdAR.ChildClass.SchemaGuid :
						Guid.Empty;
					if (cacdAR.Access == access && cacdAR.AccessType == accessType && cacdObjectType == objectType &&
						cacdAR.ApplyToClass.SchemaGuid == inheritedObjectType && cacdAR.Scope == scope && cacdAR.Trustee == sid)
					{
						rulesToBeRemoved.Add(ar);
					}
				}
				// Rules are collected first and removed after the enumeration finishes, so the
				// rule collection is not modified while being read.
				foreach (ActiveDirectoryAccessRule ar in rulesToBeRemoved)
				{
					adSecurity.RemoveAccessRuleSpecific(ar);
				}
			}

			/// <summary>
			/// Asks whether the SID has the mapped right on this object. A well-known special SID
			/// is checked as itself; any other SID is looked up in the directory and expanded to
			/// its token groups against this object.
			/// </summary>
			protected override bool InternalAccessCheck(Access access, Guid objectType, Guid inheritedObjectType, AccessScope scope, SecurityIdentifier sid)
			{
				bool retVal = false;
				AccessRight right = AccessRight.Get(GetRights(access, objectType), objectType, inheritedObjectType, scope);
				DirectoryObject trusteeObj = null;
				if (SpecialGroup.IsSpecialSid(sid))
					Log.Verbose("No need to get directory object for special well-known sid '{0}'", sid.Value);
				else
					trusteeObj = m_obj.DirectoryService.GetDirectoryObject(sid);
				// using on a null trustee is allowed and disposes nothing; a found trustee object
				// is disposed after the query.
				using(trusteeObj)
				{
					SecurityIdentifier[] sids = (trusteeObj == null) ? new SecurityIdentifier[] {sid} : AuthzManager.GetTokenGroups(trusteeObj, m_obj);
					retVal = new AccessQuery()
							.ForPrincipals(sids)
							.OnObject(m_obj)
							.SetAccessRight(right)
							.IsAllowed();
				}
				return retVal;
			}

			#region ISerializable Members

			/// <summary>
			/// Deserialize the object
			/// </summary>
			/// <param name="info">
			/// A SerializationInfo object containing the information required to serialize the object
			/// </param>
			/// <param name="context">
			/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
			/// </param>
			protected ObjectSecurityImpl(SerializationInfo info, StreamingContext context)
			{
				// Only the owner reference and the mask are restored; the descriptor is read again
				// from the entry after rebinding.
				if (info == null)
					throw new ArgumentNullException("info");

				m_obj = (DirectoryObject)info.GetValue("DirectoryObject::ObjectSecurityImpl::m_obj", typeof(DirectoryObject));
				m_securityMask = (SecurityMasks)info.GetValue("DirectoryObject::ObjectSecurityImpl::m_securityMask", typeof(SecurityMasks));
			}

			/// <summary>
			/// Serializes this object
			/// </summary>
			/// <param name="info">
			/// A SerializationInfo object containing the information required to serialize the object
			/// </param>
			/// <param name="context">
			/// A StreamingContext object containing the source and destination of the serialized stream associated with the object
			/// </param>
			[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
			public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				if (info == null)
					throw new ArgumentNullException("info");

				info.AddValue("DirectoryObject::ObjectSecurityImpl::m_obj", m_obj, typeof(DirectoryObject));
				info.AddValue("DirectoryObject::ObjectSecurityImpl::m_securityMask", m_securityMask, typeof(SecurityMasks));
			}

			#endregion
		}

		#endregion

		#region DirectoryAccess class

		/// <summary>
		/// Directory Access record
		/// </summary>
		private class DirectoryAccess : IDisposable
		{
			/// <summary>
			/// Id under which this scope was counted; Dispose ends the access under the same id.
			/// </summary>
			private string m_id;
			private bool m_hasDisposed = false;

			#region private members

			/// <summary>
			/// Shared per id: counts open accesses and remembers when the first of them started.
			/// </summary>
			private class DirectoryAccessRecord
			{
				/// <summary>
				/// Accesses ending more than 8 seconds after the record's start produce a
				/// performance warning in the log.
				/// </summary>
				const double MAXIMUM_TOLERATED_TIMEOUT_SECONDS = 8;
				private long m_startTimeStamp;
				private int m_count;
				private string m_objectPath;

				/// <summary>Constructor</summary>
				/// <param name="objectPath">Path to directory object handles</param>
				public DirectoryAccessRecord(string objectPath)
				{
					m_objectPath = objectPath;
					// The start is taken when the record is created, that is by the first of any
					// overlapping accesses with this id, so later accesses are timed from that
					// earlier start.
					m_startTimeStamp = DateTime.Now.Ticks;
				}

				/// <summary>
				/// Gets the start time stamp for this record
				/// </summary>
				public long StartTimeStamp
				{
					get
					{
						return m_startTimeStamp;
					}
				}

				/// <summary>
				/// Gets the count of directory objects using this directory object
				/// </summary>
				public int Count
				{
					get
					{
						return m_count;
					}
				}

				/// <summary>
				/// Increments reference count
				/// </summary>
				/// <returns></returns>
				public void Increment()
				{
					m_count++;
				}

				/// <summary>
				/// Decrements reference count
				/// </summary>
				/// <returns></returns>
				public void Decrement()
				{
					// Warns before decrementing, using the elapsed time since the record started.
					if (GetElapsedTime().TotalSeconds > MAXIMUM_TOLERATED_TIMEOUT_SECONDS)
						Log.Verbose("PERFORMANCE WARNING : Directory access exceeded tolerated level");
					m_count--;
				}

				/// <summary>
				/// Gets the elapsed time of this directory object
				/// </summary>
				/// <returns></returns>
				public TimeSpan GetElapsedTime()
				{
					return TimeSpan.FromTicks(DateTime.Now.Ticks - m_startTimeStamp);
				}
			}

			#endregion

			/// <summary>
			/// Process-wide table of open accesses keyed by id, locked on itself for every read and
			/// change.
			/// </summary>
			static private Dictionary<string, DirectoryAccessRecord> m_gRecords = new Dictionary<string, DirectoryAccessRecord>();

			public DirectoryAccess(string id)
			{
				m_id = id;
				PrepareDirectoryAccess();
			}

			/// <summary>Prepare directory access</summary>
			/// <returns></returns>
			private void PrepareDirectoryAccess()
			{
				lock (m_gRecords)
				{
					// The first access with an id creates its record; later overlapping ones only
					// raise its count.
					if (m_gRecords.ContainsKey(m_id) == false)
						m_gRecords.Add(m_id, new DirectoryAccessRecord(m_id));
					m_gRecords[m_id].Increment();
				}
			}

			/// <summary>End directory access for the record represented by this</summary>
			/// <returns></returns>
			private void EndDirectoryAccess()
			{
				lock (m_gRecords)
				{
					if (m_gRecords.ContainsKey(m_id))
					{
						// Every end of access traces the id and the milliseconds since the record
						// started.
						Log.Trace(m_id + " : " + m_gRecords[m_id].GetElapsedTime().TotalMilliseconds.ToString());
						m_gRecords[m_id].Decrement();
						// The record is removed when its count reaches zero, so the next access
						// with this id starts a new timing.
						if (m_gRecords[m_id].Count <= 0)
						{
							m_gRecords.Remove(m_id);
						}
					}
				}
			}

			protected virtual void Dispose(bool isDisposing)
			{
				// Only an explicit Dispose ends the access; the finalizer path just marks the
				// scope as disposed and leaves the count as it was.
				if (!m_hasDisposed)
				{
					if (isDisposing)
					{
						EndDirectoryAccess();
					}
				}
				m_hasDisposed = true;
			}

			~DirectoryAccess()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		#endregion
	}
}
