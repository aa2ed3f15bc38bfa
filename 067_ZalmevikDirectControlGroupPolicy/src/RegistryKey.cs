/*
 * Abstract registry key contract that policies read and write through, mirroring the framework
 * key's members plus a RegType hive tag. Subclasses supply the storage and release it in
 * DisposeManaged.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    using System;
    using Microsoft.Win32;
    
    public abstract class RegistryKey : IDisposable
    {
        /// <summary>
        /// Set after the first Dispose call and guards against running DisposeManaged twice.
        /// </summary>
        private bool m_disposed;

        public abstract string Name { get;}
        public abstract RegistryType RegType { get;}
        public abstract int SubKeyCount { get;}
        public abstract int ValueCount { get;}
        
        public abstract RegistryKey OpenSubKey(string name);
        public abstract RegistryKey OpenSubKey(string name, bool writable);
        public abstract RegistryKey CreateSubKey(string name);
        public abstract void DeleteSubKey(string subkey, bool throwOnMissingSubKey );
        public abstract void DeleteSubKeyTree(string name);

        public abstract string[] GetSubKeyNames();
        public abstract string[] GetValueNames();

        public abstract void SetValue(string name, object val);
        public abstract void SetValue(string name, object val, RegistryValueKind valueKind);

        public abstract object GetValue(string name);
        public abstract object GetValue(string name, object defaultValue);
        public abstract object GetValue(string name, object defaultValue, RegistryValueOptions valueOptions);

        public abstract RegistryValueKind GetValueKind(string name);

        public abstract void DeleteValue(string name);
        public abstract void DeleteValue(string name, bool throwOnMissingValue);

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only Dispose calls this, always with true, so a repeated Dispose does nothing after the
        /// first call has run DisposeManaged.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    this.DisposeManaged();
                }
            }
            this.m_disposed = true;
        }

        /// <summary>
        /// Implementations release their underlying key here, and it runs at most once per
        /// instance.
        /// </summary>
        protected abstract void DisposeManaged();
    }
}
