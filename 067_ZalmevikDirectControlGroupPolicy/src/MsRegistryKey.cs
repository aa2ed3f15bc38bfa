/*
 * Adapts the framework's Microsoft.Win32.RegistryKey to the abstract RegistryKey contract. Each
 * member forwards to the wrapped m_regKey and then calls GC.KeepAlive on the wrapper, so the
 * wrapper stays reachable until the inner call has returned. Subkeys that are opened or created
 * are wrapped again with the parent's RegistryType, so the hive tag carries down the tree.
 * Disposal goes through the base Dispose, which calls DisposeManaged once to close the inner key.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    using System;
    using Microsoft.Win32;
    using System.Security.AccessControl;
    using Microsoft.Win32.SafeHandles;

    class MsRegistryKey : RegistryKey
    {
        /// <summary>
        /// The SafeRegistryHandle is created with ownsHandle true, so closing this key also
        /// releases hKey. The caller must not close that handle separately.
        /// </summary>
        public MsRegistryKey(IntPtr hKey, RegistryType regType)
        {
            this.m_regType = regType;
            SafeRegistryHandle sfHandle = new SafeRegistryHandle(hKey,true);
            this.m_regKey = Microsoft.Win32.RegistryKey.FromHandle(sfHandle);
        }

        /// <summary>
        /// Used for keys returned by OpenSubKey and CreateSubKey. It takes over an already opened
        /// framework key, which DisposeManaged later closes.
        /// </summary>
        private MsRegistryKey(Microsoft.Win32.RegistryKey regKey, RegistryType regType)
        {
            this.m_regType = regType;
            this.m_regKey = regKey;
        }

        public override string Name
        {
            get 
            {
                // Only leading backslashes are removed, so \Software\X is returned as Software\X
                // and inner separators stay.
                string name = this.m_regKey.Name.TrimStart(new char[1]{'\\'});
                GC.KeepAlive(this);
                return name;
            }
        }

        public override RegistryType RegType
        {
            get {return this.m_regType;}
        }

        public override int SubKeyCount
        {
            get 
            {
                int count =  this.m_regKey.SubKeyCount;
                GC.KeepAlive(this);
                return count;
            }
        }

        public override int ValueCount
        {
            get 
            {
                int count =  this.m_regKey.ValueCount;
                GC.KeepAlive(this);
                return count;
            }
        }

        public override RegistryKey OpenSubKey(string name)
        {
            Microsoft.Win32.RegistryKey subKey = this.m_regKey.OpenSubKey(name);
            GC.KeepAlive(this);
            // A missing subkey yields null instead of a wrapper, so callers must check the result
            // before using it.
            if (subKey == null)
                return null;
            return new MsRegistryKey(subKey, this.m_regType);
        }

        public override RegistryKey OpenSubKey(string name, bool writable)
        {
            Microsoft.Win32.RegistryKey subKey = this.m_regKey.OpenSubKey(name, writable);
            GC.KeepAlive(this);
            if (subKey == null)
                return null;
            return new MsRegistryKey(subKey, this.m_regType);
        }

        public override RegistryKey CreateSubKey(string name)
        {
            // The new key is wrapped without a null check and inherits this key's RegistryType.
            Microsoft.Win32.RegistryKey subKey = this.m_regKey.CreateSubKey(name);
            GC.KeepAlive(this);
            return new MsRegistryKey(subKey, this.m_regType);
        }

        public override void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            this.m_regKey.DeleteSubKey(subkey,throwOnMissingSubKey);
            GC.KeepAlive(this);
        }

        public override void DeleteSubKeyTree(string name)
        {
            this.m_regKey.DeleteSubKeyTree(name);
            GC.KeepAlive(this);
        }

        public override string[] GetSubKeyNames()
        {
            string[] names = this.m_regKey.GetSubKeyNames();
            GC.KeepAlive(this);
            return names;
        }

        public override string[] GetValueNames()
        {
            string[] names = this.m_regKey.GetValueNames();
            GC.KeepAlive(this);
            return names;
        }

        public override void SetValue(string name, object val)
        {
            this.m_regKey.SetValue(name, val);
            GC.KeepAlive(this);
        }

        public override void SetValue(string name, object val, RegistryValueKind valueKind)
        {
            this.m_regKey.SetValue(name, val, valueKind);
            GC.KeepAlive(this);
        }

        public override object GetValue(string name)
        {
            object val = this.m_regKey.GetValue(name);
            GC.KeepAlive(this);
            return val;
        }

        public override object GetValue(string name, object defaultValue)
        {
            object val = this.m_regKey.GetValue(name, defaultValue);
            GC.KeepAlive(this);
            return val;
        }

        public override object GetValue(string name, object defaultValue, RegistryValueOptions valueOptions)
        {
            object val = this.m_regKey.GetValue(name, defaultValue, valueOptions);
            GC.KeepAlive(this);
            return val;
        }
            
        public override RegistryValueKind GetValueKind(string name)
        {
            RegistryValueKind val = this.m_regKey.GetValueKind(name);
            GC.KeepAlive(this);
            return val;
        }
      
        public override void DeleteValue(string name)
        {
            // Forwards with throwOnMissingValue false, so deleting a value that does not exist is
            // ignored.
            this.DeleteValue(name, false);
            GC.KeepAlive(this);
        }

        public override void DeleteValue(string name, bool throwOnMissingValue)
        {
            this.m_regKey.DeleteValue(name, throwOnMissingValue);
            GC.KeepAlive(this);
        }

        protected override void DisposeManaged()
        {
            // Closing the inner key also releases a native handle that was passed to the public
            // constructor, because that handle was wrapped as owned.
            this.m_regKey.Close();
            GC.SuppressFinalize(this);
        }

        private Microsoft.Win32.RegistryKey m_regKey;
        private RegistryType m_regType;

        private Type m_type = Type.GetType("Microsoft.Win32.RegistryKey");


    }

}
