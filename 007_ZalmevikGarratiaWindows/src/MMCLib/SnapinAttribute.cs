using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections;


namespace Zalmevik.Garratia.Windows.MMCLib
{

	// Classes to handle SnapinAttribute for sandin registration.
	
	public class SnapinException : ApplicationException
	{
		/// <summary>
		/// Thrown for registration problems, with or without an underlying cause.
		/// </summary>
		public SnapinException(string message) : base(message)
		{}
		public SnapinException(string message, Exception inner) : base(message, inner)
		{}
    }

	/// <summary>
	/// Metadata attribute used to designate a class as being a snapin
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SnapinAttribute : Attribute
	{
		/// <summary>
		/// Each field maps to a registry entry written by SnapReg.Register: the name becomes
		/// "NameString", and StandAlone decides whether a "StandAlone" subkey is created.
		/// </summary>
		protected string m_name;
		protected string m_provider;
		protected string m_version;
		protected bool m_standAlone;

		// Class constructors
		public SnapinAttribute()
		{
			m_name = "unknown";
			m_provider = "unknown";
			m_standAlone = true;
			m_version = null;
		}

		public SnapinAttribute (string namestring, string provider)
		{
			m_name = namestring;
			m_provider = provider;
			m_standAlone = true;
			m_version = null;
		}

		/// <summary>
		/// Version has a getter only, so it can be set only through this constructor or the next
		/// one. It cannot be set as a named attribute argument.
		/// </summary>
		public SnapinAttribute (string namestring, string provider, string version)
		{
			m_name = namestring;
			m_provider = provider;
			m_standAlone = true;
			m_version = version;
		}

		public SnapinAttribute (string namestring, string provider, string version, bool standAlone)
		{
			m_name = namestring;
			m_provider = provider;
			m_version = version;
			m_standAlone = standAlone;
		}

		// Properties
		public string Namestring
		{
			get { return m_name; }
			set { m_name = value; }
		}

		// Properties
		public bool StandAlone
		{
			get { return m_standAlone; }
			set { m_standAlone = value; }
		}

		public string Provider
		{
			get { return m_provider; }
			set { m_provider = value; }
		}

		public string Version
		{
			get { return m_version; }
		}
		
	}

	/// <summary>
	/// Metadata attribute used to designate that a snapin extension
	/// will extend certain node types in the console tree
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class SnapinTypeAttribute : Attribute
	{
		protected Guid[] m_usedNodes;
		protected Guid[] m_extendedNodes;
		/// <summary>
		/// Names the subkey created under each extended node's "Extensions" key. The default is
		/// "NameSpace".
		/// </summary>
		protected string m_type = "NameSpace";

		// Class constructors
		public SnapinTypeAttribute()
		{
			m_type = "NameSpace";
			m_usedNodes = new Guid[0];
			m_extendedNodes = new Guid[0];
		}

		/// <summary>
		/// Every string must parse as a Guid, or the constructor throws when the attribute is
		/// instantiated. A null array gives an empty list, and then no "NodeTypes" key is written.
		/// </summary>
		public SnapinTypeAttribute(string[] usedNodes)
		{
			if (usedNodes == null)
				m_usedNodes = new Guid[0];
			else
			{
				m_usedNodes = new Guid[usedNodes.Length];
				for( int i=0; i<usedNodes.Length; i++ )
				{
					m_usedNodes[i] = new Guid(usedNodes[i]);
				}
			}
			m_extendedNodes = new Guid[0];

		}

		/// <summary>
		/// The extendedNodes are registered under Software\Microsoft\MMC\NodeTypes, not under the
		/// snapin's own key.
		/// </summary>
		public SnapinTypeAttribute(string[] usedNodes, string[] extendedNodes)
		{
			if (usedNodes == null)
				m_usedNodes = new Guid[0];
			else
			{
				m_usedNodes = new Guid[usedNodes.Length];
				for( int i=0; i<usedNodes.Length; i++ )
				{
					m_usedNodes[i] = new Guid(usedNodes[i]);
				}
			}
			if (extendedNodes == null)
				m_extendedNodes = new Guid[0];
			else
			{
				m_extendedNodes = new Guid[extendedNodes.Length];
				for( int i=0; i<extendedNodes.Length; i++ )
				{
					m_extendedNodes[i] = new Guid(extendedNodes[i]);
				}
			}


		}

		public SnapinTypeAttribute(string type, string[] usedNodes, string[] extendedNodes)
		{
			m_type = type;
			if (usedNodes == null)
				m_usedNodes = new Guid[0];
			else
			{
				m_usedNodes = new Guid[usedNodes.Length];
				for( int i=0; i<usedNodes.Length; i++ )
				{
					m_usedNodes[i] = new Guid(usedNodes[i]);
				}
			}
			if (extendedNodes == null)
				m_extendedNodes = new Guid[0];
			else
			{
				m_extendedNodes = new Guid[extendedNodes.Length];
				for( int i=0; i<extendedNodes.Length; i++ )
				{
					m_extendedNodes[i] = new Guid(extendedNodes[i]);
				}
			}
		}


		public string Type
		{
			get { return m_type; }
			set { m_type = value;}
		}

		public Guid[] UsedNodesGuid
		{
			get { return m_usedNodes;}
		}
		
		public Guid[] ExtendedNodesGuid
		{
			get { return m_extendedNodes;}
		}
		
	}

