/*
 * Registers a proxy with a remote registration service from the command line. Main hands the
 * key=value arguments to ValidateAndSetArgs, which fills the static fields and normalizes the
 * service URL. Main then applies connection settings and the optional cloud location, and
 * RegisterProxy builds a request from the fields plus Active Directory forest details. PrintResult
 * reports the returned code. Validation has to run first because the later steps read only the
 * static fields.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;

namespace CliRegistration
{
    internal class Program
    {
        /// <summary>
        /// Shared state across the class: set only by ValidateAndSetArgs and read afterwards by
        /// Main, RegisterProxy and PrintResult.
        /// </summary>
        private static string s_bearer;
        private static string s_user;
        private static string s_password;
        private static string s_url;
        private static string s_proxyId;
        private static string s_podName;
        private static string s_podRegion;
        private static string s_regcode;
        private static string s_cloudLocation;
        private static bool s_quiet;

        private static void Main(string[] args)
        {
            try
            {
                // With no arguments the program only prints usage and exits without attempting
                // registration.
                if (args.Length == 0)
                {
                    Usage();
                    return;
                }

                if (!ValidateAndSetArgs(args))
                {
                    Console.WriteLine("ValidateAndSetArgs failed, cannot continue.");
                    return;
                }

                // setting SystemSettings
                SystemSettings.CheckServerCertificates = !Settings.SkipServerCertCheck;
                SystemSettings.ConnectionLimit = 1024;
                SystemSettings.CheckCRLs = Settings.CheckCRLs;
                SystemSettings.SupportedProtocols =
                    SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;
                // Quiet mode hides only informational output; validation errors and failure codes
                // are still printed.
                if (!s_quiet)
                    Console.WriteLine(@"SystemSettings: SupportedProtocols set to {0}",
                        SystemSettings.SupportedProtocols.ToString());

                // Check cloudLocation parameter if provided
                if (!string.IsNullOrEmpty(s_cloudLocation))
                {
                    // The location is applied only when one was supplied, so an omitted or empty
                    // value leaves CloudLocation.Location unchanged.
                    CloudLocation.Location = s_cloudLocation;
                }

                // register the proxy
                RegisterProxy();
            }
            catch (Exception e)
            {
                // Catches every exception, including the FormatException that bool.Parse throws
                // for a value like quiet=yes, so the process prints the error and ends normally
                // instead of crashing.
                Console.WriteLine(@"Encountered unhandled exception in registering the proxy: {0}", e);
            }
        }

        private static void Usage()
        {
            // The two placeholders are filled with "global" and "china", the lowercased location
            // names.
            Console.WriteLine("Zalmevik.Cloud.ProxyRegisterCli.exe url=URL user=USERNAME pass=PASSWORD bearer=BEARER [cloudlocation={0}|{1}]",
                              "Global".ToLower(),
                              "China".ToLower());
            Console.WriteLine(                "Where USERNAME and PASSWORD are the user name and password of an admin user for an existing tenant");
            Console.WriteLine(                "Please note that proxy registration does not create tenant anymore. Please run './cloud_mgmt.ps1 register_tenant' command to create a tenant");


            Console.WriteLine(@"");
        }

        /// <summary>
        /// Null and empty both count as missing, so an argument like user= fails the same as
        /// leaving user out.
        /// </summary>
        private static bool CheckArg(string value, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                Console.WriteLine(@"You must supply a value for {0}", name);
                return false;
            }

            return true;
        }

        private static bool ValidateAndSetArgs(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                // Arguments without '=' are skipped silently rather than rejected.
                if (!arg.Contains("="))
                    continue;

                // Splits at the first '=', so pass=a=b gives key "pass" and value "a=b". Only the
                // key is uppercased, which makes keys case-insensitive while values keep their
                // case. Unknown keys are ignored, and a repeated key keeps its last value.
                var param = arg.Substring(0, arg.IndexOf("="));
                var value = arg.Substring(arg.IndexOf("=") + 1);
                param = param.ToUpper();

                switch (param)
                {
                    case "QUIET":
                        s_quiet = bool.Parse(value);
                        break;
                    case "BEARER":
                        s_bearer = value;
                        break;
                    case "URL":
                        s_url = value;
                        break;
                    case "USER":
                        s_user = value;
                        break;
                    case "PASS":
                        s_password = value;
                        break;
                    case "ID":
                        s_proxyId = value;
                        break;
                    case "PODNAME":
                        s_podName = value;
                        break;
                    case "PODREGION":
                        s_podRegion = value;
                        break;
                    case "REGCODE":
                        s_regcode = value;
                        break;
                    case "CLOUDLOCATION":
                        // An invalid location stops parsing at once, so later arguments are never
                        // read and the caller reports failure.
                        if (!CloudLocation.IsValidLocation(value))
                        {
                            Console.WriteLine();
                            Console.WriteLine(@"Error: Invalid cloudlocation value '{0}'", value);
                            Console.WriteLine();
                            Usage();
                            return false;
                        }
                        s_cloudLocation = value;
                        break;
                }
            }

            // User and password are required only when neither regcode nor bearer was given. The
            // test is for null, so an explicit but empty bearer= still skips these checks.
            if (s_regcode == null && s_bearer == null)
            {
                if (!CheckArg(s_user, "User")) return false;
                if (!CheckArg(s_password, "Password")) return false;
            }

            if (!CheckArg(s_url, "URL")) return false;

            // If the url is ended without '/transport_rpc.svc', normalize the url
            if (!s_url.EndsWith("/transport_rpc.svc"))
            {
                if (!s_url.EndsWith("/")) s_url += "/";

                s_url += "transport_rpc.svc";
            }

            // A supplied ID is uppercased; otherwise the value from Settings.ProxyId is used.
            s_proxyId = string.IsNullOrEmpty(s_proxyId) ? Settings.ProxyId : s_proxyId.ToUpper();

            return true;
        }

        private static void RegisterProxy()
        {
            // Empty defaults let the request still be built when the forest lookup below fails.
            string domainGuid = string.Empty;
            string forestDN = string.Empty;
            // Any failure in the lookup is swallowed, leaving forest name and GUID empty instead
            // of aborting registration.
            try
            {
                Forest forest = ADHelper.GetCurrentForest();
                domainGuid = ADHelper.GetDomainNativeGuid(forest.RootDomain.Name);
                forestDN = forest.Name;
            }
            catch
            {
            }

            // Carries the admin credentials, the bearer token or both, whichever were supplied,
            // along with the forest details gathered above.
            RegistrationRequestv4 request = new RegistrationRequestv4 { 
                TenantAdminUser = s_user,
                TenantAdminPass = s_password, 
                ForestName = forestDN,
                ForestUuid = domainGuid,
                TenantAdminToken = s_bearer
            };

            PrintResult(Registration.RegisterProxy(s_url, request));
        }

        private static void PrintResult(RegistrationResultv4.ResultCode result)
        {
            // On success the details are printed only when not quiet. Any other code is always
            // printed.
            if (result == RegistrationResultv4.ResultCode.Success)
            {
                if (!s_quiet)
                {
                    // The ID, GUID and alias are read from Settings after the registration call
                    // returns, not from the request.
                    Console.WriteLine(@"Success!" + 
                                  "\nYour Proxy ID: " + Settings.ProxyId + 
                                  "\nYour Proxy Guid: " + Settings.ProxyGuid);
                    Console.WriteLine(@"Your Initial Tenant Alias: {0}", Settings.InitialTenantAlias);

                }
            }
            else
            {
                Console.WriteLine(@"Proxy Registration failed with result code : {0}", result);
            }
        }

    }
}
