/*
 * Shows a topmost, fixed-size audit notice dialog with a banner image above a read-only message
 * and an OK button. The constructor gets popup settings through NotificationInfo and writes them
 * to popupinfo.xml next to the assembly. If that lookup returns nothing, it reads that file
 * instead. It sets Initalized only when settings exist and the popup is enabled. Load fills in the
 * text and image, and the form closes only through OK.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Security;
using System.Reflection;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.DirectAudit {
public class Notification : System.Windows.Forms.Form {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.GroupBox TextgroupBox;
    private System.Windows.Forms.Button OK;
    private System.Windows.Forms.PictureBox BannerImage;
    private System.Windows.Forms.TextBox Message;
    private System.Windows.Forms.CheckBox m_dontShow;

    /// <summary>
    /// Becomes true only at the end of the constructor, after popup data was found and PopupEnabled
    /// is true.
    /// </summary>
    public bool Initalized = false;
    public PopupInfo pInfo = null;
    /// <summary>
    /// Set by the caller after construction but before the form is shown, because Notification_Load
    /// reads it to decide whether the opt-out box appears.
    /// </summary>
    public bool IsOverrideAudit {
        get;
        set;
    }

    public Notification() {
        InitializeComponent();

        // A successful lookup is cached to the local file for later runs. If LoadFromSCP throws,
        // pInfo stays null and the file is not read. If only the save fails, the looked-up data
        // stays in use.
        try {
            // get the enable/disable status for notification
            pInfo = LoadFromSCP();
            if (pInfo == null) {
                Log.Warning( "Failed to find SCP for getting notification details." );          
                pInfo = LoadPopupData( GetFullpath(popupDataFileName) );
            } else {
              Log.Verbose("Saving the notification data");
              SavePopupData( GetFullpath(popupDataFileName), pInfo);
            }
        } catch (Exception e) {
            Log.Verbose("Error getting notification data Error: {0}", e.Message);
        }
        if (pInfo == null) {
            Log.Error("Failed to find notification data from SCP and file");
            return;
        }
        if (pInfo.PopupEnabled != true) {
            Log.Verbose("Notification is not enabled.");
            return;
        }
        Initalized = true;
    }

    ///////////////////////////////////////////////////////////////////////

    #region Constants

    const int Distance = 7;
    const int BannerWidth = 468;
    const int BannerHeight = 60;
    const string DefaultBannerFileName = "ZalmevikBannerImagefile.jpg";
    const string popupDataFileName = "popupinfo.xml";
    #endregion

    ///////////////////////////////////////////////////////////////////////

    private void Notification_Load(object sender, EventArgs e) {
        // Set the dimensions of the form elements
        BannerImage.Size = new Size(BannerWidth, BannerHeight);

        Message.Text = pInfo.PopupMessage;

        // show only if DZ machine is joined to zone and dzagent is running
        m_dontShow.Visible = (!IsOverrideAudit) && IsDzWinJoinedZone() && IsDzAgentRunning();

        // Try to load the banner image from file
        if (LoadImage(pInfo.PopupImage) == false) {
            // With no image, the banner's strip goes to the text. With the designer sizes, the
            // group box moves from (4,64) to (4,5) and grows from 182 to 242 high. The message
            // grows from 163 to 223 high and sits at Y 5 + 7 = 12 inside the box.
            BannerImage.Visible = false;

            // We're moving these up to where BannerImage was, so make them bigger to match.
            TextgroupBox.Size = new Size(TextgroupBox.Size.Width,
                                    TextgroupBox.Size.Height + BannerHeight);
            TextgroupBox.Location = BannerImage.Location;
            Message.Size = new Size(Message.Size.Width,
                                    Message.Size.Height + BannerHeight);
            Message.Location = new Point(Message.Location.X,
                                         BannerImage.Location.Y + Distance);
        }
    }

    private PopupInfo LoadFromSCP() {
        Log.Verbose("Loading Popup info from SCP");
        NotificationInfo info = NotificationInfo.LoadNotificationInfo();
        if (info == null) return null;
        PopupInfo p = info.GetNotificationPopup();
        Log.Trace("Popup info loading from SCP , Enabled : {0},  message file : {1}, Image file : {2} ",
            p.PopupEnabled, p.PopupMessageFile ?? "null", p.PopupImageFile ?? "null");
        return p;
    }

    private void OK_Click(object sender, EventArgs e) {
        // The opt-out only counts while the box is visible, so a box hidden by Notification_Load
        // can never disable notices.
        if (m_dontShow.Visible && m_dontShow.Checked) {
            AgentSettings.DisableCurrentSessionAuditNotification();
        }
        // CloseNow must be set before Close, or OnFormClosing cancels the close.
        CloseNow = true;
        Close();
    }

    bool CloseNow = false;
    protected override void OnFormClosing(FormClosingEventArgs e) {
        // Every close that OK_Click did not start is cancelled, whatever its reason, so OK is the
        // only way to dismiss the dialog.
        if (!CloseNow)
            e.Cancel = true;
        else
            base.OnFormClosing(e);
    }

    #region Load the banner image
    /// <summary>
    /// Load the Banner image
    /// </summary>
    /// <param name="imageString">Banner image data</param>
    /// <returns>Success</returns>
    private bool LoadImage( string imageString) {
        // Tries the image produced by Convert2ImageFile first. Any failure falls through to the
        // default banner beside the assembly. False means neither loaded, and the caller then
        // hides the banner.
        try {
            BannerImage.Load( PopupInfo.Convert2ImageFile(imageString) );
            return true;
        } catch (Exception) {
            Log.Verbose("Failed to open the banner image file");
        }

        // If we didn't get the banner image, try the default one.
        try {
            BannerImage.Load( GetFullpath(DefaultBannerFileName) );
            return true;
        } catch (Exception) {
            Log.Verbose("Failed to open the default banner image file");
        }

        // Give up, but not fatal.
        return false;
    }
    #endregion

    static private bool SavePopupData(string filename, PopupInfo popup) {
        XmlSerializer Serializer = new XmlSerializer(typeof(PopupInfo));
        // Creates or overwrites the file. Errors propagate to the constructor's catch.
        using (TextWriter writer = new StreamWriter(filename)) {
            Serializer.Serialize(writer, popup);
        }
        return true;
    }

    static private PopupInfo LoadPopupData(string filename) {
        PopupInfo p = null;
        XmlSerializer Serializer = new XmlSerializer(typeof(PopupInfo));
        // Throws if the file is missing or not valid PopupInfo XML. The constructor catches that,
        // leaving pInfo null.
        using (FileStream stream = new FileStream(filename,
            FileMode.Open, FileAccess.Read, FileShare.Read)
        ) {
            p = (PopupInfo) Serializer.Deserialize(stream);
        }
        return p;
    }

    /////////////////////////////////////////////////////////////

    static private bool IsDzWinJoinedZone() {
        return (Zalmevik.DirectAuthorize.Common.AgentSettings.ComputerScp != null) ? true : false;
    }

    static private bool IsDzAgentRunning() {
        bool running = false;
        Process[] dzAgent = Process.GetProcessesByName(AgentSettings.DZAgentProcessName);
        if (null != dzAgent && 0 < dzAgent.Length) {
            running = true;
        }

        return running;
    }

    /// <summary>
    /// Get full path of directory from filename
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    private String GetFullpath(String filename) {
        // Paths are resolved next to the executing assembly rather than the working directory.
        String exePathName = Assembly.GetExecutingAssembly().Location;
        return Path.Combine( Path.GetDirectoryName(exePathName), filename);
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: the group box starts at Y 64, just under the 60-high banner at Y 5, and
    /// Notification_Load reclaims that strip when no image loads. The placeholder message text is
    /// replaced there too.
    /// </summary>
    private void InitializeComponent() {
        this.TextgroupBox = new System.Windows.Forms.GroupBox();
        this.Message = new System.Windows.Forms.TextBox();
        this.OK = new System.Windows.Forms.Button();
        this.BannerImage = new System.Windows.Forms.PictureBox();
        this.m_dontShow = new System.Windows.Forms.CheckBox();
        this.TextgroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.BannerImage)).BeginInit();
        this.SuspendLayout();
        // 
        // TextgroupBox
        // 
        this.TextgroupBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right);
        this.TextgroupBox.Controls.Add(this.Message);
        this.TextgroupBox.Location = new System.Drawing.Point(4, 64);
        this.TextgroupBox.Name = "TextgroupBox";
        this.TextgroupBox.Size = new System.Drawing.Size(468, 182);
        this.TextgroupBox.TabIndex = 0;
        this.TextgroupBox.TabStop = false;
        // 
        // Message
        // 
        this.Message.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right);
        this.Message.BackColor = System.Drawing.SystemColors.Window;
        this.Message.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        this.Message.ForeColor = System.Drawing.SystemColors.WindowFrame;
        this.Message.ImeMode = System.Windows.Forms.ImeMode.Disable;
        this.Message.Location = new System.Drawing.Point(6, 12);
        this.Message.Multiline = true;
        this.Message.Name = "Message";
        this.Message.ReadOnly = true;
        this.Message.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.Message.Size = new System.Drawing.Size(456, 163);
        this.Message.TabIndex = 1;
        this.Message.Text = "Test Message";
        // 
        // OK
        // 
        this.OK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.OK.Location = new System.Drawing.Point(387, 256);
        this.OK.Name = "OK";
        this.OK.Size = new System.Drawing.Size(83, 26);
        this.OK.TabIndex = 0;
        this.OK.Text = "OK";
        this.OK.UseVisualStyleBackColor = true;
        this.OK.Click += new System.EventHandler(this.OK_Click);
        // 
        // BannerImage
        // 
        this.BannerImage.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right);
        this.BannerImage.Enabled = false;
        this.BannerImage.Location = new System.Drawing.Point(4, 5);
        this.BannerImage.Name = "BannerImage";
        this.BannerImage.Size = new System.Drawing.Size(468, 60);
        this.BannerImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.BannerImage.TabIndex = 2;
        this.BannerImage.TabStop = false;
        // 
        // m_dontShow
        // 
        this.m_dontShow.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
        this.m_dontShow.AutoSize = true;
        this.m_dontShow.Location = new System.Drawing.Point(12, 262);
        this.m_dontShow.Name = "m_dontShow";
        this.m_dontShow.Size = new System.Drawing.Size(211, 17);
        this.m_dontShow.TabIndex = 3;
        this.m_dontShow.Text = "&Do not notify again in this login session.";
        this.m_dontShow.UseVisualStyleBackColor = true;
        // 
        // Notification
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(476, 291);
        this.ControlBox = false;
        this.Controls.Add(this.m_dontShow);
        this.Controls.Add(this.BannerImage);
        this.Controls.Add(this.OK);
        this.Controls.Add(this.TextgroupBox);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.Name = "Notification";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Audit Notification";
        this.TopMost = true;
        this.Load += new System.EventHandler(this.Notification_Load);
        this.TextgroupBox.ResumeLayout(false);
        this.TextgroupBox.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.BannerImage)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
}