	/// <summary>
	/// Class for performing the actual logic necessary
	/// to register and unregister a snapin dll
	/// </summary>
	internal class SnapinRegistrar
	{
		/// <summary>
		/// Goes over every assembly loaded in the current domain. Each assembly gets a new SnapReg,
		/// so collected data never carries over from one to the next.
		/// </summary>
		public static void Register()
		{
			foreach ( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
				Register(asm);
		}

		public static void Register( Assembly a )
		{
			SnapReg reg = new SnapReg();
			reg.Register(a);
		}

		public static void UnRegister()
		{
			foreach ( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
				UnRegister(asm);
		}

		public static void UnRegister( Assembly a )
		{
			SnapReg reg = new SnapReg();
			reg.UnRegister(a);
		}
	}

	/// <summary>
	/// Class for holding registration information about the snapin objects.  This include the snapin type itself, the guid
	/// for the snapin, list of extension information for the snapin.
	/// </summary>
	internal class SnapinRegInfo
	{
		public System.Type				fSnapinType;
		public string					fGUID;
		public SnapinAttribute			fAttrib;
		public SnapinAboutRegistration	fAboutReg;
		public ArrayList				fExReg = new ArrayList();
	}

	/// <summary>
	/// Class For holding the snapin extension registration information.
	/// </summary>
	internal class SnapinExRegInfo
	{
		public System.Type			fSnapinType;
		public string				fGUID;
		public SnapinTypeAttribute	fExAttrib;
	}

	/// <summary>
	/// Class for holding the snapin's about attributes, including the Guid associated with it.
	/// </summary>
	internal class SnapinAboutRegistration
	{
		public string				fGUID;
		public AboutSnapinAttribute fAboutAttrib;
	}

	/// <summary>
	/// Snapin registration logic.  This will actually iterate through all the types
	/// in the assembly and decide whether it should be registered or not.
	/// </summary>
	internal class SnapReg
	{
		private ArrayList	fSnapinRegInfos = new ArrayList();
		private ArrayList	fSnapinExRegs = new ArrayList();
		private Hashtable 	fSnapinAboutRegistrations =	new Hashtable();

		public void UnRegister( Assembly asm )
		{
			foreach( Type t in asm.GetTypes() )
			{
				// Only look for visible company types in the type table that has been imported
				// to com.
				if ( System.Runtime.InteropServices.Marshal.IsTypeVisibleFromCom(t)
					&& t.IsClass )
				{
					// lets only look at public class
					if ( t.IsPublic || t.IsNestedPublic )
					{
						// we just want to grab a list of all the attribute
						// declarations it uses
						if ( !t.IsImport )
							FindAttributes( t );
					}
				}
			}
			PrepareAttribute();
			// Now all registration data are saved internally in this
			// class, we will perform the actual registration now.
			UnRegister();
		}
		/// <summary>
		/// Only COM-visible classes that are public or nested public, and not ComImport, are
		/// scanned. PrepareAttribute throws before any registry write, so an assembly with
		/// incomplete attributes writes nothing. Assemblies handled earlier in the same loop stay
		/// registered.
		/// </summary>
		public void Register( Assembly asm )
		{
			foreach( Type t in asm.GetTypes() )
			{
				// Only look for visible company types in the type table that has been imported
				// to com.
				if ( System.Runtime.InteropServices.Marshal.IsTypeVisibleFromCom(t)
					&& t.IsClass )
				{
					// lets only look at public class
					if ( t.IsPublic || t.IsNestedPublic )
					{
						// we just want to grab a list of all the attribute
						// declarations it uses
						if ( !t.IsImport )
							FindAttributes( t );
					}
				}
			}
			PrepareAttribute();
			// Now all registration data are saved internally in this
			// class, we will perform the actual registration now.
			Register();
		}


		private void FindAttributes( Type t )
		{
			
			// The key is the type's COM class id, in braces and upper case. The same string is
			// used for every attribute found on this type.
			String guid = "{";
			
			guid += System.Runtime.InteropServices.Marshal.GenerateGuidForType(t).ToString().ToUpper()  + "}";

			// retrieve all the custom attributes for the type and iterate through
			// them and search for SnapinAttribute, SnapinTypeAttribute and AboutSnapinAttribute.
			Object[] attrs = t.GetCustomAttributes(typeof(SnapinAttribute), true);			
			if ( attrs.Length > 0 )
			{
				foreach( SnapinAttribute attr in attrs )
				{	
					SnapinRegInfo regInfo = new SnapinRegInfo();
					regInfo.fAttrib = attr;
					// lets take this opportunity to generate the Class ID from
					// the SnapinType
					regInfo.fGUID = guid.ToUpper();
					regInfo.fSnapinType = t;
					// add the attribute here.
					fSnapinRegInfos.Add(regInfo);
				}
			}

			// Several SnapinTypeAttributes may sit on one class. Each becomes its own entry, and
			// all are merged under the same snapin key.
			attrs = t.GetCustomAttributes(typeof(SnapinTypeAttribute), true);
			if ( attrs.Length > 0 )
			{
				foreach( SnapinTypeAttribute attr in attrs )
				{
					SnapinExRegInfo	regEx = new SnapinExRegInfo();
					regEx.fExAttrib = attr;
					regEx.fGUID = guid.ToUpper();
					regEx.fSnapinType = t;
					fSnapinExRegs.Add( regEx );
				}
			}


			// Only the first AboutSnapinAttribute counts. It is keyed by the string form of
			// attr.SnapinType, and PrepareAttribute looks it up with the snapin type's ToString().
			// Hashtable.Add throws ArgumentException if two about classes name the same snapin.
			attrs = t.GetCustomAttributes(typeof(AboutSnapinAttribute), true);
			if ( attrs.Length > 0 )
			{
				AboutSnapinAttribute attr = attrs[0] as AboutSnapinAttribute;
				if ( attr != null )
				{
					SnapinAboutRegistration	regAbout = new SnapinAboutRegistration();
					regAbout.fAboutAttrib = attr;
					regAbout.fGUID = guid.ToUpper();
					fSnapinAboutRegistrations.Add( attr.SnapinType.ToString(), regAbout );
				}
			}


		}

		/// <summary>
		/// Every snapin needs an about registration and at least one SnapinTypeAttribute on the
		/// same type. Without them this throws ApplicationException, so the registry is never
		/// touched with partial data.
		/// </summary>
		private void PrepareAttribute()
		{
			// Now we need to resolve the integrity of the snapin registration process.
			// we need to make sure there is an associated SnapinTypeAttribute to regsiter
			// the snapinextensions.
			foreach( SnapinRegInfo	regInfo in fSnapinRegInfos )
			{
				SnapinAboutRegistration regAbout = fSnapinAboutRegistrations[regInfo.fSnapinType.ToString()] as SnapinAboutRegistration;
				
				if ( regAbout == null )
				{
					throw new ApplicationException("Failed to locate a Snapin About object for the snapin: " + regInfo.fSnapinType.ToString() );
				}
				regInfo.fAboutReg = regAbout;
				
				if ( regInfo.fExReg != null )
				{
					foreach( SnapinExRegInfo exInfo in fSnapinExRegs )
					{
						// Matches by both GUID and type, so extension info is attached only to the
						// class that declared it.
						if ( regInfo.fGUID == exInfo.fGUID &&
							regInfo.fSnapinType.Equals(exInfo.fSnapinType) )
						{
							regInfo.fExReg.Add(exInfo);
						}
					}
				}

				if ( regInfo.fExReg == null || regInfo.fExReg.Count <= 0)
				{
					throw new ApplicationException("Missing the snapin extension information for the snapin: " + regInfo.fSnapinType.ToString() );
				}
			}
		}

		/// <summary>
		/// Writes need write access to HKLM. Each snapin key is named by its class id and holds
		/// "NameString" and "About"; "About" holds the class id of the about class.
		/// </summary>
		private void Register()
		{
			foreach( SnapinRegInfo regInfo in fSnapinRegInfos )
			{
				// Reference: MMC spec appendix A.
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MMC\\Snapins", true );
				key = key.CreateSubKey(regInfo.fGUID);

				// Setup the name string of the snapin.
				key.SetValue("NameString", regInfo.fAttrib.Namestring);
				// Setup the about guid, which will point to another class which implements
				// the ISnapinAbout interface.
				key.SetValue("About", regInfo.fAboutReg.fGUID);

				if ( regInfo.fAttrib.StandAlone )
				{
					// Setup the stand alone settings
					key.CreateSubKey("StandAlone");
				}

				foreach( SnapinExRegInfo regExInfo in regInfo.fExReg )
				{
					// Create the nodetypes extension key.
					if ( regExInfo.fExAttrib.UsedNodesGuid.Length > 0 )
					{
						// CreateSubKey opens an existing key, so node types from several
						// SnapinTypeAttributes land under one "NodeTypes" key. Each node type is
						// an empty subkey in "B" format, for example {0A1B2C3D-...}.
						Microsoft.Win32.RegistryKey nt = key.CreateSubKey("NodeTypes");
					
						
						foreach( Guid id in regExInfo.fExAttrib.UsedNodesGuid )
						{
							string nodeGuid = id.ToString("B").ToUpper();
							nt.CreateSubKey(nodeGuid);
						}

					}
					// Get the Extended Nodetypes Extension key
					if( regExInfo.fExAttrib.ExtendedNodesGuid.Length > 0 )
					{
						// Result: NodeTypes\{node}\Extensions\{Type} gets a value named by this
						// snapin's class id.
						Microsoft.Win32.RegistryKey exnt = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MMC\\NodeTypes" ,true );
						foreach( Guid id in regExInfo.fExAttrib.ExtendedNodesGuid )
						{
							string exnodeGuid = id.ToString("B").ToUpper();
							//create the key and extension manually
							Microsoft.Win32.RegistryKey exnodeKey =	exnt.CreateSubKey(exnodeGuid);
							Microsoft.Win32.RegistryKey exnodeExKey = exnodeKey.CreateSubKey("Extensions");
							Microsoft.Win32.RegistryKey exnodeExConttypeKey = exnodeExKey.CreateSubKey(regExInfo.fExAttrib.Type);
							exnodeExConttypeKey.SetValue(regInfo.fGUID,  Branding.Resources.DirectControl);
						}
					}
				}
			}
						
			
		}
		/// <summary>
		/// Removes the snapin key tree. For extended nodes, only this snapin's value is removed,
		/// and the emptied keys are then pruned.
		/// </summary>
		private void UnRegister()
		{
			foreach( SnapinRegInfo regInfo in fSnapinRegInfos )
			{
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MMC\\Snapins", true );
				// Skipping a missing key lets unregistering run twice without throwing.
				if ( key != null  && key.OpenSubKey(regInfo.fGUID) != null )
					key.DeleteSubKeyTree(regInfo.fGUID);
			
				foreach ( SnapinExRegInfo regExInfo in regInfo.fExReg )
				{
				

					// delete/remove the Extended Nodetypes Extension key
					if( regExInfo.fExAttrib.ExtendedNodesGuid.Length > 0 )
					{
						Microsoft.Win32.RegistryKey exnt = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MMC\\NodeTypes" ,true );
						foreach( Guid id in regExInfo.fExAttrib.ExtendedNodesGuid )
						{
							Microsoft.Win32.RegistryKey exnodeKey = null, exnodeExKey = null, exnodeExContKey = null;
							string exnodeGuid = id.ToString("B").ToUpper();
							//delete the key and extension manually
							if ( exnt != null )
								exnodeKey =	exnt.OpenSubKey(exnodeGuid, true);
							if ( exnodeKey != null )
								exnodeExKey = exnodeKey.OpenSubKey("Extensions", true);
							if ( exnodeExKey != null )
								exnodeExContKey = exnodeExKey.OpenSubKey(regExInfo.fExAttrib.Type, true);
							if ( exnodeExContKey != null )
							{
								// Passing false means a value that is already gone does not throw.
								exnodeExContKey.DeleteValue(regExInfo.fGUID, false);
								try
								{
									// Keys are deleted innermost first, because DeleteSubKey
									// refuses a key with subkeys. That case throws
									// InvalidOperationException, which is swallowed, so a node
									// still holding other extension types keeps its keys.
									if (exnodeExContKey.ValueCount == 0)
									{
										exnodeExKey.DeleteSubKey( regExInfo.fExAttrib.Type);
										exnodeKey.DeleteSubKey("Extensions");
										exnt.DeleteSubKey(exnodeGuid);
									}
								}
								catch (InvalidOperationException)
								{
								}
							}
						}
					}
				}
			}
		}
	}
}
