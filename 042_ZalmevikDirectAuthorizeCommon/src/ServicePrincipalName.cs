/*
 * Parses a service principal name string into its service class, host, port, service name and
 * realm, and rebuilds the string from those parts. The parsing constructor splits on '@' first,
 * then on '/', then on ':' within the host segment, so each separator is read only inside its own
 * piece. The properties also have public setters, so ToString and ToVerboseString work the same on
 * objects filled in by hand through the empty constructor.
 */
using System;
using System.Linq;
using System.Text;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    public class ServicePrincipalName
    {
        public String ServiceClass
        {
            get;
            set;
        }

        public String HostName
        {
            get;
            set;
        }

        public Int32 Port
        {
            get;
            set;
        }

        public String ServiceName
        {
            get;
            set;
        }

        public String Realm
        {
            get;
            set;
        }

        public ServicePrincipalName()
        {

        }

        /// <summary>
        /// Rejects more than one '@', more than two '/', and more than one ':' in the host segment;
        /// for example "HTTP/web01:8080/svc@CORP" yields ServiceClass HTTP, HostName web01, Port
        /// 8080, ServiceName svc and Realm CORP.
        /// </summary>
        public ServicePrincipalName(String servicePrincipalName)
        {
            if (String.IsNullOrEmpty(servicePrincipalName))
            {
                throw new ArgumentNullException("servicePrincipalName");
            }

            // split into name/realm@realm, Realm may not be specified.
            string[] strs = servicePrincipalName.Split(new char[] { '@' });
            if (strs.Length > 2)
            {
                throw new ArgumentException(SafeFormat.Format("Unexpected multiple '@' in spn '{0}", servicePrincipalName));
            }
            if (strs.Length == 2)
            {
                // A trailing '@' leaves Realm as an empty string, which ToString then drops.
                Realm = strs[1];
            }

            // split into hostName[:port][/instanceName][/serviceName]
            string[] hostAndPortAndServiceNames = strs[0].Split(new char[] { '/' });
            String hostAndPort;

            //  spn may be one of the following:
            //  - hostname
            //  - serviceclass/hostname
            //  - serviceclass/hostname/servicename
            //  - as above with port (:port) inserted after hostname

            if (hostAndPortAndServiceNames.Length == 1)
            {
                // With no '/', the whole text is host plus optional port, and ServiceClass stays
                // null.
                hostAndPort = hostAndPortAndServiceNames[0];
            }
            else if (hostAndPortAndServiceNames.Length == 2)
            {
                ServiceClass = hostAndPortAndServiceNames[0];
                hostAndPort = hostAndPortAndServiceNames[1];
            }
            else if (hostAndPortAndServiceNames.Length == 3)
            {
                ServiceClass = hostAndPortAndServiceNames[0];
                hostAndPort = hostAndPortAndServiceNames[1];
                ServiceName = hostAndPortAndServiceNames[2];
            }
            else
            {
                throw new Exception(SafeFormat.Format("Expected one or two '/' in spn '{0}'", servicePrincipalName));
            }

            // get host and port
            string[] hostAndPortStrs = hostAndPort.Split(new char[] { ':' });
            if (hostAndPortStrs.Length == 1)
            {
                HostName = hostAndPortStrs[0];
            }
            else if (hostAndPortStrs.Length == 2)
            {
                HostName = hostAndPortStrs[0];
                try
                {
                    // Only FormatException is wrapped; a number outside the Int32 range raises
                    // OverflowException directly, and negative values such as "-1" are accepted.
                    Port = Int32.Parse(hostAndPortStrs[1]);
                }
                catch (FormatException)
                {
                    throw new Exception(SafeFormat.Format("Port number of '{0}' is invalid in spn '{1}'",
                        hostAndPortStrs[1],
                        servicePrincipalName));

                }
            }
            else
            {
                throw new Exception(SafeFormat.Format("Unexpected multiple colons in '{0} in spn '{1}'", hostAndPort, servicePrincipalName));
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // ServiceClass is tested for null only, so the empty class from "/web01" still emits
            // the leading '/'.
            if (ServiceClass != null)
            {
                sb.Append(ServiceClass).Append('/');
            }
            if (HostName != null)
            {
                sb.Append(HostName);
            }
            // Port 0 is treated as unset, so "web01:0" parses but prints back as "web01".
            if (Port != 0)
            {
                sb.Append(':').Append(Port.ToString());
            }
            if (!String.IsNullOrEmpty(ServiceName))
            {
                sb.Append('/').Append(ServiceName);
            }
            if (!String.IsNullOrEmpty(Realm))
            {
                sb.Append('@').Append(Realm);
            }
            return sb.ToString();
        }

        public string ToVerboseString()
        {
            return SafeFormat.Format("(ServiceClass='{0}', HostName='{1}', Port={2}, ServiceName='{3}', Realm='{4}')",
                ServiceClass ?? "<none>",
                HostName ?? "<none>",
                Port,
                ServiceName ?? "<none>",
                Realm ?? "<none>");
        }
    }
}
