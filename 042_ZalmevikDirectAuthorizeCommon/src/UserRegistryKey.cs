/*
 * Opens a user's registry hive for read-write access by SID, either the per-user Software\Classes
 * part or the whole user hive. It first tries the key already present under HKEY_USERS, and if
 * that fails it falls back to the hive file on disk, opened through a loader while backup and
 * restore privileges are held. Key exposes whichever attempt succeeded, and Dispose releases them.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    public class UserRegistryKey:IDisposable
    {
        private RegistryKey m_normalKey;
        private RegistryPrivilegeElevation m_elevatedScope;
        private RegistryHiveLoader m_loader;

        private bool m_disposed = false;
        /// <summary>
        /// Null when both the direct open and the file fallback failed, so callers must check it.
        /// </summary>
        public RegistryKey Key
        {
            get
            {
                if (m_normalKey == null)
                {
                    if (m_loader == null)
                        return null;
                    return m_loader.Key;
                }
                else
                    return m_normalKey;
            }
        }

        ~UserRegistryKey()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed resources are released only when disposing is true: the key, then the loader,
        /// then the privilege scope, so privileges stay held while the loader is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            if (disposing)
            {
                if (null != m_normalKey)
                {
                    m_normalKey.Dispose();
                    m_normalKey = null;
                }
                if (null != m_loader)
                {
                    m_loader.Dispose();
                    m_loader = null;
                }
                if (null != m_elevatedScope)
                {
                    m_elevatedScope.Dispose();
                    m_elevatedScope = null;
                }
            }
            m_disposed = true;
        }

        public UserRegistryKey(string sid, bool isClass = false)
        {
            Init(sid, isClass);
        }

        private void Init(string sid,bool isClass)
        {
            try
            {
                // With isClass true, SID "X" becomes "X\Software\Classes"; otherwise it is just
                // "X".
                var subKey = isClass ? $"{sid}\\Software\\Classes" : sid;
                // A null result and any exception both fall through to the file-based attempt
                // below.
                m_normalKey = Registry.Users.OpenSubKey(subKey,true);
                if (m_normalKey != null)
                    return;
            }
            catch (Exception)
            {
                // ignored
            }

            //Load the registry from file
            try
            {
                var hivePath = isClass ? UserProfile.GetClassHivePathFromSid(sid) : UserProfile.GetNormalHivePathFromSid(sid);

                // An empty or missing path leaves Key null without logging.
                if (string.IsNullOrEmpty(hivePath) || !File.Exists(hivePath))
                    return;

                // Kept in a field so the privileges outlive this method and cover the loader's
                // lifetime.
                m_elevatedScope = new RegistryPrivilegeElevation(RegistryPrivilegeElevation.Permission.Restore |
                                                                 RegistryPrivilegeElevation.Permission.Backup);
                // The "_Class" suffix keeps the classes hive's subkey name distinct from the user
                // hive's.
                var subKey = isClass ? $"{sid}_Class" : sid;
                m_loader = new RegistryHiveLoader(hivePath, RegistryHive.Users, subKey);
            }
            catch (Exception e)
            {
                // Any failure is logged and the object still constructs, possibly with Key null.
                Cfw.Log.Warning("Cannot open the user registry file :{0}",e);
            }
        }
    }
}
