/*
 * Subclasses the shared wizard summary page and adds only designer settings that turn off help
 * display on the inherited header and body panels.
 */
using System.Windows.Forms;

using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic.Api;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    public partial class SummaryPage : Zalmevik.DirectAudit.Common.Wizards.SummaryPage
    {
        public SummaryPage() : base()
        {
            // Runs after the base constructor, so the inherited panels and help provider it
            // configures already exist.
            InitializeComponent();
        }
    }
}
