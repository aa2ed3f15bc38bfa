/*
 * Reads a Group Policy RSOP XML report from a string and loads the registry settings of its
 * computer or user section into the base policy store during construction. Parse chooses the
 * section from the policy class, walks each extension data block that holds registry settings, and
 * passes each setting's key path, value name and string or numeric data to AddValue, which drops
 * entries that lack a name or data.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.IO;

namespace Zalmevik.Dravonex.Core.GP
{
    [DataContract(Name = "RegistryPolicy"), Serializable]
    public class XmlRsopRegistryPolicy : RegistryPolicy
    {
        private string m_rsopXml;

        public XmlRsopRegistryPolicy(string rsopXml, PolicyClass policyType) : base(policyType)
        {
            m_rsopXml = rsopXml;
            Parse();
        }

        /// <summary>
        /// Parse the XML.
        /// </summary>
        private void Parse()
        {
            var doc = XDocument.Load(new StringReader(m_rsopXml));
            var root = doc.Root;

            XNamespace rsopns = "http://www.microsoft.com/GroupPolicy/Rsop";
            XNamespace settingsns = "http://www.microsoft.com/GroupPolicy/Settings";
            XNamespace regns = "http://www.microsoft.com/GroupPolicy/Settings/Registry";

            XElement results;
            // Class is set by the base constructor before Parse runs, so the section choice
            // follows the constructor argument.
            if (Class == PolicyClass.Machine)
            {
                results = root.Element(rsopns + "ComputerResults");
            }
            else
            {
                // A report without the requested results section leaves results as null, and no
                // settings are read.
                results = root.Element(rsopns + "UserResults");
            }

            if (results == null)
            {
                return;
            }

            foreach (var eData in results.Descendants(rsopns + "ExtensionData"))
            {
                // Casting an element to string gives its concatenated text, so an extension whose
                // first RegistrySetting has no text is skipped entirely.
                if (!string.IsNullOrEmpty((string)eData.Element(settingsns + "Extension").Element(regns + "RegistrySetting")))
                {
                    foreach (var eRegSett in eData.Element(settingsns + "Extension").Descendants(regns + "RegistrySetting"))
                    {
                        var key = eRegSett.Element(regns + "KeyPath").Value; // KeyPath is mandatory and cannot be null (os auto)
                        string name = null;
                        string data = null;
                        // A setting without a Value element keeps name null, and AddValue then
                        // ignores it.
                        if (!string.IsNullOrEmpty((string)eRegSett.Element(regns + "Value")))
                        {
                            name = eRegSett.Element(regns + "Value").Element(regns + "Name").Value; // Value/Name is mandatory and cannot be null (os auto fetch)
                            // String data takes precedence; Number is used only when String is
                            // missing or empty, and data stays null when neither has text.
                            if (!string.IsNullOrEmpty((string)eRegSett.Element(regns + "Value").Element(regns + "String")))
                            {
                                data = eRegSett.Element(regns + "Value").Element(regns + "String").Value;
                            }
                            else if (!string.IsNullOrEmpty((string)eRegSett.Element(regns + "Value").Element(regns + "Number")))
                            {
                                data = eRegSett.Element(regns + "Value").Element(regns + "Number").Value;
                            }
                        }

                        AddValue(key, name, data);
                    }
                }
            }
        }
    }
}
