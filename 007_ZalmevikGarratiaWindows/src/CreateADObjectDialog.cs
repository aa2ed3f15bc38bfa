using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows.Properties;

/// @addtogroup Windows.Forms
/// @{
namespace Zalmevik.Garratia.Windows
{
	/// <summary>
	/// Summary description for CreateADObject.
	/// </summary>
	public class CreateADObjectDialog : BaseForm
	{
	    private Label m_description;
		private Label m_typeLabel;
		private Label m_nameLabel;
		private Button m_okButton;
		private Button m_cancelButton;
        private ComboBox m_type;
        private TextBox m_name;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
        private HelpProvider m_helpProvider;
        DirectoryObject m_parent;
        Dictionary<string, ClassType> m_objectClasses;  // Object class in friendly name to structural object class type.
        string m_objectDn;

		/// <summary>
		/// Create a new dialog to create a new object under the given DirectoryObject container.
		/// </summary>
        /// <param name="parent">Parent object, which is create a new child object under.</param>
        /// <param name="objectClasses">
        /// The structural object class types allowed to be created under the given parent. The key in the dictionary
        /// is the friendly name of the object class while the value the object class' ClassType. The object 
        /// class types will in the specified order in the command dropdown menu.
        /// </param>
        public CreateADObjectDialog(DirectoryObject parent, Dictionary<string, ClassType> objectClasses)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            m_objectClasses = objectClasses;
            m_parent = parent;
            // The dropdown lists the dictionary keys, and CreateHandler maps the chosen text back
            // through the same dictionary, so keys must be unique friendly names.
            m_type.DataSource = new ArrayList(objectClasses.Keys);
            m_name.Focus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_description = new System.Windows.Forms.Label();
            this.m_typeLabel = new System.Windows.Forms.Label();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_type = new System.Windows.Forms.ComboBox();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_helpProvider = new System.Windows.Forms.HelpProvider();
            this.SuspendLayout();
            // 
            // m_description
            // 
            this.m_description.Location = new System.Drawing.Point(8, 8);
            this.m_description.Name = "m_description";
            this.m_description.Size = new System.Drawing.Size(264, 23);
            this.m_description.TabIndex = 0;
            this.m_description.Text = "Use this dialog to create a new AD object";
            // 
            // m_typeLabel
            // 
            this.m_typeLabel.Location = new System.Drawing.Point(8, 40);
            this.m_typeLabel.Name = "m_typeLabel";
            this.m_typeLabel.TabIndex = 5;
            this.m_typeLabel.Text = "&Type:";
            // 
            // m_nameLabel
            // 
            this.m_nameLabel.Location = new System.Drawing.Point(8, 72);
            this.m_nameLabel.Name = "m_nameLabel";
            this.m_nameLabel.Size = new System.Drawing.Size(104, 23);
            this.m_nameLabel.TabIndex = 3;
            this.m_nameLabel.Text = "&Name:";
            // 
            // m_okButton
            // 
            this.m_okButton.Enabled = false;
            this.m_okButton.Location = new System.Drawing.Point(120, 104);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.TabIndex = 7;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.CreateHandler);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(205, 104);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.TabIndex = 8;
            this.m_cancelButton.Text = "Cancel";
            // 
            // m_type
            // 
            this.m_type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_type.Location = new System.Drawing.Point(56, 40);
            this.m_type.Name = "m_type";
            this.m_type.Size = new System.Drawing.Size(224, 21);
            this.m_type.TabIndex = 6;
            this.m_type.TextChanged += new System.EventHandler(this.UpdateUIHandler);
            // 
            // m_name
            // 
            this.m_name.Location = new System.Drawing.Point(56, 72);
            this.m_name.MaxLength = 64;
            this.m_name.Name = "m_name";
            this.m_name.Size = new System.Drawing.Size(224, 21);
            this.m_name.TabIndex = 4;
            this.m_name.Text = "";
            this.m_name.TextChanged += new System.EventHandler(this.UpdateUIHandler);
            // 
            // CreateADObjectDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 135);
            this.Controls.Add(this.m_name);
            this.Controls.Add(this.m_type);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_nameLabel);
            this.Controls.Add(this.m_typeLabel);
            this.Controls.Add(this.m_description);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateADObject";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create new object";
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Gets the DN of the created child object.
        /// </summary>
        public string ObjectDn
        {
            get
            {
                return m_objectDn;
            }
        }

        /// <summary>
        /// Only allow to show Create button if object name is noe empty. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UpdateUIHandler(object sender, System.EventArgs e) 
		{
			// OK stays disabled until a type is chosen and the name is 1 to 64 characters,
			// matching the MaxLength of the name box.
			m_okButton.Enabled = m_type.Text.Length>0 && m_name.Text.Length>0 && m_name.Text.Length<=64;
		}

        /// <summary>
        /// Create a new child object by calling CreateChild on parent.
        /// </summary>
        void CreateHandler(object sender, System.EventArgs e) 
		{
			try
			{ 
                // The selected type text is the dictionary key; an empty selection would throw
                // KeyNotFoundException, which neither catch block handles.
                DirectoryObject newObject = m_parent.CreateChild(m_name.Text, m_objectClasses[m_type.Text]);
                // Save any existing modifications into AD objects.
                newObject.Commit();
                // Remember the DN of the created one so that user can
                // select the created one by accessing it through ObjectDn
                // property.
                m_objectDn = newObject.DN.ToString();
                // User clicked OK.
                DialogResult = DialogResult.OK;
			} 
			catch (ZalmevikException exp) 
			{
                // Both name and type are passed as format arguments, with the exception following
                // them.
                Log.Error("Failed to create an object {0} at {1}", m_name.Text, m_type.Text, exp);
                MessageBox.ShowError(exp.Message);
				m_name.Focus();
			}
			catch (UnauthorizedAccessException ex)
			{
				Log.Warning("Access denied when creating container", ex);
				// Access denied keeps the dialog open with a warning but does not return focus to
				// the name box.
				MessageBox.ShowWarning(Resources.ERROR_ACCESS_DENIED);
			}
		}
	}
}
/// @}
