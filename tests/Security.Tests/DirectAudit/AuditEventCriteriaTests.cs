extern alias gateway;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia;
using Security.Tests.Windows;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 029's audit event criteria control and its add-parameter dialogs, opened as the DirectAudit
    /// console's audit event query dialog (not in the tree) opens them, and 031's QueryEvent and
    /// AuditEventMetaData behind them. No SQL Server runs here: the management database connection
    /// points at a closed port on this machine.
    /// </summary>
    [Collection("UI")]
    public class AuditEventCriteriaTests
    {
        // Parameter types as the audit store databases report them (029's AuditEventParamType).
        private const int UShort = 0, String = 7, Guid = 10;

        /// <summary>
        /// An audit store database as the console lists it; only its id and names are read here.
        /// </summary>
        private class AuditDatabase : Database
        {
            public AuditDatabase(int id) : base(null, id) { }
            public override string ServerName { get { return "localhost"; } }
            public override string DatabaseName { get { return "DAAudit"; } }
        }

        private static Connection UnreachableManagementDatabase()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Connection("127.0.0.1," + port, "DirectAudit", null, "sa", "secret");
        }

        /// <summary>
        /// AuditEventMetaData loads the event parameters (name and type) and event groups from the
        /// audit store databases once per process and serves them from its cache. With no SQL
        /// Server here, the cache is given what such a load leaves in it.
        /// </summary>
        private static void AuditStoreMetaDataLoaded()
        {
            Func<string, object> field = name => typeof(AuditEventMetaData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var parameters = (Dictionary<string, int>)field("dictAllParams");
            parameters["ticket"] = String;
            parameters["zone"] = String;
            parameters["port"] = UShort;
            parameters["session"] = Guid;
            var groups = (List<string>)field("allEventGroups");
            foreach (string group in new[] { "Login Event", "Windows Authorization" })
            {
                if (!groups.Contains(group))
                {
                    groups.Add(group);
                }
            }
            typeof(AuditEventMetaData).GetField("DataLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        private static string MessageText(Form box)
        {
            // Mono's message box form keeps its text here.
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return text != null ? (string)text.GetValue(box) : box.Text;
        }

        private static void Pick(ComboBox box, string text)
        {
            box.SelectedIndex = box.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == text);
        }

        /// <summary>
        /// Opens the criteria control in a form; its load lists the audit store databases through
        /// the unreachable management database, which fails (Mono reports it on the console) and
        /// leaves the control without databases, as the console's control is when none answers.
        /// </summary>
        private static void WithCriteria(Action<AuditEventCriteria, Form> steps)
        {
            // The failed load surfaces as a thread exception. A snap-in created by an earlier test
            // (089's) leaves its handler on Application.ThreadException; it is set aside here so the
            // failure is only reported, as in a console with no handler.
            FieldInfo handlers = typeof(Application).GetField("ThreadException", BindingFlags.NonPublic | BindingFlags.Static);
            object earlier = handlers.GetValue(null);
            handlers.SetValue(null, null);
            AuditEventCriteria criteria = new AuditEventCriteria(UnreachableManagementDatabase());
            using (Form form = new Form { Width = 600, Height = 600 })
            {
                form.Controls.Add(criteria);
                try
                {
                    form.Show();
                    Application.DoEvents();
                    steps(criteria, form);
                }
                finally
                {
                    form.Close();
                    handlers.SetValue(null, earlier);
                }
            }
        }

        [Fact]
        public void AuditEventCriteria_SetQueryCriteria_HandsTheQueryItsTimeAqlTypesResultRoleAndParameters()
        {
            AuditStoreMetaDataLoaded();
            WithCriteria((criteria, form) =>
            {
                ModalDriver.Find<TextBox>(form, "m_userName").Text = "bob";
                ModalDriver.Find<CheckBox>(form, "cb_eventTime").Checked = true;
                Pick(ModalDriver.Find<ComboBox>(form, "m_timeNormalOpList"), "Is after");
                ModalDriver.Find<DateTimePicker>(form, "m_firstDate").Value = new DateTime(2026, 3, 2);
                ModalDriver.Find<DateTimePicker>(form, "m_firstTime").Value = new DateTime(2026, 3, 2, 8, 30, 0);
                ModalDriver.Find<CheckBox>(form, "cb_eventType").Checked = true;
                ModalDriver.Find<TextBox>(form, "txtBox_eventTypes").Text = "Login Event;Windows Authorization";
                ModalDriver.Find<CheckBox>(form, "cb_eventLevel").Checked = true;
                ModalDriver.Find<CheckBox>(form, "cb_eventRole").Checked = true;
                ModalDriver.Find<ComboBox>(form, "comboBox_eventRole").Text = "auditors";
                ModalDriver.Find<CheckBox>(form, "cb_eventParams").Checked = true;
                ModalDriver.Find<TextBox>(form, "txtBox_eventParams").Text = "( ticket = T1 ; T2 )(port=8080)";

                List<string> shown = new List<string>();
                Timer box = ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { shown.Add(MessageText(f)); f.Close(); });
                criteria.SetQueryCriteria();
                box.Stop();

                Assert.Empty(shown);
                Assert.False(criteria.InvalidInput);
                Assert.True(criteria.TimeCriteriaValidated);
                Assert.Equal("bob", criteria.UserName);
                // The time goes into the AQL in UTC.
                string after = new DateTime(2026, 3, 2, 8, 30, 0).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                Assert.Equal("1 type = shellui, wingui, x11gui; time  is after " + after + "Z", criteria.AqlString);
                Assert.Equal("Login Event;Windows Authorization", criteria.EventType);
                // Ticking the result box picks its first item.
                Assert.Equal("Failed", criteria.EventLevel);
                Assert.Equal("auditors", criteria.EventRole);
                Assert.Equal("(ticket=T1;T2)(port=8080)", criteria.EventParams);
            });
        }

        [Theory]
        [InlineData("(port=70000)", "Parameter 'port' value '70000' is not of UShort data type or is out of range of that type.")]
        [InlineData("(session=42)", "Parameter 'session' value '42' is not of Guid data type or is out of range of that type.")]
        [InlineData("(user=bob)", "Parameter name 'user' is not found.")]
        [InlineData("()", "No value entered for parameter '()'.")]
        [InlineData("(ticket=T1) (port=1)", "Invalid event parameter format: '(ticket=T1) (port=1)'")]
        public void AuditEventCriteria_RefusesParametersThatAreUnknownMalformedOrNotOfTheirType(string parameters, string error)
        {
            AuditStoreMetaDataLoaded();
            WithCriteria((criteria, form) =>
            {
                ModalDriver.Find<CheckBox>(form, "cb_eventParams").Checked = true;
                ModalDriver.Find<TextBox>(form, "txtBox_eventParams").Text = parameters;
                List<string> shown = new List<string>();
                Timer box = ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { shown.Add(MessageText(f)); f.Close(); });

                criteria.SetQueryCriteria();
                box.Stop();

                Assert.True(criteria.InvalidInput);
                Assert.Null(criteria.EventParams);
                Assert.Equal(new[] { error }, shown.ToArray());
            });
        }

        [Fact]
        public void AuditEventCriteria_ParameterButton_RestoresTheSavedTicketAndAddsTheZone()
        {
            AuditStoreMetaDataLoaded();
            WithCriteria((criteria, form) =>
            {
                ModalDriver.Find<CheckBox>(form, "cb_eventParams").Checked = true;
                TextBox parameters = ModalDriver.Find<TextBox>(form, "txtBox_eventParams");
                parameters.Text = "(ticket=T-100)";
                string restored = null;
                ModalDriver.Drive(f => f is AddAuditEventParamDialog2, f =>
                {
                    restored = ModalDriver.Find<TextBox>(f, "txtBox_ticketValue").Text;
                    ModalDriver.Find<CheckBox>(f, "cb_zone").Checked = true;
                    ModalDriver.Find<TextBox>(f, "txtBox_zoneValue").Text = "Europe";
                    ModalDriver.Find<Button>(f, "btn_OK").PerformClick();
                });

                ModalDriver.Find<Button>(form, "btn_eventParams").PerformClick();

                Assert.Equal("T-100", restored);
                Assert.Equal("(ticket=T-100)(zone=Europe)", parameters.Text);
            });
        }

        [Fact]
        public void AddAuditEventParamDialog_OK_ChecksEachValueAgainstItsTypeAndJoinsTheRows()
        {
            AuditStoreMetaDataLoaded();
            Connection connection = UnreachableManagementDatabase();
            Dictionary<string, int> parameterTypes = AuditEventMetaData.GetAllEventParams(connection, new Database[0]);
            List<string> errors = new List<string>();
            bool offeredTwice = true, valueEnabled = false;
            string parameters = null;
            DialogResult result = DialogResult.None;

            using (AddAuditEventParamDialog dialog = new AddAuditEventParamDialog(connection, new Database[0], parameterTypes, ""))
            {
                ModalDriver.Drive(f => f == dialog, f =>
                {
                    Pick(ModalDriver.Find<ComboBox>(f, "comboBox_paramName1"), "port");
                    // A name picked in one row is no longer offered in the others.
                    offeredTwice = ModalDriver.Find<ComboBox>(f, "comboBox_paramName2").Items.Contains("port");
                    TextBox port = ModalDriver.Find<TextBox>(f, "txtBox_paramValue1");
                    valueEnabled = port.Enabled;
                    port.Text = "8080;70000";
                    Timer box = ModalDriver.Drive(m => m.GetType().Name == "MessageBoxForm", m => { errors.Add(MessageText(m)); m.Close(); });
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                    box.Stop();

                    port.Text = "8080;443";
                    Pick(ModalDriver.Find<ComboBox>(f, "comboBox_paramName2"), "ticket");
                    ModalDriver.Find<TextBox>(f, "txtBox_paramValue2").Text = " T1 ";
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                });
                result = dialog.ShowDialog();
                parameters = dialog.EventParams;
            }

            Assert.False(offeredTwice);
            Assert.True(valueEnabled);
            Assert.Equal(new[] { "Parameter 'port' value '70000' is not of UShort data type or is out of range of that type." }, errors.ToArray());
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("(port=8080;443)(ticket=T1)", parameters);
        }

        [Fact]
        public void QueryEvent_ShowsEachEventColumnOnceAndRunsNothingBeforeItsRowsAreRead()
        {
            QueryEvent query = new QueryEvent(UnreachableManagementDatabase(), "Failed logins", "", "<All Users>", "<All Machines>",
                "Login Event", "Failed", "", "");
            ICollection<Property> common, uncommon;
            query.GetOutputPhaseProperties(0, out common, out uncommon);

            Assert.Equal(new[] { "User", "Machine", "Time", "Event", "Description", "Result" }, common.Select(p => p.Name).ToArray());
            Assert.Empty(uncommon);

            IEnumerable<Output> rows = query.Run(1, null, false);
            Assert.Equal("<All Users>", query.User);
            // Reading the rows lists the audit store databases, which the unreachable management
            // database refuses.
            Assert.ThrowsAny<DirectAuditException>(() => rows.First());
        }

        [Fact]
        public void AuditEventMetaData_AFailingDatabaseLeavesTheRolesEmptyButTheEventLookupReportsIt()
        {
            Connection connection = UnreachableManagementDatabase();
            Database[] databases = { new AuditDatabase(3) };

            Assert.Empty(AuditEventMetaData.GetAllEventRoles(connection, databases));
            Assert.ThrowsAny<DirectAuditException>(() =>
                AuditEventMetaData.LookupCategoryEventIds(connection, databases, new List<string> { "Login Event" }, null, "Failed"));
        }

        // No audit store database answers when the event metadata is first loaded: the caller is
        // told, and the failed load is not kept, so the next call asks the databases again.
        [Fact]
        public void AuditEventMetaData_AFirstLoadNoDatabaseAnswersIsReportedAndNotKept()
        {
            typeof(AuditEventMetaData).GetField("DataLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Connection connection = UnreachableManagementDatabase();
            Database[] databases = { new AuditDatabase(3) };

            Assert.ThrowsAny<DirectAuditException>(() => AuditEventMetaData.GetAllEventGroups(connection, databases, true));
            Assert.ThrowsAny<DirectAuditException>(() => AuditEventMetaData.GetAllEventGroups(connection, databases, true));
        }

        [Fact]
        public void RoleLoader_AsksEachAuditStoreDatabaseOnceForItsRoles()
        {
            Connection connection = UnreachableManagementDatabase();
            Database[] databases = { new AuditDatabase(3), new AuditDatabase(4) };
            object loader = Activator.CreateInstance(typeof(AuditEventCriteria).GetNestedType("RoleDataLoader", BindingFlags.NonPublic), true);
            MethodInfo run = loader.GetType().GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic);
            // Each database asked for its roles fails, and each failure is logged once.
            int asked = 0;
            RawTrace handler = (type, global, operation, method, format, args) =>
            {
                if (method != null && method.Name == "LoadAllEventRoles" && format.StartsWith("Failed to retrieve data from db"))
                {
                    asked++;
                }
            };
            LoggingLevel old = Log.LoggingLevel;
            // Raw handlers that other parts loaded into this test process set the level from log4net: set them aside.
            FieldInfo rawField = typeof(Log).GetField("RawTraceListeners", BindingFlags.Static | BindingFlags.NonPublic);
            object others = rawField.GetValue(null);
            rawField.SetValue(null, null);
            Log.RawTraceListeners += handler;
            try
            {
                Log.LoggingLevel = LoggingLevel.Warning;
                run.Invoke(loader, new object[] { new object[] { connection, databases } });
            }
            finally
            {
                Log.LoggingLevel = old;
                rawField.SetValue(null, others);
            }

            Assert.Equal(databases.Length, asked);
        }
    }
}
