/*
 * Runs the connection-test tool as a child process that writes XML to a temporary file, and fills
 * an IConnectionTestModel from that file. While the process runs, Run checks for cancellation
 * every second and re-reads the partly written file into model.Results. The partial read goes
 * through ReadXmlElement, a table of element-name handlers that tolerates truncated XML. After the
 * process exits, the whole document is loaded with LINQ to XML to set Succeeded and Results.
 * Failures are logged and recorded on the model.
 */
using Zalmevik.Garratia;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
using Zalmevik.Cloud.Tools.ConnectionTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{
    class ConnectionTestWorker : IWizardProgressWorker
    {
        /// <summary>
        /// Held for the whole of Run, so two Run calls on one worker take turns instead of sharing
        /// the model and the temp file.
        /// </summary>
        private readonly object m_taskSyncObj = new object();

        public int TotalIterations
        {
            get
            {
                // One progress step: Run reports only iteration 0, just before starting the
                // process.
                return 1;
            }
        }

        public void Run(ISetupWizardWorkerContext context, object data)
        {
            lock (m_taskSyncObj)
            {
                var model = data as IConnectionTestModel;

                // Resetting Succeeded to null means a cancelled run, which never assigns it,
                // leaves it null rather than showing a previous outcome.
                model.FailureMessage = null;
                model.FailureException = null;
                model.Succeeded = null;

                string tempFileName = null;
                Process process = null;

                try
                {
                    tempFileName = GetTempFileName();

                    // The tool is the assembly that holds Gui.MainForm, started without a window;
                    // the output path is quoted so a temp path with spaces stays one argument.
                    ProcessStartInfo startInfo = new ProcessStartInfo(
                        typeof(Tools.ConnectionTest.Gui.MainForm).Assembly.Location,
                        string.Format("/regUrl /xml /output \"{0}\"", tempFileName));
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    startInfo.RedirectStandardOutput = true;

                    context.ReportProgress(new ProgressObject()
                    {
                        Iteration = 0,
                        Status = Resx.GetString(() => Properties.Resources.PROGRESS_CONNECTION_TEST_START)
                    });

                    process = Process.Start(startInfo);
                }
                catch (Exception e)
                {
                    Log.Warning("Failed to run connection test. Exception:{0}", e);

                    // A start failure leaves Results as an empty dictionary, not null, and returns
                    // before the temp file delete below.
                    model.Succeeded = false;
                    model.FailureMessage = Resx.GetString(() => Properties.Resources.CONNECTION_TEST_FAILED_TO_START);
                    model.Results = new Dictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>>();
                    model.FailureException = e;

                    return;
                }

                try
                {
                    // WaitForExit(1000) returns false while the tool is still running, so once a
                    // second Results is refreshed from whatever has been written so far.
                    while (!process.WaitForExit(1000))
                    {
                        context.ThrowIfCancel();

                        ParseIntermittenResults(tempFileName, model);
                    }

                    // Checked once more so a cancel arriving as the process exits skips the final
                    // parse; an OperationCanceledException is swallowed below and keeps the latest
                    // partial Results.
                    context.ThrowIfCancel();

                    ParseFinalResult(tempFileName, model);
                }
                catch(OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Final-parse errors, including XDocument.Load on a malformed file, land here
                    // and replace any partial Results with an empty dictionary.
                    Log.Warning("Error when running connection test. Exception:{0}", e);

                    model.Succeeded = false;
                    model.FailureMessage = Resx.GetString(() => Properties.Resources.CONNECTION_TEST_ERROR_OCCURS);
                    model.Results = new Dictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>>();
                    model.FailureException = e;
                }

                try
                {
                    // Reached after success, cancellation or a run error; a failed delete is only
                    // logged.
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {
                    Log.Warning("Error when deleting connection test temp file. Exception:{0}", e);
                }
            }
        }

        private static string GetTempFileName()
        {
            try
            {
                return Path.GetTempFileName();
            }
            catch (IOException)
            {
                // Could not generate temp file since there are no available files.
                // Generate a random filename in temp path and create it.

                var tempFileName = Path.GetTempPath() + Guid.NewGuid().ToString("N") + ".tmp";

                // The N format gives 32 hex digits without dashes; the stream only creates the
                // file and is closed at once, so both branches return a file that exists.
                using (var fs = new FileStream(
                    tempFileName,
                    FileMode.OpenOrCreate,
                    FileAccess.Write,
                    FileShare.Read))
                {
                    fs.Close();

                    return tempFileName;
                }
            }
        }

        /// <summary>
        /// Expects the reader on a Routine start tag and returns once past its end tag, so the
        /// caller's loop resumes at the next sibling.
        /// </summary>
        static KeyValuePair<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>> ReadRoutine(XmlReader reader)
        {
            var routine = new ConnectionTestRoutine();
            var results = new List<ConnectionTestResult>();

            var handlers = new Dictionary<string, Action<XmlReader>>();

            handlers.Add("Name", (r) => { routine.Name = r.ReadElementContentAsString(); });
            handlers.Add("Result", (r) => { routine.Result = r.ReadElementContentAsString(); });
            handlers.Add("Success", (r) =>
                {
                    bool v;
                    // bool.TryParse accepts only true or false, in any letter case; other text
                    // leaves IsSuccess unset.
                    if (bool.TryParse(r.ReadElementContentAsString(), out v))
                    {
                        routine.IsSuccess = v;
                    }
                });
            handlers.Add("Log", (r) => { results.Add(ReadLog(r)); });

            ReadXmlElement(reader, handlers);

            return new KeyValuePair<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>>(routine, results);
        }

        static ConnectionTestResult ReadLog(XmlReader reader)
        {
            var result = new ConnectionTestResult();
            var exceptions = new List<string>();

            var handlers = new Dictionary<string, Action<XmlReader>>();

            handlers.Add("ID", (r) => { result.Id = r.ReadElementContentAsString(); });
            handlers.Add("Message", (r) => { result.Message = r.ReadElementContentAsString(); });
            handlers.Add("Level", (r) =>
                {
                    int v;
                    // Level is stored as a number: text 2 becomes (ProgressLevel)2, and
                    // non-numeric text keeps the default.
                    if (int.TryParse(r.ReadElementContentAsString(), out v))
                    {
                        result.Level = (ProgressLevel)v;
                    }
                });
            handlers.Add("Exception", (r) => { exceptions.Add(r.ReadElementContentAsString()); });

            ReadXmlElement(reader, handlers);

            result.Exceptions = exceptions;

            return result;
        }

        /// <summary>
        /// The first Read steps inside the current element. Each child element goes to its handler,
        /// which must consume it whole, or is skipped; other nodes are stepped over. Reading past
        /// the parent's end tag ends the loop. Exceptions, such as from XML cut off mid-write, are
        /// swallowed, so handlers keep what they stored before the error.
        /// </summary>
        static void ReadXmlElement(XmlReader reader, Dictionary<string, Action<XmlReader>> handlers)
        {
            try
            {
                reader.Read();

                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        reader.Read();
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (!handlers.ContainsKey(reader.Name))
                        {
                            reader.Skip();
                        }
                        else
                        {
                            handlers[reader.Name](reader);
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ParseIntermittenResults(string filename, IConnectionTestModel model)
        {
            var results = new Dictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>>();

            try
            {
                // FileShare.ReadWrite lets the file open while the running tool may still hold it
                // for writing.
                using (var reader = XmlReader.Create(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    reader.MoveToContent();

                    var handlers = new Dictionary<string, Action<XmlReader>>();
                    handlers.Add("Routine", (r) => 
                        {
                            var result = ReadRoutine(r);
                            // Add throws if a routine compares equal to one already added, which
                            // ends the read like any parse error.
                            results.Add(result.Key, result.Value);
                        });

                    ReadXmlElement(reader, handlers);
                }
            }
            catch (Exception)
            {
            }

            // Assigned even after an error: the routines read so far, or an empty dictionary if
            // nothing could be read.
            model.Results = results;
        }

        private void ParseFinalResult(string filename, IConnectionTestModel model)
        {
            var root = XDocument.Load(filename).Elements().FirstOrDefault();

            if (root == null)
            {
                model.Succeeded = false;
                model.Results = new Dictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>>();

                return;
            }

            // Only text equal to the name of FinishedStatus.CANCEL counts as not succeeded; any
            // other status counts as success.
            model.Succeeded = root.Elements("Success").Parse(v => v != CheckFinishedEventArgs.FinishedStatus.CANCEL.ToString()).FirstOrDefault();

            // Each Routine element becomes a key whose Log elements are combined by
            // ConnectionTestResult.Join; duplicate keys make ToDictionary throw, and Run reports
            // that as an error.
            model.Results =
                root.Elements("Routine").Select(node =>
                    new
                    {
                        Routine = new ConnectionTestRoutine
                        {
                            Name = node.Elements("Name").Parse(v => v).FirstOrDefault(),
                            IsSuccess = node.Elements("Success").Parse(v => (bool?)bool.Parse(v)).FirstOrDefault(),
                            Result = node.Elements("Result").Parse(v => v).FirstOrDefault()
                        },
                        Logs = 
                            node.Elements("Log").Select(logNode => new ConnectionTestResult()
                            {
                                Id = logNode.Elements("ID").Parse(v => v).FirstOrDefault(),
                                Level = (logNode.Elements("Level").Parse(v => v.Parse<ProgressLevel>()).FirstOrDefault()),
                                Message = logNode.Elements("Message").Parse(v => v).FirstOrDefault(),
                                Exceptions = logNode.Elements("Exception").Parse(v => v)
                            })

                    }).ToDictionary(r => r.Routine, r => ConnectionTestResult.Join(r.Logs));
        }
    }
}
