/*
 * Offers a liveness Ping and runs PowerShell script files that sit under the directory of the
 * executing assembly. RunPowershell resolves the requested name against that directory and only
 * runs files that stay under it. It passes each argument in as a session variable, runs the script
 * on the calling thread and flattens every output object's plain properties into an ExpandoObject.
 * A rejected path, a missing file or any exception all give null rather than an empty list.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public partial class ADProxy
    {
        [SilentRpc] public bool Ping()
        {
            if(Settings.ProxyPingLogEnabled) { m_logger.DebugFormat("Received Ping()"); }
            return true;
        }

        /// <summary>
        /// <para>Executes powershell scripts with the specified arguments.</para> 
        /// </summary>
        /// <param name="name">Name of script to execute</param>
        /// <param name="args">Variables made available to the script</param>
        /// <returns></returns>
        public List<ExpandoObject> RunPowershell(string name, IDictionary<string, object> args)
        {
            try
            {
                string scriptDir = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                string filename = System.IO.Path.GetFullPath(System.IO.Path.Combine(scriptDir, name));
                // The trailing separator keeps a sibling folder from matching, e.g. dir "C:\app"
                // must not accept "C:\app2\x.ps1", which shares the bare prefix.
                string scriptDirPrefix = scriptDir.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                if (!filename.StartsWith(scriptDirPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    m_logger.DebugFormat("Script {0} is not located under {1}", name, scriptDir);
                }
                else if (System.IO.File.Exists(filename))
                {
                    string text = System.IO.File.ReadAllText(filename);

                    InitialSessionState state = InitialSessionState.CreateDefault();
                    foreach (var arg in args.Keys)
                    {
                        // Each key becomes a variable the script reads as $key, and the key
                        // doubles as the description; a null args dictionary throws here and ends
                        // up as a null return.
                        state.Variables.Add(new SessionStateVariableEntry(arg, args[arg], arg));
                    }

                    Runspace runspace = RunspaceFactory.CreateRunspace(state);
                    // The pipeline runs on the caller's thread, so Invoke below blocks this RPC
                    // until the script finishes.
                    runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
                    runspace.Open();

                    PowerShell posh = PowerShell.Create();
                    posh.Runspace = runspace;
                    posh.AddScript(text);

                    m_logger.Debug("Running: " + filename);
                    var output = posh.Invoke();
                    m_logger.Debug("Done");

                    List<ExpandoObject> list = new List<ExpandoObject>();
                    foreach (PSObject r in output)
                    {
                        ExpandoObject eo = new ExpandoObject();
                        foreach (PSPropertyInfo pinfo in r.Properties)
                        {                            
                            switch (pinfo.MemberType)
                            {
                                // Only true Property members are copied; script, alias and note
                                // properties on the output objects are dropped.
                                case PSMemberTypes.Property:
                                    {
                                        ((IDictionary<string, object>)eo)[pinfo.Name] = pinfo.Value;
                                        break;
                                    }
                                default: break;
                            }
                        }                        
                        list.Add(eo);
                    }

                    runspace.Close();
                    return list;
                }
                else
                {
                    m_logger.DebugFormat("No script at {0}, ", filename);
                }
            }
            catch (System.Exception e)
            {
                m_logger.ErrorFormat("Error while running {1} script: {0}", e, name);
            }

            return null;
        }
    }

}
