using System.Windows.Forms;
using System.Drawing;

using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
     internal partial class DialogPage : System.Windows.Forms.UserControl, IDialogControl
     {
          /// <summary>
          /// Clean up any resources being used.
          /// </summary>
          /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
          protected override void Dispose(bool disposing)
          {
               if (disposing && (components != null))
               {
                    components.Dispose();
               }
               base.Dispose(disposing);
          }

          #region Component Designer generated code

          /// <summary> 
          /// Required designer variable.
          /// </summary>
          private System.ComponentModel.IContainer components = null;

          private System.Windows.Forms.FlowLayoutPanel panel;

          /// <summary> 
          /// Required method for Designer support - do not modify 
          /// the contents of this method with the code editor.
          /// </summary>
          private void InitializeComponent()
          {
               // 
               // panel
               // 
               this.panel = new System.Windows.Forms.FlowLayoutPanel();
               this.SuspendLayout();
               // 
               // panel
               // 
               this.panel.AutoScroll = true;
               this.panel.AutoSize = true;
               this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
               this.panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
               this.panel.Location = new System.Drawing.Point(0, 0);
               this.panel.Margin = new System.Windows.Forms.Padding(0);
               this.panel.Name = "panel";
               this.panel.Size = new System.Drawing.Size(0, 0);
               this.panel.TabIndex = 0;
               this.panel.WrapContents = false;
               // 
               // DialogPage
               // 
               this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
               this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
               this.AutoSize = true;
               this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
               this.Controls.Add(this.panel);
               this.Margin = new System.Windows.Forms.Padding(0);
               this.Name = "DialogPage";
               this.Size = new System.Drawing.Size(0, 0);
               this.ResumeLayout(false);
               this.PerformLayout();
          }
          #endregion
     }
}
