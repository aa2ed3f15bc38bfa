/*
 * A WPF viewer that loads an XML trace log on a worker thread and lists its event and trace
 * records in a main grid, newest first. When a row is selected, its IP, RPC, CIFS and SSPI details
 * are copied into four side lists, and a side panel is sized to take 40% of the window. The flag
 * set during selection is read again on resize so the split keeps its proportions. Parsing runs on
 * the UI thread, reached through the dispatcher from the loader's callback, because the parsed
 * records go into collections that are bound to the grids.
 */
using Microsoft.Windows.Controls;
using System.Windows;
using System;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Threading;

namespace Zalmevik.DirectAuthorize.Tools.TraceViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Rows of the main grid, holding event records and trace records together. Each new file
        /// load clears it.
        /// </summary>
        ObservableCollection<EventRecord> viList = new ObservableCollection<EventRecord>();
        /// <summary>
        /// The four side collections below are refilled from the selected row on every selection
        /// change, so they only ever hold that one row's details.
        /// </summary>
        ObservableCollection<EndPoint> epList = new ObservableCollection<EndPoint>();
        ObservableCollection<RPCEndpoint> rpcList = new ObservableCollection<RPCEndpoint>();
        ObservableCollection<CIFSEndpoint> cifsList = new ObservableCollection<CIFSEndpoint>();
        ObservableCollection<SSPIData> sspiDataList = new ObservableCollection<SSPIData>();
        /// <summary>
        /// True when the selected row has at least one endpoint or SSPI section. The resize handler
        /// reads it to choose between the split layout and the full-width layout.
        /// </summary>
        bool showingEndPoints = false;

        public MainWindow()
        {
            InitializeComponent();
            listViewMain.ItemsSource = viList;
            listViewMain.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.listViewMain_SelectionChanged);
            listViewEP.ItemsSource = epList;
            listViewRpc.ItemsSource = rpcList;
            listViewSspi.ItemsSource = sspiDataList;
            listViewCIFS.ItemsSource = cifsList;

            // monitor window size changes
            Application.Current.MainWindow.SizeChanged += this.MainWindow_SizeChanged;
        }

        /// <summary>
        /// Keeps the layout in proportion on resize. For example, a 1000-wide window gives a side
        /// panel of 1000*0.4-10 = 390 and a list of 590. The 10 subtracted from each leaves room
        /// for margins.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (showingEndPoints)
            {
                endPointsTab.Width = Application.Current.MainWindow.ActualWidth * 0.4 - 10;
                listViewMain.Width = Application.Current.MainWindow.ActualWidth * 0.6 - 10;
            }
            else
            {
                // Only the list is resized here. The side panel's width is left as it was, and the
                // selection handler has already set it to 0 in this state.
                listViewMain.Width = Application.Current.MainWindow.ActualWidth - 10;
            }
        }

        /// <summary>
        /// Rebuilds the detail lists from the selected row and switches between the split layout
        /// and the full-width layout.
        /// </summary>
        private void listViewMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Microsoft.Windows.Controls.DataGrid mainList = sender as Microsoft.Windows.Controls.DataGrid;
            EventRecord evtRecord = (EventRecord)(mainList.SelectedItem);
            // A null selection leaves both the lists and the layout untouched. This happens when
            // the grid is cleared during a new load.
            if (evtRecord == null)
            {
                return;
            }

            // The flag and the four lists are reset before any section is read, so details from
            // the previous row never remain visible.
            showingEndPoints = false;
            epList.Clear();
            rpcList.Clear();
            sspiDataList.Clear();
            cifsList.Clear();

            // The sequences on the record are deferred LINQ queries built in ParseEventRecords, so
            // missing attributes or bad numbers only throw here, while they are enumerated. Items
            // added before the failure stay in their lists, and the flag may already be true.
            try
            {
                // A null sequence means the record had no such section; ParseEventRecords never
                // stores an empty sequence. Trace records leave all four sequences null.
                if (evtRecord.IpEndpoints != null)
                {
                    showingEndPoints = true;

                    foreach (EndPoint ep in evtRecord.IpEndpoints)
                    {
                        // Copies of the fields are added to the list, not the enumerated objects.
                        // Each enumeration of the deferred query creates fresh objects anyway.
                        epList.Add(new EndPoint
                        {
                            LocalAddress = ep.LocalAddress,
                            LocalPort = ep.LocalPort,
                            RemoteAddress = ep.RemoteAddress,
                            RemotePort = ep.RemotePort,
                            ConnectionState = ep.ConnectionState,
                            Family = ep.Family
                        });
                    }
                }

                if (evtRecord.RpcEndpoints != null)
                {
                    showingEndPoints = true;
                    foreach (RPCEndpoint rpc in evtRecord.RpcEndpoints)
                    {
                        rpcList.Add(new RPCEndpoint
                        {
                            StringBinding = rpc.StringBinding,
                            UUID = rpc.UUID,
                            Endpoint = rpc.Endpoint,
                            Annotation = rpc.Annotation,
                        });
                    }
                }

                if (evtRecord.CifsEndpoints != null)
                {
                    showingEndPoints = true;
                    foreach (CIFSEndpoint rpc in evtRecord.CifsEndpoints)
                    {
                        cifsList.Add(new CIFSEndpoint
                        {
                            CifsPath = rpc.CifsPath,
                            CifsType = rpc.CifsType,

                        });
                    }
                }

                if (evtRecord.SspiData != null)
                {
                    showingEndPoints = true;
                    foreach (SSPIData data in evtRecord.SspiData)
                    {
                        sspiDataList.Add(new SSPIData
                        {
                            Package = data.Package,
                            Status = data.Status,
                            ContextHandle = data.ContextHandle,
                            CredentialHandle = data.CredentialHandle,
                            NetworkSessionId = data.NetworkSessionId                    
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown but the method carries on, so the layout below still follows
                // whatever the flag holds.
                MessageBox.Show("Invalid record -- " + ex.Message);
            }

            // An endpoint-free row collapses the side panel to zero width and gives the list the
            // full width minus 10.
            if (!showingEndPoints)
            {
                listViewMain.Width = Application.Current.MainWindow.ActualWidth - 10;
                endPointsTab.Width = 0;
            }
            else
            {
                endPointsTab.Width = Application.Current.MainWindow.ActualWidth * 0.4 - 10;
                listViewMain.Width = Application.Current.MainWindow.ActualWidth * 0.6 - 10;
            }
        }

        /// <summary>
        /// Lets the user pick an .xml log and starts loading it in the background. The callback set
        /// up here finishes the work on the UI thread.
        /// </summary>
        private void fileOpenMenuItem_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "Log Files (.xml)|*.xml";
            // ShowDialog returns a nullable bool, so the comparison with true below also treats
            // null, meaning no choice was made, as a cancel.
            Nullable<bool> result = dialog.ShowDialog();

            if (result == true)
            {
                // Earlier rows are dropped before the load starts, so a file that fails to load
                // leaves the grid empty.
                viList.Clear();

                string filename = dialog.FileName;

                try
                {
                    // The grid stays hidden until parsing succeeds, and the progress bar shows in
                    // its place while loading.
                    mainGrid.Visibility = Visibility.Hidden;
                    progressBar.Visibility = Visibility.Visible;

                    // The callback runs on the worker thread, so it posts its body to the window's
                    // dispatcher. Parsing, filling viList and changing visibility then all happen
                    // on the UI thread.
                    var initThread = new ThreadLoadXmlInfo
                    {
                        FileName = filename,
                        Callback = (xmlDoc, msg) => this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // A null document means the loader failed. In that case msg carries
                            // the error text; otherwise it is "OK".
                            if (xmlDoc != null)
                            {
                                try
                                {
                                    // Event records are added before trace records. The sort
                                    // applied next determines the order the user sees.
                                    ParseEventRecords(xmlDoc);
                                    ParseTraceRecords(xmlDoc);

                                    // The sort is applied to the default view over viList, not to
                                    // the collection itself, so later Add calls keep the view
                                    // sorted.
                                    ICollectionView view = CollectionViewSource.GetDefaultView(listViewMain.ItemsSource);
                                    // default our sort by timestamp
                                    view.SortDescriptions.Clear();
                                    view.SortDescriptions.Add(new SortDescription("Timestamp", ListSortDirection.Descending));
                                    // refresh it to
                                    view.Refresh();
                                    mainGrid.Visibility = Visibility.Visible;
                                }
                                catch (Exception ex)
                                {
                                    // A failure in either parser leaves some rows half-loaded.
                                    // Clearing them and keeping the grid hidden leaves nothing
                                    // partial on display.
                                    viList.Clear();
                                    MessageBox.Show("Invalid file -- " + ex.Message);
                                }
                            }
                            else
                            {
                                MessageBox.Show(msg);
                            }
                            // This runs after both the success path and the failure path, so the
                            // progress bar never stays visible.
                            progressBar.Visibility = Visibility.Hidden;
                        }))
                    };

                    // Only thread creation and start can throw into the catch below. Errors in
                    // loading and parsing are reported through the callback instead.
                    var thread = new Thread(initThread.Ejecute);
                    thread.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Invalid file -- " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Bundles the file name and the completion callback so the parameterless thread method
        /// Ejecute can reach them. Both must be set before the thread starts.
        /// </summary>
        protected class ThreadLoadXmlInfo
        {
            public string FileName { get; set; }

            /// <summary>
            /// Receives the loaded document and "OK" on success, or null and an error message on
            /// failure.
            /// </summary>
            public Action<System.Xml.Linq.XDocument, string> Callback;

            public void Ejecute()
            {
                try
                {
                    // DTDs are skipped and no resolver is set, so external entities or DTD files
                    // named in the log are never fetched while it loads.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    System.Xml.Linq.XDocument xmlDoc;
                    using (XmlReader reader = XmlReader.Create(FileName, settings))
                    {
                        xmlDoc = System.Xml.Linq.XDocument.Load(reader);
                    }
                    // The null-conditional call means that without a callback the loaded document
                    // is simply discarded.
                    Callback?.Invoke(xmlDoc, "OK");
                }
                catch (Exception ex)
                {
                    Callback?.Invoke(null, "Invalid file -- " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Turns every eventRecord element, at any depth, into one row. The process, id, level,
        /// timestamp, contextHandle, status and credentialHandle children are required, and First
        /// throws when one is missing, which rejects the whole file in the caller.
        /// </summary>
        private void ParseEventRecords(System.Xml.Linq.XDocument xmlDoc)
        {
            IEnumerable<System.Xml.Linq.XElement> evtRecords = from el in xmlDoc.Descendants("eventRecord") select el;

            foreach (System.Xml.Linq.XElement evtRecord in evtRecords)
            {
                System.Xml.Linq.XElement proc = evtRecord.Descendants("process").Select(el => el).First();
                string processName = proc.Attributes("name").First().Value;
                // Shortens a full path to its last segment, but Substring keeps the backslash, so
                // "C:\\app\\svc.exe" becomes "\\svc.exe". A name with no backslash, or one only at
                // index 0, is left unchanged.
                int lastSlash = processName.LastIndexOf("\\");
                if (lastSlash > 0)
                {
                    processName = processName.Substring(lastSlash);
                }

                string pid = proc.Attributes("pid").First().Value;
                System.Xml.Linq.XElement idElement = (from el in evtRecord.Descendants("id")
                                                      select el).First();
                // Convert.ToInt32 throws FormatException on non-numeric text, which also rejects
                // the file.
                int id = Convert.ToInt32(idElement.Value);

                System.Xml.Linq.XAttribute nameAttribute = idElement.Attribute("name");
                // Records whose id has no name attribute show "?" as their description.
                string description = nameAttribute != null ? nameAttribute.Value : "?";

                string level = (from el in evtRecord.Descendants("level")
                                select el).First().Value;
                // DateTime.Parse uses the current culture, so how the timestamp text is read
                // depends on the machine's regional settings.
                DateTime timestamp = DateTime.Parse((from el in evtRecord.Descendants("timestamp")
                                                     select el).First().Value);

                string contextHandle = (from el in evtRecord.Descendants("contextHandle")
                                        select el).First().Value;
                string status = (from el in evtRecord.Descendants("status")
                                 select el).First().Value;
                IEnumerable<System.Xml.Linq.XElement> targetData = from el in evtRecord.Descendants("targetData")
                                                                   select el;
                string target = string.Empty;
                string targetIp = string.Empty;
                // targetData is optional and both values default to empty strings. When it is
                // present, only its first target is read and that target is required, while
                // targetIp may be absent.
                if (targetData.Count() > 0)
                {
                    target = (from el in targetData.First().Descendants("target")
                              select el).First().Value;

                    var targetIpElement = (from el in targetData.First().Descendants("targetIp")
                                           select el).FirstOrDefault();
                    if (targetIpElement != null)
                    {
                        targetIp = targetIpElement.Value;
                    }
                }

                string credentialHandle = (from el in evtRecord.Descendants("credentialHandle")
                                           select el).First().Value;
                IEnumerable<System.Xml.Linq.XElement> ipEndpointElements = from el in evtRecord.Descendants("ipEndpoint")
                                                                           select el;
                IEnumerable<EndPoint> ipEndpoints = null;
                // Count is checked so that a record without these elements stores null instead of
                // an empty query. The selection handler relies on null to decide whether to show
                // the side panel.
                if (ipEndpointElements.Count() > 0)
                {
                    // This query is deferred, so the attributes and port numbers are only read
                    // when the row is selected, not during this load.
                    ipEndpoints = from ep in ipEndpointElements
                                  select new EndPoint
                                  {
                                      RemoteAddress = ep.Attributes("remoteAddress").First().Value,
                                      RemotePort = Convert.ToInt32(ep.Attributes("remotePort").First().Value),
                                      LocalAddress = ep.Attributes("localAddress").First().Value,
                                      LocalPort = Convert.ToInt32(ep.Attributes("localPort").First().Value),
                                      ConnectionState = ep.Attributes("connectionState").First().Value,
                                      Family = ep.Attributes("family").First().Value
                                  };
                }

                IEnumerable<System.Xml.Linq.XElement> rpcElements = from el in evtRecord.Descendants("rpc")
                                                                    select el;
                IEnumerable<RPCEndpoint> rpcEndpoints = null;
                if (rpcElements.Count() > 0)
                {
                    // StringBinding is taken from the rpc element's "name" attribute, not from an
                    // attribute of the same name.
                    rpcEndpoints = from ep in rpcElements
                                   select new RPCEndpoint
                                   {
                                       StringBinding = ep.Attributes("name").First().Value,
                                       UUID = ep.Attributes("uuid").First().Value,
                                       Endpoint = ep.Attributes("endpoint").First().Value,
                                       Annotation = ep.Attributes("annotation").First().Value,
                                   };
                }

                // sspi
                IEnumerable<System.Xml.Linq.XElement> sspiElements = from el in evtRecord.Descendants("sspi")
                                                                     select el;
                IEnumerable<SSPIData> sspiEndpoints = null;
                if (sspiElements.Count() > 0)
                {
                    // Unlike the other sections, SSPI values come from child elements rather than
                    // attributes, and status must be an integer.
                    sspiEndpoints = from ep in sspiElements
                                    select new SSPIData
                                    {
                                        Package = ep.Descendants("package").First().Value,
                                        ContextHandle = ep.Descendants("contextHandle").First().Value,
                                        CredentialHandle = ep.Descendants("credentialHandle").First().Value,
                                        Status = Convert.ToInt32(ep.Descendants("status").First().Value),
                                        NetworkSessionId = ep.Descendants("networkSessionId").First().Value
                                    };
                }

                // cifs
                IEnumerable<System.Xml.Linq.XElement> cifsElements = from el in evtRecord.Descendants("cifs")
                                                                     select el;
                IEnumerable<CIFSEndpoint> cifsEndpoints = null;
                if (cifsElements.Count() > 0)
                {
                    cifsEndpoints = from ep in cifsElements
                                    select new CIFSEndpoint
                                    {
                                        CifsPath = ep.Attributes("path").First().Value,
                                        CifsType = ep.Attributes("connectionType").First().Value
                                    };
                }


                // Event records carry no free-text message, so an empty string is stored in its
                // place.
                viList.Add(new EventRecord
                {
                    ID = id,
                    Description = description,
                    Level = level,
                    Pid = Convert.ToInt32(pid),
                    Process = processName,
                    Message = "",
                    Timestamp = timestamp,
                    ContextHandle = contextHandle,
                    Status = status,
                    Target = target,
                    TargetIP = targetIp,
                    CredentialHandle = credentialHandle,
                    IpEndpoints = ipEndpoints,
                    CifsEndpoints = cifsEndpoints,
                    RpcEndpoints = rpcEndpoints,
                    SspiData = sspiEndpoints
                });
            }
        }

        /// <summary>
        /// Adds each traceRecord as a row with only ID, description, level, timestamp and message
        /// set. Its process fields and endpoint sequences keep their defaults, so selecting one
        /// collapses the side panel.
        /// </summary>
        private void ParseTraceRecords(System.Xml.Linq.XDocument xmlDoc)
        {
            IEnumerable<System.Xml.Linq.XElement> traceRecords = from el in xmlDoc.Descendants("traceRecord")
                                                                 select el;
            foreach (System.Xml.Linq.XElement traceRecord in traceRecords)
            {
                System.Xml.Linq.XElement idElement = (from el in traceRecord.Descendants("id")
                                                      select el).First();
                int id = Convert.ToInt32(idElement.Value);

                System.Xml.Linq.XAttribute nameAttribute = idElement.Attribute("name");
                string description = nameAttribute != null ? nameAttribute.Value : "?";

                string level = (from el in traceRecord.Descendants("level")
                                select el).First().Value;
                DateTime timestamp = DateTime.Parse((from el in traceRecord.Descendants("timestamp")
                                                     select el).First().Value);
                // A trace record without a msg child makes First throw, which rejects the whole
                // file.
                string message = (from el in traceRecord.Descendants("msg")
                                  select el).First().Value;

                viList.Add(new EventRecord
                {
                    ID = id,
                    Description = description,
                    Level = level,
                    Message = message,
                    Timestamp = timestamp
                });
            }
        }
    }

    /// <summary>
    /// One row type for both kinds of record. The four sequences are either null or deferred
    /// queries over the source XML, which are enumerated again each time the row is selected.
    /// </summary>
    public class EventRecord
    {
        public int ID { get; set; }

        public string Description { get; set; }

        public string Level { get; set; }

        public int Pid { get; set; }

        public string CredentialHandle { get; set; }

        public string ContextHandle { get; set; }

        public string Process { get; set; }

        public string Message { get; set; }

        public DateTime Timestamp { get; set; }

        public string Status { get; set; }

        public string Target { get; set; }

        public string TargetIP { get; set; }

        public IEnumerable<EndPoint> IpEndpoints { get; set; }

        public IEnumerable<RPCEndpoint> RpcEndpoints { get; set; }

        public IEnumerable<CIFSEndpoint> CifsEndpoints { get; set; }

        public IEnumerable<SSPIData> SspiData { get; set; }
    }

    /// <summary>
    /// RPC details for one rpc element, copied into the RPC list when a row is selected.
    /// </summary>
    public class RPCEndpoint
    {
        public string StringBinding { get; set; }

        public string Endpoint { get; set; }

        public string UUID { get; set; }

        public string Annotation { get; set; }
    }

    /// <summary>
    /// A CIFS path and its connection type, read from the path and connectionType attributes.
    /// </summary>
    public class CIFSEndpoint
    {
        public string CifsPath { get; set; }

        public string CifsType { get; set; }
    }

    /// <summary>
    /// SSPI details of one sspi element. Status holds the integer parsed from its status child.
    /// </summary>
    public class SSPIData
    {
        public string Package { get; set; }

        public string ContextHandle { get; set; }

        public string DzContextHandle { get; set; }

        public string CredentialHandle { get; set; }

        public string DzCredentialHandle { get; set; }

        public string NetworkSessionId { get; set; }

        public string LogonId { get; set; }

        public int Status { get; set; }
    }

    /// <summary>
    /// One ipEndpoint element. The ports are parsed as integers, and the remaining values are kept
    /// as the attribute text.
    /// </summary>
    public class EndPoint
    {
        public string RemoteAddress { get; set; }

        public int RemotePort { get; set; }

        public string LocalAddress { get; set; }

        public int LocalPort { get; set; }

        public string ConnectionState { get; set; }

        public string Family { get; set; }
    }
}
