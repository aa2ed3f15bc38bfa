using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// Asked while joining a zone that gives the computer no role assignment: whether to create
    /// one (IsAccepted). When the Windows login role is required (IsCreateRoleRequired) users
    /// cannot log on without it, which the question says. Cancel stops the join.
    /// </summary>
    class AskCreateRoleAssignmentDialog : Form
    {
        private readonly Label m_question = new Label();
        private readonly RadioButton m_create = new RadioButton();
        private readonly RadioButton m_skip = new RadioButton();
        private bool m_isCreateRoleRequired;

        public AskCreateRoleAssignmentDialog()
        {
            Text = "Create Role Assignment";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 160);

            m_question.SetBounds(12, 12, 376, 52);
            m_create.Text = "&Create the role assignment for this computer";
            m_create.SetBounds(12, 68, 376, 20);
            m_create.Checked = true;
            m_skip.Text = "&Join without a role assignment";
            m_skip.SetBounds(12, 92, 376, 20);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.SetBounds(232, 126, 75, 23);
            cancel.SetBounds(313, 126, 75, 23);
            Controls.AddRange(new Control[] { m_question, m_create, m_skip, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            UpdateQuestion();
        }

        public bool IsCreateRoleRequired
        {
            get { return m_isCreateRoleRequired; }
            set
            {
                m_isCreateRoleRequired = value;
                UpdateQuestion();
            }
        }

        public bool IsAccepted
        {
            get { return m_create.Checked; }
        }

        private void UpdateQuestion()
        {
            m_question.Text = m_isCreateRoleRequired
                ? "No role assignment in this zone lets users log on to this computer (Windows login role). Without one, users cannot log on after the join."
                : "No role assignment in this zone applies to this computer yet.";
        }
    }
}
