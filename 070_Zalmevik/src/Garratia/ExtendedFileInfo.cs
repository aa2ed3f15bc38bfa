using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A file's version resource, its hash, signature, manifest execution level and drive facts
    /// </summary>
    public partial class ExtendedFileInfo
    {
        public enum HashAlgorithmType
        {
            MD5,
            SHA1,
            SHA256
        }

        private readonly FileVersionInfo m_versionInfo;

        private ExtendedFileInfo(FileVersionInfo versionInfo)
        {
            m_versionInfo = versionInfo;
        }

        public string CompanyName { get { return m_versionInfo.CompanyName; } }
        public string FileDescription { get { return m_versionInfo.FileDescription; } }
        public string ProductName { get { return m_versionInfo.ProductName; } }
        public string FileVersion { get { return m_versionInfo.FileVersion; } }
        public string ProductVersion { get { return m_versionInfo.ProductVersion; } }

        public static ExtendedFileInfo GetVersionInfo(string path)
        {
            return new ExtendedFileInfo(FileVersionInfo.GetVersionInfo(path));
        }

        /// <summary>
        /// The stream's hash as upper-case hex digits
        /// </summary>
        public static string GetHash(HashAlgorithmType type, Stream stream)
        {
            using (HashAlgorithm algorithm = type == HashAlgorithmType.MD5 ? MD5.Create()
                : type == HashAlgorithmType.SHA1 ? SHA1.Create() : SHA256.Create())
            {
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
            }
        }

        /// <summary>
        /// The certificate of the file's Authenticode signature
        /// </summary>
        public static X509Certificate2 GetFileSignature(string path)
        {
            return new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
        }

        /// <summary>
        /// The requestedExecutionLevel level of the manifest embedded in an exe (resource type 24),
        /// or null when it has none
        /// </summary>
        public static string GetExecutionLevelFromApplicationManifest(string path)
        {
            IntPtr module = LoadLibraryEx(path, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                IntPtr resource = FindResource(module, (IntPtr)1, (IntPtr)RT_MANIFEST);
                if (resource == IntPtr.Zero)
                    return null;
                int size = SizeofResource(module, resource);
                IntPtr data = LockResource(LoadResource(module, resource));
                byte[] bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, size);
                XmlDocument manifest = new XmlDocument();
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    manifest.Load(stream);
                }
                foreach (XmlElement element in manifest.GetElementsByTagName("*"))
                {
                    if (element.LocalName == "requestedExecutionLevel")
                        return element.GetAttribute("level");
                }
                return null;
            }
            finally
            {
                FreeLibrary(module);
            }
        }

        public static DriveType GetDriveType(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).DriveType;
        }

        public static uint GetDriveVolumeSerial(string path)
        {
            uint serial, maxComponentLength, flags;
            if (!GetVolumeInformation(Path.GetPathRoot(Path.GetFullPath(path)), null, 0, out serial, out maxComponentLength, out flags, null, 0))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            return serial;
        }

        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;
        private const int RT_MANIFEST = 24;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr FindResource(IntPtr module, IntPtr name, IntPtr type);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadResource(IntPtr module, IntPtr resource);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LockResource(IntPtr data);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int SizeofResource(IntPtr module, IntPtr resource);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetVolumeInformation(string rootPathName, System.Text.StringBuilder volumeName, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, System.Text.StringBuilder fileSystemName, int fileSystemNameSize);
    }
}
