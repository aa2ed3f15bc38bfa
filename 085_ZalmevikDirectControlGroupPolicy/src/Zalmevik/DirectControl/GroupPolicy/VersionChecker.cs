/*
 * Finds built-in group policy template files under a policy root, either "adm" files in its Adm
 * folder or "xml" files in its CAdm folder, and tells whether they are out of date or deprecated.
 * Reading IsUpgradeNeeded checks each valid template's embedded version against CURRENT_VERSION
 * and records the expired base names. Reading IsDeprecateTemplateExist records each deprecated
 * template that exists. The two Remove methods delete only what those properties recorded, so the
 * matching property must be read first or nothing is removed. Versions come from a marker line in
 * ADM files or a schema-validated attribute in XML files, and are parsed from "$CgpVersion" plus
 * an integer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalmevik.DirectControl.Util;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Runtime.Serialization;

namespace Zalmevik.DirectControl.GroupPolicy
{
    public class VersionChecker
    {
        /// <summary>
        /// Raised by ParseVersion when a version string is present but is not "$CgpVersion"
        /// followed by an integer; CheckOldVersion treats it as an expired template.
        /// </summary>
        [Serializable]
        public class VersionStrValidationException : ApplicationException
        {
            public VersionStrValidationException()
            {
            }
            public VersionStrValidationException(string message) : base(message)
            {
            }
            public VersionStrValidationException(string message, Exception inner) : base(message, inner)
            {
            }
            protected VersionStrValidationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
            {
            }
        }

        private string m_gpoRootPath; // policy root directory
        private string m_templateFolder; // relative path of template folder to root directory
        private string m_extension; //extension of file 
        /// <summary>
        /// Holds the base names, without extension, that IsDeprecateTemplateExist found on disk,
        /// each recorded once; RemoveDeprecatedTemplates deletes these.
        /// </summary>
        private List<string> m_detectedDeprecatedTemplates;
        /// <summary>
        /// Holds the base names, without extension, that IsUpgradeNeeded found older than
        /// CURRENT_VERSION or carrying a malformed version string; RemoveExpiredTemplates deletes
        /// these.
        /// </summary>
        private List<string> m_expiredFile;

        /// <summary>
        /// These are base names only; GetShareFullFilename appends the checker's extension, so one
        /// list covers both the ADM and XML folders.
        /// </summary>
        private static readonly string[] m_deprecatedTemplates =
            { "zalmevikdc", "crontabentries", "enforcescreenlocking", 
              "ssh", "runcommand", "linuxfirewallconfig", "macsettings" };

        private static readonly string[] m_validTemplates = 
            {"zalmevik_linux_settings", "zalmevik_unix_settings",
            "zalmevik_mac_settings", "zalmevikdc_settings"};

        private const string EXT_ADM = "adm";
        private const string EXT_CADM = "xml";
        private const string SHARE_ADM_DIRECTORY = "Adm";
        private const string SHARE_CADM_DIRECTORY = "CAdm";

        // "$CgpVersion" plus integer version
        private const string PREFIX_VERSION_STRING = "$CgpVersion";
        /// <summary>
        /// A template whose parsed version is below this value counts as expired; a file with no
        /// version string parses as 0 and so is expired.
        /// </summary>
        internal const int CURRENT_VERSION = 1;
        private const string CURRENT_VERSION_STRING = "$CgpVersion";

        // cadm
        private const string CADM_GP_NODE = "zalmevikgp";
        private const string CADM_ATTRIBUTE_VERSION = "version";

        // adm
        private const string ADM_VERSION_PATTERN = ";;; version: ";

        /// <summary>
        /// A root "R" gives templates such as "R\Adm\ssh.adm"; the CAdm checker below would look
        /// for "R\CAdm\ssh.xml" instead.
        /// </summary>
        public static VersionChecker GetAdmChecker(string gpoRootPath)
        {
            return new VersionChecker(gpoRootPath, SHARE_ADM_DIRECTORY, EXT_ADM);
        }

        public static VersionChecker GetCAdmChecker(string gpoRootPath)
        {
            return new VersionChecker(gpoRootPath, SHARE_CADM_DIRECTORY, EXT_CADM);
        }

        internal VersionChecker(string gpoRootPath, string sharePath, string extension)
        {
            m_gpoRootPath = gpoRootPath;
            m_templateFolder = sharePath;
            m_extension = extension;
            m_detectedDeprecatedTemplates = new List<string>();
            m_expiredFile = new List<string>();
        }
        /// <summary>
        /// Guards the public properties and methods that touch files: both the combined template
        /// folder and the extension must be non-empty before any file is touched.
        /// </summary>
        private void CheckInitialized()
        {
            if (string.IsNullOrEmpty(TemplatePath))
            {
                throw new ApplicationException("GPO Root path is null. GPO VersionChecker is not initialized propertly.");
            }
            if (string.IsNullOrEmpty(Extension))
            {
                throw new ApplicationException("Extension is null. GPO VersionChecker is not initialized propertly.");
            }
        }
        public string TemplatePath { get { return Path.Combine(m_gpoRootPath, m_templateFolder); } }

        protected internal virtual string Extension
        {
            get { return m_extension;}
        }
        public string[] DeprecatedTemplates
        {
            get { return m_detectedDeprecatedTemplates.ToArray(); }
        }
        public string[] ExpiredTemplates
        {
            get { return m_expiredFile.ToArray(); }
        }
        /// <summary>
        /// Uses |= rather than returning at the first hit, so every valid template is checked and
        /// each expired one lands in m_expiredFile. File errors other than the two handled in
        /// CheckOldVersion propagate from this getter.
        /// </summary>
        public bool IsUpgradeNeeded
        {
            get{
                CheckInitialized();
                bool result = false;
                foreach (string validFilenameWoExt in m_validTemplates)
                {
                    result |= CheckOldVersion(validFilenameWoExt);
                }
                return result;
            }
        }
        /// <summary>
        /// Also uses |=, so all seven deprecated names are probed and each existing one is recorded
        /// for RemoveDeprecatedTemplates.
        /// </summary>
        public bool IsDeprecateTemplateExist
        {
            get
            {
                CheckInitialized();
                bool result = false;
                foreach (string deprecatedFilenameWoExt in m_deprecatedTemplates)
                {
                    result |= CheckIfTemplateExist(deprecatedFilenameWoExt);
                }
                return result;
            }
        }
        /// <summary>
        /// Deletes only names recorded by an earlier read of IsDeprecateTemplateExist. File.Delete
        /// is silent for a missing file, but the first failing delete stops the loop and leaves
        /// later files in place. The more specific IOException subclasses must be caught before
        /// IOException itself, and unlisted exceptions such as UnauthorizedAccessException
        /// propagate unwrapped.
        /// </summary>
        public void RemoveDeprecatedTemplates()
        {
            CheckInitialized();
            try
            {
                foreach (string filenameWoExt in m_detectedDeprecatedTemplates)
                {
                    string fullfilename = GetShareFullFilename(filenameWoExt);
                    File.Delete(GetShareFullFilename(filenameWoExt));
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Trace.Error("Failed to remove deprecated GP templates", e);
                throw new ApplicationException("Failed to remove deprecated group policy templates", e);
            }
            catch (NotSupportedException e)
            {
                Trace.Error("Failed to remove deprecated GP templates", e);
                throw new ApplicationException("Failed to remove deprecated group policy templates", e);
            }
            catch (PathTooLongException e)
            {
                Trace.Error("Failed to remove deprecated GP templates", e);
                throw new ApplicationException("Failed to remove deprecated group policy templates", e);
            }
            catch (IOException e)
            {
                Trace.Error("Failed to remove deprecated GP templates", e);
                throw new ApplicationException("Failed to remove deprecated group policy templates", e);
            }
        }
        /// <summary>
        /// Follows the same deletion rules as RemoveDeprecatedTemplates, applied to the names
        /// recorded by an earlier read of IsUpgradeNeeded.
        /// </summary>
        public void RemoveExpiredTemplates()
        {
            CheckInitialized();
            try
            {
                foreach (string filenameWoExt in m_expiredFile)
                {
                    string fullfilename = GetShareFullFilename(filenameWoExt);
                    File.Delete(GetShareFullFilename(filenameWoExt));
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Trace.Error("Failed to remove expired GP templates", e);
                throw new ApplicationException("Failed to remove expired group policy templates", e);
            }
            catch (NotSupportedException e)
            {
                Trace.Error("Failed to remove expired GP templates", e);
                throw new ApplicationException("Failed to remove expired group policy templates", e);
            }
            catch (PathTooLongException e)
            {
                Trace.Error("Failed to remove expired GP templates", e);
                throw new ApplicationException("Failed to remove expired group policy templates", e);
            }
            catch (IOException e)
            {
                Trace.Error("Failed to remove expired GP templates", e);
                throw new ApplicationException("Failed to remove expired group policy templates", e);
            }
        }
        /// <summary>
        /// Matches the base name only, ignoring case and extension, against both valid and
        /// deprecated lists. "ZALMEVIK_MAC_SETTINGS.adm" and "ssh.xml" both count as built-in.
        /// </summary>
        public static bool IsBuiltinTemplate(string filename) {
            bool result = false;
            // Only the name part of the last path segment matters, so a full path such as
            // "x\Adm\ssh.adm" also matches.
            String nameWoExt = System.IO.Path.GetFileNameWithoutExtension(filename);
            List<string> allBuiltinTemplate = new List<string>();
            allBuiltinTemplate.AddRange(m_validTemplates);
            allBuiltinTemplate.AddRange(m_deprecatedTemplates);
            foreach (string item in allBuiltinTemplate)
            {
                if (item.Equals(nameWoExt, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Records the name in m_detectedDeprecatedTemplates when the file exists; the Contains
        /// check keeps repeated property reads from adding duplicates.
        /// </summary>
        private bool CheckIfTemplateExist(string filenameWoExt)
        {
            System.String fullfilename = GetShareFullFilename(filenameWoExt);
            bool result = File.Exists(fullfilename);
            if (result)
            {
                if (false == m_detectedDeprecatedTemplates.Contains(filenameWoExt))
                {
                    m_detectedDeprecatedTemplates.Add(filenameWoExt);
                }
            }
            return result;
        }
        private string GetShareFullFilename(string nameWoExtension)
        {
            // For example, "ssh" with extension "adm" becomes "ssh.adm" inside TemplatePath.
            string shareFilename = string.Format("{0}.{1}", nameWoExtension, Extension);
            return Path.Combine(TemplatePath, shareFilename);
        }
        /// <summary>
        /// Returns true, and records the name, when the file exists and its version is either below
        /// CURRENT_VERSION or malformed. A missing file, or an XML file whose schema validation
        /// throws XmlSchemaValidationException, returns false and is left alone.
        /// </summary>
        private bool CheckOldVersion(string filenameWoExt)
        {
            string sharefilename = GetShareFullFilename(filenameWoExt);
            bool result = false;
            if (File.Exists(sharefilename))
            {
                try
                {
                    result = LoadVersionFromFile(sharefilename) < CURRENT_VERSION;
                }
                catch (XmlSchemaValidationException e)
                {
                    Trace.Warning("Unsupported Cadm schema", e);
                    result = false;
                }
                catch (VersionStrValidationException e)
                {
                    Trace.Warning("Unsupported version string", e);
                    result = true;
                }

                if (result && !m_expiredFile.Contains(filenameWoExt))
                {
                    m_expiredFile.Add(filenameWoExt);
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the reader by extension; an extension other than "adm" or "xml" yields an empty
        /// string and so version 0. The method is virtual so derived checkers can supply versions
        /// another way.
        /// </summary>
        protected virtual int LoadVersionFromFile(string fullname)
        {
            string strVersion = (Extension == EXT_ADM ? LoadVersionFromAdmFile(fullname) :
                                Extension == EXT_CADM ? LoadVersionFromCadmFile(fullname) : string.Empty);
            return ParseVersion(fullname, strVersion);
        }

        /// <summary>
        /// Empty or null gives 0, "$CgpVersion1" gives 1, and TryParse also accepts a sign, so
        /// "$CgpVersion-1" gives -1 and counts as expired. A string with the prefix but no integer
        /// after it, such as "$CgpVersionX", throws VersionStrValidationException, and so does one
        /// without the prefix; the prefix match is case-sensitive.
        /// </summary>
        internal static int ParseVersion(string fullname, string strVersion)
        {
            int iVersion = -1;
            if (string.IsNullOrEmpty(strVersion))
            {
                //old version template file without version string
                Trace.Information("No version string found in file '{0}', assume it's version 0.", fullname);
                iVersion = 0;
            }
            else
            {
                if (strVersion.StartsWith(PREFIX_VERSION_STRING))
                {
                    if (!int.TryParse(strVersion.Substring(PREFIX_VERSION_STRING.Length), out iVersion))
                    {
                        Trace.Warning("Recognized version string '{0}' in '{1}'",
                            strVersion, fullname);
                        throw new VersionStrValidationException(string.Format("Unsupported template version: '{0}'", strVersion));
                    }
                }
                else
                {
                    Trace.Warning("Invalid version string '{0}' found in '{1}'.",
                        strVersion, fullname);
                    throw new VersionStrValidationException(string.Format("Unsupported template version: '{0}'", strVersion));
                }
            }
            return iVersion;
        }
        /// <summary>
        /// Validates the file against the schema embedded in this assembly while reading. Schema
        /// errors come out as the XmlSchemaValidationException thrown by ValidationCallBack. The
        /// result is the version attribute of the first "zalmevikgp" element, matched ignoring
        /// case, or empty if that element or its attribute is missing.
        /// </summary>
        internal static string LoadVersionFromCadmFile(string fullname)
        {
            Trace.Information("Start loading version string from {0}", fullname);
            string strVersion = string.Empty;

            // Read Schema from resource.
            XmlSchema schema = XmlSchema.Read(XmlReader.Create(
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectControl.GroupPolicy.UI.Schema.Schema.xsd")),
                new ValidationEventHandler(ValidationCallBack));

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.ValidationType = ValidationType.Schema;
            readerSettings.CloseInput = true;
            readerSettings.Schemas.Add(schema);

            // Set the called for handling validation errors and warnings.
            readerSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            // CloseInput is set, so closing the reader also closes fs, and the using block then
            // disposes an already closed stream.
            using (FileStream fs = File.OpenRead(fullname))
            {
                XmlReader reader = XmlReader.Create(fs, readerSettings);
                try
                {
                    // Validation runs as the reader advances, so schema errors are thrown from
                    // Read; content after the first matching element is never read or validated
                    // because of the break.
                    while(reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element
                            && string.Compare(reader.Name, CADM_GP_NODE, true) == 0)
                        {
                            // Without the attribute strVersion stays empty, and ParseVersion will
                            // report version 0.
                            if (!reader.MoveToAttribute(CADM_ATTRIBUTE_VERSION))
                            {
                                // should not be here.
                                break;
                            }
                            strVersion = reader.Value;
                            break;
                        }
                    }
                }
                finally
                {
                    reader.Close();
                    Trace.Information("Finished loading version string from {0}", fullname);
                }
            }
            return strVersion;
        }

        internal static string LoadVersionFromAdmFile(string fullname)
        {
            Trace.Information("Start loading version string from {0}", fullname);
            string strVersion = string.Empty;
            using (StreamReader sr = new StreamReader(fullname))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    // The match is case-sensitive and anchored at the start of a line: ";;;
                    // version: $CgpVersion1  " yields "$CgpVersion1" after Trim. Only the first
                    // such line counts, and a file without one yields an empty string.
                    if (line.StartsWith(ADM_VERSION_PATTERN))
                    {
                        strVersion = line.Substring(ADM_VERSION_PATTERN.Length).Trim();
                        Trace.Information("GPO Tempalte version: {0}", strVersion);
                        break;
                    }
                    line = sr.ReadLine();
                }
            }
            Trace.Information("Finished loading version string from {0}", fullname);
            return strVersion;
        }

        /// <summary>
        /// Warnings are only traced. Errors rethrow the event's exception, which aborts
        /// XmlSchema.Read or the validating reader's Read and propagates out of
        /// LoadVersionFromCadmFile.
        /// </summary>
        private static void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            Trace.Warning(string.Format("Schema validation failed: {0}", e.Message), e.Exception);
            if (e.Severity == XmlSeverityType.Error)
            {
                throw e.Exception;
            }
        }
    }
}
