using System;
using Reflect = System.Reflection;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Wraps a framework RegistryKey. Each call is followed by GC.KeepAlive so that the wrapper
    /// stays reachable until the underlying call has returned.
    /// </summary>
    public sealed class RegistryKey : IDisposable
    {
        private Microsoft.Win32.RegistryKey m_regKey;
        private bool m_disposed;
        static Type RegistryType = Type.GetType("Microsoft.Win32.RegistryKey");

        public RegistryKey(IntPtr hKey)
        {
            // Builds the wrapper from a raw HKEY through non-public constructors. The handle is
            // owned by the new key and is closed with it, and the code depends on those internal
            // constructor signatures being present.
            Type SafeRegistryHandleType = Type.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            Reflect.ConstructorInfo SafeRegistryHandleConstructor = SafeRegistryHandleType.GetConstructor(
                Reflect.BindingFlags.NonPublic | Reflect.BindingFlags.Instance,
                null, new Type[] { typeof(IntPtr), typeof(bool) }, null);
            object SafeRegistryHandle = SafeRegistryHandleConstructor.Invoke(new object[] { hKey, true });

            Reflect.ConstructorInfo RegistryConstructor = RegistryType.GetConstructor(
                 Reflect.BindingFlags.Instance | Reflect.BindingFlags.NonPublic,
                null, new Type[] { SafeRegistryHandleType, typeof(bool) }, null);
            m_regKey = RegistryConstructor.Invoke(new object[] { SafeRegistryHandle, true }) as Microsoft.Win32.RegistryKey;
        }

        public RegistryKey(Microsoft.Win32.RegistryKey regKey)
        {
            m_regKey = regKey;
        }

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            Microsoft.Win32.RegistryKey subKey = m_regKey.OpenSubKey(name, writable);
            RegistryKey retSubKey = null;

            if (subKey != null)
            {
                // following GC.KeepAlive may be unnecessary because of other
                // sideeffects. We do it anyway, just to make sure RegistryKey 
                // is not garbage collected and finalized (Close() is invoked in Finalizer)
                GC.KeepAlive(this);
                retSubKey = new RegistryKey(subKey);
            }
            return retSubKey;
        }

        public RegistryKey CreateSubKey(string name)
        {
            Microsoft.Win32.RegistryKey subKey = m_regKey.CreateSubKey(name);
            RegistryKey retSubKey = null;

            if (subKey != null)
            {
                // following GC.KeepAlive may be unnecessary because of other
                // sideeffects. We do it anyway, just to make sure RegistryKey 
                // is not garbage collected and finalized (Close() is invoked in Finalizer)
                GC.KeepAlive(this);
                retSubKey = new RegistryKey(subKey);
            }
            return retSubKey;
        }

        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            m_regKey.DeleteSubKey(subkey, throwOnMissingSubKey);
            GC.KeepAlive(this);
        }

        public void DeleteSubKeyTree(string name)
        {
            m_regKey.DeleteSubKeyTree(name);
            GC.KeepAlive(this);
        }

        public string[] GetSubKeyNames()
        {
            string[] subKeyNames = this.m_regKey.GetSubKeyNames();
            GC.KeepAlive(this);
            return subKeyNames;
        }

        public int SubKeyCount
        {
            get
            {
                int subKeyCount = m_regKey.SubKeyCount;
                GC.KeepAlive(this);
                return subKeyCount;
            }
        }

        public string[] GetValueNames()
        {
            string[] valueNames = this.m_regKey.GetValueNames();
            GC.KeepAlive(this);
            return valueNames;
        }

        public int ValueCount
        {
            get
            {
                int valueCount = m_regKey.ValueCount;
                GC.KeepAlive(this);
                return valueCount;
            }
        }

        public void SetValue(string name, object val)
        {
            this.m_regKey.SetValue(name, val);
            GC.KeepAlive(this);
        }


        public void SetValue(string name, object val, RegistryValueKind valueKind)
        {
            this.m_regKey.SetValue(name, val, valueKind);
            GC.KeepAlive(this);
        }


        public object GetValue(string name)
        {
            object retObject;
            retObject = this.m_regKey.GetValue(name);
            GC.KeepAlive(this);
            return retObject;
        }

        public object GetValue(string name, object defaultValue)
        {
            object retObject;
            retObject = this.m_regKey.GetValue(name, defaultValue);
            GC.KeepAlive(this);
            return retObject;
        }

        public object GetValue(string name, object defaultValue, RegistryValueOptions valueOptions)
        {
            object retObject;
            retObject = this.m_regKey.GetValue(name, defaultValue, valueOptions);
            GC.KeepAlive(this);
            return retObject;
        }


        public void DeleteValue(string name)
        {
            // The one-argument overload does not throw when the value is missing.
            DeleteValue(name, false);
            GC.KeepAlive(this);
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            this.m_regKey.DeleteValue(name, throwOnMissingValue);
            GC.KeepAlive(this);
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Only an explicit Dispose closes the key. Because there is no finalizer here,
                    // a wrapper that is never disposed leaves closing to the inner key's own
                    // handle.
                    m_regKey.Close();
                }
            }
            m_disposed = true;
        }
    }
}
