extern alias gateway;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Security.Tests.Windows;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// The DirectAudit consoles' query editors (029): the AQL builder with its add-criteria dialog
    /// and criteria controls, which turn the user's choices into the AQL the gateway query engine
    /// parses, and the alert query builder, whose query the alert logic turns into SQL.
    /// </summary>
    [Collection("UI")]
    public class QueryBuilderTests
    {
        private static void Pick(ComboBox box, string text)
        {
            box.SelectedIndex = box.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == text);
        }

        /// <summary>
        /// Shows the control in a form, runs the user's steps once it is shown, then closes it.
        /// </summary>
        private static void RunInForm(Control control, Action<Form> steps)
        {
            using (Form form = new Form { Width = 600, Height = 600 })
            {
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.Shown += (s, e) =>
                {
                    try
                    {
                        steps(form);
                    }
                    finally
                    {
                        form.Close();
                    }
                };
                Application.Run(form);
            }
        }

        [Fact]
        public void AqlBuilder_AddCriteria_TurnsTheChosenOperatorAndValueIntoTheGatewayPredicate()
        {
            AqlBuilder builder = new AqlBuilder(AqlCommand.Parse("aql1.0 type=wingui, shellui"), null);
            string changed = null;
            builder.AqlChanged += (s, e) => changed = e.Aql;

            RunInForm(builder, form =>
            {
                ModalDriver.Drive(f => f is AddCriteria, f =>
                {
                    Pick(ModalDriver.Find<ComboBox>(f, "m_attrBox"), "User");
                    Pick(ModalDriver.Find<ComboBox>(f, "m_opBox"), "Starts with");
                    ModalDriver.Find<TextBox>(f, "m_valTxt").Text = "adm";
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                });
                ModalDriver.Find<Button>(form, "m_btnAddCriteria").PerformClick();
            });

            Assert.Equal("aql1.0 type= shellui, wingui; user = \"adm*\"", builder.Aql);
            Assert.Equal(builder.Aql, changed);
            // The gateway parses the text back into a starts-with predicate on the user.
            TargetType parsed = AqlCommand.Parse(builder.Aql).TargetTypes.First();
            StringPredicate predicate = (StringPredicate)Filter.GetNotFiltersAndPredicates(parsed.Filter).Values.First().First();
            Assert.Equal(StringPredicate.FilterType.StartsWith, predicate.Type);
            Assert.Equal(new[] { "adm*" }, predicate.TargetStrings);
        }

        [Fact]
        public void AqlBuilder_EditCriteria_OpensTheCriterionAndReplacesItWithTheEditedOne()
        {
            AqlBuilder builder = new AqlBuilder(AqlCommand.Parse("aql1.0 type=wingui; user != \"adm*\""), null);
            string shownOperator = null, shownValue = null;

            RunInForm(builder, form =>
            {
                ModalDriver.Drive(f => f is AddCriteria, f =>
                {
                    shownOperator = ModalDriver.Find<ComboBox>(f, "m_opBox").Text;
                    TextBox value = ModalDriver.Find<TextBox>(f, "m_valTxt");
                    shownValue = value.Text;
                    value.Text = "root";
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                });
                ListView criteria = ModalDriver.Find<ListView>(form, "m_criteriaList");
                criteria.Items[0].Selected = true;
                ModalDriver.Find<Button>(form, "m_btnEditCriteria").PerformClick();
            });

            // The dialog shows the starts-with operator with the value the user typed (no "*").
            Assert.Equal("Not starts with", shownOperator);
            Assert.Equal("adm", shownValue);
            Assert.Equal("aql1.0 type= wingui; user != \"root*\"", builder.Aql);
        }

        [Theory]
        [InlineData("admins", false)]
        [InlineData("admins@corp.example", true)]
        public void AqlBuilder_GroupCriteriaMustNameTheGroupInUpnForm(string group, bool added)
        {
            AqlBuilder builder = new AqlBuilder(AqlCommand.Parse("aql1.0 type=wingui"), null, true);
            bool refused = false;

            RunInForm(builder, form =>
            {
                ModalDriver.Drive(f => f is AddCriteria, f =>
                {
                    Pick(ModalDriver.Find<ComboBox>(f, "m_attrBox"), "Group");
                    ModalDriver.Find<TextBox>(f, "m_valTxt").Text = group;
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                });
                Timer box = ModalDriver.Drive(m => m.GetType().Name == "MessageBoxForm", m => { refused = true; m.Close(); });
                ModalDriver.Find<Button>(form, "m_btnAddCriteria").PerformClick();
                box.Stop();
            });

            Assert.Equal(!added, refused);
            Assert.Equal(added ? "aql1.0 type= wingui; group = \"" + group + "\"" : "aql1.0 type= wingui", builder.Aql);
        }

        [Fact]
        public void AqlBuilder_AVetoedRemoveLeavesTheCriteriaAndTheQuery()
        {
            AqlBuilder builder = new AqlBuilder(AqlCommand.Parse("aql1.0 type=wingui; user = \"bob\""), null);
            bool asked = false;
            builder.fnCanModify += () => { asked = true; return false; };

            RunInForm(builder, form =>
            {
                ListView criteria = ModalDriver.Find<ListView>(form, "m_criteriaList");
                criteria.Items[0].Selected = true;
                ModalDriver.Find<Button>(form, "m_btnRemoveCriteria").PerformClick();
                Assert.Equal(1, criteria.Items.Count);
            });

            Assert.True(asked);
            Assert.Equal("aql1.0 type= wingui; user = \"bob\"", builder.Aql);
        }

        [Theory]
        [InlineData("aql1.0 type=win", "aql1.0 type=wingui")]
        [InlineData("aql1.0 type=wingui; us", "aql1.0 type=wingui; user")]
        public void AqlTextBox_CtrlSpaceCompletesTheWordAtTheCaret(string typed, string completed)
        {
            AqlTextBox box = new AqlTextBox();
            string text = null;

            RunInForm(box, form =>
            {
                TextBox inner = ModalDriver.All(box).OfType<TextBox>().First();
                box.Text = typed;
                inner.SelectionStart = typed.Length;
                // The person presses Ctrl+Space in the query box.
                KeyEventArgs key = new KeyEventArgs(Keys.Space | Keys.Control);
                typeof(AqlTextBox).GetMethod("aqlTextbox_KeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(box, new object[] { inner, key });
                Assert.True(key.SuppressKeyPress);
                text = box.Text;
            });

            Assert.Equal(completed, text);
        }

        [Fact]
        public void TimeCriteria_BetweenTakesTheBoundsInTimeOrderWhateverOrderTheyAreEntered()
        {
            DateTimePredicateFactory factory = (DateTimePredicateFactory)new Plugins().CreatePredicateFactory("wingui", "time");
            TimeCriteria criteria = new TimeCriteria(factory);
            DateTimePredicate predicate = null;

            RunInForm(criteria, form =>
            {
                Pick(ModalDriver.Find<ComboBox>(form, "m_timeNormalOpList"), "Is between");
                ModalDriver.Find<DateTimePicker>(form, "m_firstDate").Value = new DateTime(2026, 3, 9);
                ModalDriver.Find<DateTimePicker>(form, "m_firstTime").Value = new DateTime(2026, 3, 9, 18, 0, 0);
                ModalDriver.Find<DateTimePicker>(form, "m_secondDate").Value = new DateTime(2026, 3, 2);
                ModalDriver.Find<DateTimePicker>(form, "m_secondTime").Value = new DateTime(2026, 3, 2, 8, 30, 0);
                Assert.True(criteria.ValidateCriteria());
                predicate = (DateTimePredicate)criteria.GetFilter();
            });

            Assert.Equal(new DateTime(2026, 3, 2, 8, 30, 0), predicate.FirstTime);
            Assert.Equal(new DateTime(2026, 3, 9, 18, 0, 0), predicate.SecondTime);
            Assert.Equal("time is between 2026-03-02 08:30:00 and 2026-03-09 18:00:00", predicate.ToAqlDisplayString(false));
        }

        [Fact]
        public void TimeCriteria_EqualBetweenBoundsAreRefused()
        {
            DateTimePredicateFactory factory = (DateTimePredicateFactory)new Plugins().CreatePredicateFactory("wingui", "time");
            TimeCriteria criteria = new TimeCriteria(factory);
            bool valid = true;
            bool shown = false;

            RunInForm(criteria, form =>
            {
                Pick(ModalDriver.Find<ComboBox>(form, "m_timeNormalOpList"), "Is between");
                DateTime moment = new DateTime(2026, 3, 2, 8, 30, 0);
                foreach (string name in new[] { "m_firstDate", "m_firstTime", "m_secondDate", "m_secondTime" })
                {
                    ModalDriver.Find<DateTimePicker>(form, name).Value = moment;
                }
                Timer driver = ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { shown = true; f.Close(); });
                valid = criteria.ValidateCriteria();
                driver.Stop();
            });

            Assert.False(valid);
            Assert.True(shown);
        }

        [Theory]
        [InlineData("sessionid", "0d3c7f3e-4c3b-4a55-9a51-0c8f1e3b8a10", true)]
        [InlineData("sessionid", "not-a-guid", false)]
        [InlineData("user", "not-a-guid", true)]
        public void StringCriteria_SessionIdsMustBeGuids(string keyword, string value, bool valid)
        {
            StringPredicateFactory factory = (StringPredicateFactory)new Plugins().CreatePredicateFactory("wingui", keyword);
            StringCriteria criteria = new StringCriteria(factory);
            bool result = !valid;
            bool warned = false;

            RunInForm(criteria, form =>
            {
                ModalDriver.Find<TextBox>(form, "m_valTxt").Text = value;
                Timer driver = ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", f => { warned = true; f.Close(); });
                result = criteria.ValidateCriteria();
                driver.Stop();
            });

            Assert.Equal(valid, result);
            Assert.Equal(!valid, warned);
        }

        private const string AlertDictionary =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<QueryDataSources xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n" +
            "  <QueryDataSource><Name>Logins</Name><DisplayName>Login events</DisplayName><InternalName>dbo.AlertLogins</InternalName>\n" +
            "    <DataElements>\n" +
            "      <QueryDataElement><DisplayName>User</DisplayName><Description>Who logged in</Description><InternalName>UserName</InternalName>\n" +
            "        <AllowedOperators><string>is</string><string>isnot</string><string>hasvalue</string></AllowedOperators><Quoted>true</Quoted><Type>System.String</Type></QueryDataElement>\n" +
            "      <QueryDataElement><DisplayName>Port</DisplayName><Description>Client port</Description><InternalName>Port</InternalName>\n" +
            "        <AllowedOperators><string>is</string><string>isgreaterthan</string></AllowedOperators><Quoted>false</Quoted><Type>System.Int32</Type></QueryDataElement>\n" +
            "    </DataElements></QueryDataSource>\n" +
            "</QueryDataSources>\n";

        [Fact]
        public void AlertQueryBuilder_BuildsTheQueryTheAlertLogicTurnsIntoSql()
        {
            // The alert logic reads its data dictionary from beside its own assembly.
            string dictionary = Path.Combine(Path.GetDirectoryName(typeof(AlertQuery).Assembly.Location), "AlertQueryDataDictionary.xml");
            File.WriteAllText(dictionary, AlertDictionary);
            AlertQueryBuilder builder = new AlertQueryBuilder();

            RunInForm(builder, form =>
            {
                ModalDriver.Drive(f => f is AddAlertCriteria, f =>
                {
                    Pick(ModalDriver.Find<ComboBox>(f, "m_attrBox"), "User");
                    Pick(ModalDriver.Find<ComboBox>(f, "m_opBox"), "isnot");
                    ModalDriver.Find<TextBox>(f, "m_valTxt").Text = "svc_backup";
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                });
                ModalDriver.Find<Button>(form, "m_btnAddCriteria").PerformClick();
                ModalDriver.Find<Button>(form, "m_btnLogicalAnd").PerformClick();
                ModalDriver.Drive(f => f is AddAlertCriteria, f =>
                {
                    Pick(ModalDriver.Find<ComboBox>(f, "m_attrBox"), "Port");
                    Pick(ModalDriver.Find<ComboBox>(f, "m_opBox"), "isgreaterthan");
                    ModalDriver.Find<TextBox>(f, "m_valTxt").Text = "1024";
                    ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                });
                ModalDriver.Find<Button>(form, "m_btnAddCriteria").PerformClick();
            });

            Assert.Equal("return Logins where User isnot \"svc_backup\" AND Port isgreaterthan 1024", builder.Query);
            Assert.Equal("SELECT * FROM dbo.AlertLogins WHERE UserName<>'svc_backup' AND Port>1024", AlertQuery.AlertQueryToSql(builder.Query));
        }

        // A data source that lists no data elements: the dialog offers no attribute, so OK has no
        // criteria to check and leaves the dialog open.
        [Fact]
        public void AddAlertCriteria_OK_WithNoAttributeToPickLeavesTheDialogOpen()
        {
            Exception failure = null;
            DialogResult afterOk = DialogResult.OK;
            using (AddAlertCriteria dialog = new AddAlertCriteria(null, new QueryDataElement[0]))
            {
                ModalDriver.Drive(f => f == dialog, f =>
                {
                    try
                    {
                        ModalDriver.Find<Button>(f, "m_btnOK").PerformClick();
                        afterOk = f.DialogResult;
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    f.Close();
                });
                dialog.ShowDialog();
            }

            Assert.Null(failure);
            Assert.Equal(DialogResult.None, afterOk);
        }

        [Theory]
        [InlineData(true, "User is \"svc backup\"", "svc backup")]
        [InlineData(false, "Port is 1024", "1024")]
        [InlineData(true, "User hasvalue", "")]
        public void AlertStringCriteria_ReadsTheValueBackOutOfTheCriteriaText(bool quoted, string text, string value)
        {
            string attribute = text.Split(' ')[0];
            AlertStringCriteria criteria = new AlertStringCriteria(attribute, new[] { "is", "hasvalue" }, quoted);
            string shown = null, rebuilt = null;

            RunInForm(criteria, form =>
            {
                criteria.Criteria = text;
                shown = ModalDriver.Find<TextBox>(form, "m_valTxt").Text;
                rebuilt = criteria.Criteria;
            });

            Assert.Equal(value, shown);
            Assert.Equal(text, rebuilt);
        }

        [Fact]
        public void AlertTimeCriteria_KeepsTheTimeOfDayOfTheCriteriaText()
        {
            string text = "Time isgreaterthan \"" + new DateTime(2024, 3, 5, 14, 30, 15) + "\"";
            AlertTimeCriteria criteria = new AlertTimeCriteria("Time", new[] { "isgreaterthan" });
            string rebuilt = null;

            RunInForm(criteria, form =>
            {
                criteria.Criteria = text;
                rebuilt = criteria.Criteria;
            });

            Assert.Equal(text, rebuilt);
        }
    }
}
