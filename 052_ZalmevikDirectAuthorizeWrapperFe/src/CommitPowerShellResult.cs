/*
 * Builds an ICommitResult from the objects, error records, warning records and host messages that
 * a feature commit cmdlet produced. One Create reads a single result object. The other folds
 * several objects into one result: it ANDs success, keeps the strongest restart state, and
 * collects every exit code and feature result in order. Each collection lives in a private list,
 * and the matching public property exposes a read-only view of it, so items added after the view
 * is made still show through it. A result is returned only when the whole try block completes; an
 * ArgumentNullException turns it into null, and other exceptions reach the caller.
 */
namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;

    using Zalmevik.Garratia;

    /// <summary>
    /// Result of commiting features with PowerShell module cmdlets
    /// </summary>
    class CommitPowerShellResult : ICommitResult
    {
        #region Public properties
        /// <summary>
        /// Indicate whether the operation succeeded.
        /// </summary>
        public bool IsSuccess
        {
            get; private set;
        }

        /// <summary>
        /// Indicate whether reboot machine is needed
        /// </summary>
        public CommitResultRestartState RestartNeeded
        {
            get; private set;
        }

        /// <summary>
        /// Exit code of the operation
        /// </summary>
        public IList<CommitResultExitCode> ExitCodes
        {
            get; private set;
        }

        /// <summary>
        /// Feature results say the result of every feature operation.
        /// </summary>
        public IList<ICommitFeatureResult> FeatureResults
        {
            get; private set;
        }

        /// <summary>
        /// warning messages generated during the operation
        /// </summary>
        public IList<CommitWarning> Warnings
        {
            get; private set;
        }

        /// <summary>
        /// error messages generated during the operation
        /// </summary>
        public IList<CommitError> Errors
        {
            get; private set;
        }

        /// <summary>
        /// verbose messages generated during the operation
        /// </summary>
        public IList<string> Messages
        {
            get; private set;
        }
        #endregion
        #region Private properties
        /// <summary>
        /// Backing lists for the public read-only views; only the two Create methods write to them,
        /// so callers cannot change a finished result.
        /// </summary>
        private List<CommitResultExitCode> InternalExitCodes
        {
            get; set;
        }
        private List<ICommitFeatureResult> InternalFeatureResults
        {
            get; set;
        }
        private List<CommitWarning> InternaWarnings
        {
            get; set;
        }
        private List<CommitError> InternalErrors
        {
            get; set;
        }
        private List<string> InternalMessages
        {
            get; set;
        }
        #endregion
        /// <summary>
        /// Create commit result with returned PowerShell values of FeatureOperationResult
        /// </summary>
        /// <param name="pso">Returned object</param>
        /// <param name="errors">Error records</param>
        /// <param name="warnings">Warning records</param>
        /// <param name="messages">Host messages</param>
        /// <returns>Commit result, or null when a property is missing</returns>
        public static CommitPowerShellResult Create(PSObject pso,
            List<ErrorRecord> errors,
            List<WarningRecord> warnings,
            List<string> messages)
        {
            // Stays null unless every step in the try block finishes, so a half-filled object is
            // never returned.
            CommitPowerShellResult result = null;
            try
            {
                Log.Verbose("Commit result:");
                CommitPowerShellResult feature = new CommitPowerShellResult();
                // Properties are read in order, and a failure stops the method at that point, so
                // nothing after a missing Success is read.
                feature.IsSuccess = Helpers.GetPsProperty<bool>(pso, "Success");
                Log.Verbose("  Success      : {0}", feature.IsSuccess);
                // The integer is cast straight to the enum with no range check, so a value outside
                // the defined members is kept as it is.
                feature.RestartNeeded = (CommitResultRestartState)Helpers.GetPsProperty<int>(pso, "RestartNeeded");
                Log.Verbose("  RestartNeeded: {0}", feature.RestartNeeded);
                // A single object yields exactly one exit code, unlike the list overload, which
                // adds one per object.
                feature.InternalExitCodes = new List<CommitResultExitCode>
                {
                    (CommitResultExitCode)Helpers.GetPsProperty<int>(pso, "ExitCode")
                };
                feature.ExitCodes = feature.InternalExitCodes.AsReadOnly();
                Log.Verbose("  ExitCode     : {0}", string.Join(",", feature.ExitCodes.ToArray()));
                feature.InternalFeatureResults = new List<ICommitFeatureResult>();
                feature.FeatureResults = feature.InternalFeatureResults.AsReadOnly();
                feature.InternaWarnings = new List<CommitWarning>();
                feature.Warnings = feature.InternaWarnings.AsReadOnly();
                feature.InternalErrors = new List<CommitError>();
                feature.Errors = feature.InternalErrors.AsReadOnly();
                // The caller's messages are copied into a new list, so later changes to the passed
                // list do not reach this result; a null list raises ArgumentNullException here,
                // which the catch below turns into a null result.
                feature.InternalMessages = new List<string>(messages);
                feature.Messages = feature.InternalMessages.AsReadOnly();

                Log.Verbose("  Error        :");
                foreach (var error in errors)
                {
                    // The message is chosen from most to least specific: ErrorDetails text when
                    // present and non-empty, else the exception message, else the record's own
                    // ToString. Every error record therefore yields exactly one CommitError.
                    if (error.ErrorDetails != null && !string.IsNullOrEmpty(error.ErrorDetails.Message))
                    {
                        Log.Verbose("               : {0}", error.ErrorDetails.Message);
                        feature.InternalErrors.Add(new CommitError(error.ErrorDetails.Message));
                    }
                    else if (error.Exception != null)
                    {
                        Log.Verbose("               : {0}", error.Exception.Message);
                        feature.InternalErrors.Add(new CommitError(error.Exception.Message));
                    }
                    else
                    {
                        Log.Warning("Cannot find error message from error record.");
                        feature.InternalErrors.Add(new CommitError(error.ToString()));
                    }
                }
                Log.Verbose("  Warning      :");
                foreach (var warning in warnings)
                {
                    // A null or empty message falls back to the record's ToString, so each warning
                    // record still yields one CommitWarning.
                    if (string.IsNullOrEmpty(warning.Message))
                    {
                        Log.Warning("Cannot find warning message from warning record.");
                        feature.InternaWarnings.Add(new CommitWarning(warning.ToString()));
                    }
                    else
                    {
                        Log.Verbose("               : {0}", warning.Message);
                        feature.InternaWarnings.Add(new CommitWarning(warning.Message));
                    }
                }
                Log.Verbose("  Features     :");
                // FeatureResult is read as a plain IEnumerable; each item is wrapped with
                // PSObject.AsPSObject, so Create receives a PSObject whether or not the item
                // already was one.
                IEnumerable _features = Helpers.GetPsProperty<IEnumerable>(pso, "FeatureResult");
                foreach (var __feature in _features)
                {
                    PSObject _feature = PSObject.AsPSObject(__feature);
                    // Whatever CommitPowerShellFeatureResult.Create returns is added as it is, one
                    // entry per item, in enumeration order.
                    CommitPowerShellFeatureResult feature_result = CommitPowerShellFeatureResult.Create(_feature);
                    feature.InternalFeatureResults.Add(feature_result);
                }
                result = feature;
            }
            catch (ArgumentNullException ex)
            {
                // The caught exception's ParamName is logged as the missing property; the method
                // then falls through and returns the still-null result.
                Log.Warning("Property {0} does not exist in returned FeatureOperationResult", ex.ParamName);
            }
            return result;
        }

        /// <summary>
        /// Create commit result with returned PowerShell values of FeatureOperationResult
        /// </summary>
        /// <param name="psos">All returned objects</param>
        /// <param name="errors">Error records</param>
        /// <param name="warnings">Warning records</param>
        /// <param name="messages">Host messages</param>
        /// <returns>Commit result, or null when a property is missing</returns>
        public static CommitPowerShellResult Create(List<PSObject> psos,
            List<ErrorRecord> errors,
            List<WarningRecord> warnings,
            List<string> messages)
        {
            // Same contract as the single-object overload: null unless the loop and the record
            // processing all complete.
            CommitPowerShellResult result = null;
            try
            {
                CommitPowerShellResult feature = new CommitPowerShellResult();
                // All lists start empty because per-object values are appended inside the loop
                // below rather than read once.
                feature.InternalExitCodes = new List<CommitResultExitCode>();
                feature.ExitCodes = feature.InternalExitCodes.AsReadOnly();
                feature.InternalFeatureResults = new List<ICommitFeatureResult>();
                feature.FeatureResults = feature.InternalFeatureResults.AsReadOnly();
                feature.InternaWarnings = new List<CommitWarning>();
                feature.Warnings = feature.InternaWarnings.AsReadOnly();
                feature.InternalErrors = new List<CommitError>();
                feature.Errors = feature.InternalErrors.AsReadOnly();
                feature.InternalMessages = new List<string>(messages);
                feature.Messages = feature.InternalMessages.AsReadOnly();
                // Success starts true as the identity for the AND below; with an empty psos list
                // the result reports success, restart No, no exit codes and no feature results.
                feature.IsSuccess = true;
                // Restart state starts at No, the lowest step, since the enum's default is Maybe.
                feature.RestartNeeded = CommitResultRestartState.No;

                foreach (var pso in psos)
                {
                    Log.Verbose("Commit result:");
                    // The && short-circuits: once one object reports failure, Success is no longer
                    // read from the rest, so a later object missing that property does not cause a
                    // null return. For example, true, false, true gives false.
                    feature.IsSuccess = feature.IsSuccess && Helpers.GetPsProperty<bool>(pso, "Success");
                    Log.Verbose("  Success      : {0}", feature.IsSuccess);

                    // Restart states merge with Yes above Maybe above No. Once Yes is reached it
                    // is final, and RestartNeeded is not read from the remaining objects. Example:
                    // No, Maybe, No gives No, then Maybe, then Maybe, because a current Maybe is
                    // never lowered.
                    if (feature.RestartNeeded != CommitResultRestartState.Yes)
                    {
                        CommitResultRestartState restartNeeded = (CommitResultRestartState)Helpers.GetPsProperty<int>(pso, "RestartNeeded");
                        feature.RestartNeeded = restartNeeded == CommitResultRestartState.Yes ? CommitResultRestartState.Yes :
                            (restartNeeded == CommitResultRestartState.Maybe || feature.RestartNeeded == CommitResultRestartState.Maybe ? CommitResultRestartState.Maybe : CommitResultRestartState.No);
                    }
                    Log.Verbose("  RestartNeeded: {0}", feature.RestartNeeded);

                    // One exit code per object, in the order of psos, so ExitCodes[i] belongs to
                    // psos[i].
                    feature.InternalExitCodes.Add((CommitResultExitCode)Helpers.GetPsProperty<int>(pso, "ExitCode"));
                    Log.Verbose("  ExitCode     : {0}", string.Join(",", feature.ExitCodes.ToArray()));

                    Log.Verbose("  Features     :");
                    IEnumerable _features = Helpers.GetPsProperty<IEnumerable>(pso, "FeatureResult");
                    // Feature results from all objects are concatenated into one list with no
                    // de-duplication.
                    foreach (var __feature in _features)
                    {
                        PSObject _feature = PSObject.AsPSObject(__feature);
                        CommitPowerShellFeatureResult feature_result = CommitPowerShellFeatureResult.Create(_feature);
                        feature.InternalFeatureResults.Add(feature_result);
                    }
                }

                // Errors and warnings are handled once after the loop, because they arrive as
                // single lists shared by all objects rather than one list per object.
                Log.Verbose("  Error        :");
                foreach (var error in errors)
                {
                    if (error.ErrorDetails != null && !string.IsNullOrEmpty(error.ErrorDetails.Message))
                    {
                        Log.Verbose("               : {0}", error.ErrorDetails.Message);
                        feature.InternalErrors.Add(new CommitError(error.ErrorDetails.Message));
                    }
                    else if (error.Exception != null)
                    {
                        Log.Verbose("               : {0}", error.Exception.Message);
                        feature.InternalErrors.Add(new CommitError(error.Exception.Message));
                    }
                    else
                    {
                        Log.Warning("Cannot find error message from error record.");
                        feature.InternalErrors.Add(new CommitError(error.ToString()));
                    }
                }
                Log.Verbose("  Warning      :");
                foreach (var warning in warnings)
                {
                    if (string.IsNullOrEmpty(warning.Message))
                    {
                        Log.Warning("Cannot find warning message from warning record.");
                        feature.InternaWarnings.Add(new CommitWarning(warning.ToString()));
                    }
                    else
                    {
                        Log.Verbose("               : {0}", warning.Message);
                        feature.InternaWarnings.Add(new CommitWarning(warning.Message));
                    }
                }
                result = feature;
            }
            catch (ArgumentNullException ex)
            {
                Log.Warning("Property {0} does not exist in returned FeatureOperationResult", ex.ParamName);
            }
            return result;
        }
    }
}
