/*
 * A wizard page that builds a list of collector computer names to use as an incoming-collector
 * filter. Add opens a directory picker limited to computers; each picked name is added once, and
 * the list is then sorted. Remove deletes the highlighted rows, and its button is enabled only
 * while at least one row is selected. IncomingCollectors returns every name in the list, whether
 * it is highlighted or not.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.Controls;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
	public class IncomingCollectorPage : WizardPage
	{
        #region Constructors and destructors

        /// <summary>
        /// 0 is the index of the computer icon that InitializeComponent places in m_imageList.
        /// </summary>
        private const int COMPUTER_ICON = 0;
        public IncomingCollectorPage(Connection connection)
			: base()
		{
			InitializeComponent();

			//
			// Store connection info.
			//
			m_connection = connection;
		}

		#endregion Constructors and destructors

		#region Public properties

		/// <summary>
		/// Gets list of incoming filters selected.
		/// </summary>
		public IList<string> IncomingCollectors
		{
			// Reads all rows, not only the highlighted ones, in their current ascending order. An
			// empty list gives an empty array, not null.
			get
			{
				//
				// Get selected items.
				//
				ListView.ListViewItemCollection items = m_collectorList.Items;
				int numItems = items.Count;
				string[] collectors = new string[numItems];
				for (int i = 0; i < numItems; i++)
				{
					collectors[i] = items[i].Text;
				}

				return collectors;
			}
		}

		#endregion Public properties

		#region Event handlers

		/// <summary>
		/// Updates UI elements when one of the collectors is selected.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event data.</param>
		private void m_collectorList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Remove starts disabled, as set in InitializeComponent, and is enabled only while a
			// row is selected.
			m_removeCollectorButton.Enabled = m_collectorList.SelectedItems.Count > 0;
		}

		/// <summary>
		/// Launches a dialog to let user to pick collectors.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event data.</param>
		private void m_addCollectorButton_Click(object sender, System.EventArgs e)
		{
			//
			// Show a object picker dialog.
			//
			IncomingCollectorPicker picker = new IncomingCollectorPicker();
			if (picker.ShowDialog(this) == DialogResult.OK)
			{
				//
				// User picked a collector.
				//
				foreach (string collector in picker.SelectedCollectors)
				{
					Log.Verbose("Collector: {0}", collector);

					// Empty names from the picker are skipped and never become blank rows.
					if (!String.IsNullOrEmpty(collector))
					{
						// Each item's Name is set to the collector name, so this key lookup stops
						// duplicates; picking HOST01 twice leaves one row. ListView key lookups
						// ignore case.
						if (!m_collectorList.Items.ContainsKey(collector))
						{
							// Image index 0 shows the computer icon next to the name.
							ListViewItem item = new ListViewItem(collector, 0);
                            item.Name = collector;
							m_collectorList.Items.Add(item);
						}
					}
				}

				//
				// Sort alphabetically.
				//
				m_collectorList.Sort();
			}
		}

		/// <summary>
		/// Removes a collector from the list.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event data.</param>
		private void m_removeCollectorButton_Click(object sender, System.EventArgs e)
		{
			// BeginUpdate stops the list from redrawing while rows are removed; the finally block
			// makes sure EndUpdate runs even if a removal throws.
			m_collectorList.BeginUpdate();
			try
			{
				foreach (ListViewItem item in m_collectorList.SelectedItems)
				{
					item.Remove();
				}
			}
			finally
			{
				m_collectorList.EndUpdate();
			}
		}
		#endregion Event handlers

		#region Dispose pattern implementation

		/// <summary></summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion Dispose pattern implementation

		#region Windows Form Designer generated code

		/// <summary>
		/// Sets up a single-column list view in Details mode with ascending sorting and an icon
		/// list loaded from resources. The list and both buttons sit in a group box on the main
		/// panel, and the selection and click events are wired here.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IncomingCollectorPage));
            this.m_collectorList = new Zalmevik.DirectAudit.Common.Controls.CustomListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_removeCollectorButton = new System.Windows.Forms.Button();
            this.m_addCollectorButton = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.groupBox1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_collectorList
            // 
            this.m_collectorList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.m_collectorList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.m_collectorList.FullRowSelect = true;
            this.m_collectorList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_collectorList.HideSelection = false;
            this.m_collectorList.Location = new System.Drawing.Point(11, 19);
            this.m_collectorList.Name = "m_collectorList";
            this.m_collectorList.Size = new System.Drawing.Size(421, 159);
            this.m_collectorList.SmallImageList = this.m_imageList;
            this.m_collectorList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_collectorList.TabIndex = 9;
            this.m_collectorList.UseCompatibleStateImageBehavior = false;
            this.m_collectorList.View = System.Windows.Forms.View.Details;
            this.m_collectorList.SelectedIndexChanged += new System.EventHandler(this.m_collectorList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Machine Name";
            this.columnHeader1.Width = 200;
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "computer.ico");
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_removeCollectorButton);
            this.groupBox1.Controls.Add(this.m_addCollectorButton);
            this.groupBox1.Controls.Add(this.m_collectorList);
            this.groupBox1.Location = new System.Drawing.Point(0, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(442, 213);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Incoming Collectors Filter";
            // 
            // m_removeCollectorButton
            // 
            this.m_removeCollectorButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.m_removeCollectorButton.Enabled = false;
            this.m_removeCollectorButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_removeCollectorButton.Location = new System.Drawing.Point(357, 184);
            this.m_removeCollectorButton.Name = "m_removeCollectorButton";
            this.m_removeCollectorButton.Size = new System.Drawing.Size(75, 23);
            this.m_removeCollectorButton.TabIndex = 14;
            this.m_removeCollectorButton.Text = "&Remove";
            this.m_removeCollectorButton.UseVisualStyleBackColor = true;
            this.m_removeCollectorButton.Click += new System.EventHandler(this.m_removeCollectorButton_Click);
            // 
            // m_addCollectorButton
            // 
            this.m_addCollectorButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.m_addCollectorButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_addCollectorButton.Location = new System.Drawing.Point(276, 184);
            this.m_addCollectorButton.Name = "m_addCollectorButton";
            this.m_addCollectorButton.Size = new System.Drawing.Size(75, 23);
            this.m_addCollectorButton.TabIndex = 13;
            this.m_addCollectorButton.Text = "&Add...";
            this.m_addCollectorButton.UseVisualStyleBackColor = true;
            this.m_addCollectorButton.Click += new System.EventHandler(this.m_addCollectorButton_Click);
            // 
            // IncomingCollectorPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "IncomingCollectorPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code

		#region Private classes

		/// <summary>
		/// A multi-select directory picker that shows only computers, across the downlevel scope
		/// and several uplevel domain scopes. It also asks for each object's SID and SAM account
		/// name.
		/// </summary>
		private class IncomingCollectorPicker : ObjectPicker
		{
			#region Constructors and destructors

			/// <summary>
			/// Creates a new instance of the object picker dialog.
			/// </summary>
			public IncomingCollectorPicker()
				: base()
			{
				Zalmevik.Garratia.Windows.Scope scope = new Zalmevik.Garratia.Windows.Scope();
				Options = ObjectPickerOptions.MultipleSelect;
				scope.Types = ObjectPickerScopeType.Downlevel |
					ObjectPickerScopeType.UplevelEnterpriseDomain |
					ObjectPickerScopeType.UplevelJoinedDomain |
					ObjectPickerScopeType.UplevelBuiltInDomain |
					ObjectPickerScopeType.UplevelExternalUpInForest;
				scope.Flags = ObjectPickerScopeFlag.WantProviderLdap | ObjectPickerScopeFlag.DefaultFilterComputers;
				scope.UpLevelFilters = ObjectPickerUplevelFilter.ComputersFilter;
				Scopes.Add(scope);

				AdditionalAttributes.Add(Zalmevik.Garratia.DirectoryServices.AttributeType.ObjectSid);
				// The SAM account name must be requested here, because SelectedCollectors reads it
				// from each picked item.
				AdditionalAttributes.Add(Zalmevik.Garratia.DirectoryServices.AttributeType.SamAccountName);
			}
			#endregion Constructors and destructors

			#region Public properties

			public IList<string> SelectedCollectors
			{
				get
				{
					int numItems = SelectedItems.Count;
					string[] collectors = new string[numItems];
					for (int i = 0; i < numItems; i++)
					{
						string collectorName =
							SelectedItems[i].AdditionalAttributes[Zalmevik.Garratia.DirectoryServices.AttributeType.SamAccountName] as string;
						// Computer account names end in "$", so dropping the last character gives
						// the machine name; for example "HOST01$" becomes "HOST01".
						collectors[i] = collectorName.Substring(0, (collectorName.Length - 1));
					}
					return collectors;
				}
			}
			#endregion Public properties
		}

		#endregion Private classes

		#region Private members

		private Connection m_connection;
		private System.ComponentModel.IContainer components = null;
		private CustomListView m_collectorList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ImageList m_imageList;
		private System.Windows.Forms.Button m_removeCollectorButton;
		private System.Windows.Forms.Button m_addCollectorButton;

		#endregion Private members
	}
}
