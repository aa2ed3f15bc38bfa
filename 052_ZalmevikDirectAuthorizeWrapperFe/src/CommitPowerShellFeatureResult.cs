/*
 * Turns a feature result object returned from PowerShell into a typed commit result, along with
 * its messages. Each property is read through Helpers.GetPsProperty, which throws
 * ArgumentNullException naming the missing property. Create catches that exception, logs a warning
 * and returns null rather than a partly filled object. Only a missing Name is tolerated and left
 * null. Each entry of the Message property is converted by CommitPowerShellFeatureMessage.Create
 * under the same missing-property rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    class CommitPowerShellFeatureResult : ICommitFeatureResult
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsSuccess { get; private set; }
        public bool IsRestartNeeded { get; private set; }
        public CommitFeatureResultSkipReason SkipReason { get; private set; }
        public IList<ICommitFeatureMessage> Messages { get; private set; }

        /// <summary>
        /// Backing list for Messages, which is a read-only view over it, so entries added here
        /// appear there.
        /// </summary>
        public List<ICommitFeatureMessage> InternalMessages { get; private set;  }

        public static CommitPowerShellFeatureResult Create(PSObject pso)
        {
            // Stays null unless every required property was read.
            CommitPowerShellFeatureResult result = null;
            try
            {
                var ret = new CommitPowerShellFeatureResult();

                // This inner catch covers only Name, so its absence leaves Name null and parsing
                // goes on; any later missing property jumps to the outer catch.
                try
                {
                    ret.Name = Helpers.GetPsProperty<string>(pso, "Name");
                }
                catch (ArgumentNullException)
                {
                    // Ignore 'Name' - it may not exist
                }
                
                Log.Verbose("  - Name: {0}", ret.Name ?? "<null>");

                ret.DisplayName = Helpers.GetPsProperty<string>(pso, "DisplayName");
                Log.Verbose("  - DisplayName: {0}", ret.DisplayName);

                ret.IsSuccess = Helpers.GetPsProperty<bool>(pso, "Success");
                Log.Verbose("    Success: {0}", ret.IsSuccess);

                ret.IsRestartNeeded = Helpers.GetPsProperty<bool>(pso, "RestartNeeded");
                Log.Verbose("    RestartNeeded: {0}", ret.IsRestartNeeded);

                // The stored int is cast straight to the enum, so a value outside its defined
                // members is kept as is.
                ret.SkipReason = (CommitFeatureResultSkipReason)Helpers.GetPsProperty<int>(pso, "SkipReason");
                Log.Verbose("    SkipReason: {0}", ret.SkipReason);

                ret.InternalMessages = new List<ICommitFeatureMessage>();
                ret.Messages = ret.InternalMessages.AsReadOnly();
                IEnumerable messages = Helpers.GetPsProperty<IEnumerable>(pso, "Message");
                // A message lacking one of its properties comes back from Create as null and is
                // still added to the list.
                foreach (var msg in messages)
                {
                    PSObject psoMsg = PSObject.AsPSObject(msg);
                    var commitMsg = CommitPowerShellFeatureMessage.Create(psoMsg);
                    ret.InternalMessages.Add(commitMsg);
                }

                result = ret;
            }
            catch (ArgumentNullException x)
            {
                // ParamName is the property name that GetPsProperty passed to the exception.
                Log.Warning("Property {0} does not exist in returned FeatureResult", x.ParamName);
            }

            return result;
        }
    }

    class CommitPowerShellFeatureMessage : ICommitFeatureMessage
    {
        public CommitFeatureMessageType MessageType { get; private set; }
        public int ErrorCode { get; private set; }
        public string Text { get; private set; }

        public static CommitPowerShellFeatureMessage Create(PSObject pso)
        {
            CommitPowerShellFeatureMessage result = null;
            try
            {
                var ret = new CommitPowerShellFeatureMessage();

                // Any missing property here also makes Create log a warning and return null.
                ret.MessageType = (CommitFeatureMessageType)Helpers.GetPsProperty<int>(pso, "MessageType");
                ret.ErrorCode = Helpers.GetPsProperty<int>(pso, "ErrorCode");
                ret.Text = Helpers.GetPsProperty<string>(pso, "Text");

                result = ret;
            }
            catch (ArgumentNullException x)
            {
                Log.Warning("Property {0} does not exist in returned FeatureResult", x.ParamName);
            }

            return result;
        }
    }
}
