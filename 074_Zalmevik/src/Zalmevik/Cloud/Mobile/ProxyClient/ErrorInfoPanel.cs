/*
 * A user control that shows the model's error message and lets the user retry, cancel, close or
 * save an error report. The text box is bound through m_bindingSource to the model's ErrorMsg, and
 * the Error status puts the buttons into their retry state. Retry and Cancel clicks toggle the
 * buttons between a waiting state and that retry state. Handlers passed to the three Set methods
 * are added after the designer's own, so the panel's toggles run before the caller's code. Details
 * writes a text report of the environment, the update and the exception to a chosen file.
 */
using Zalmevik.Cloud.Mobile.ProxyClient.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
   public partial class ErrorInfoPanel : System.Windows.Forms.UserControl
   {
      private readonly AutoUpdateModel m_model = null;

      /// <summary>
      /// InitializeComponent must run first because it creates m_bindingSource and the buttons.
      /// Setting DataSource then binds the text box to this model's ErrorMsg.
      /// </summary>
      public ErrorInfoPanel(AutoUpdateModel model)
      {
         InitializeComponent();

         m_model = model;
         m_model.UpdateStatusChanged += UpdateStatusChanged;

         m_bindingSource.DataSource = model;
      }

      /// <summary>
      /// Adds the caller's handler next to any existing ones; calling this twice with the same
      /// handler runs it twice per click.
      /// </summary>
      public void SetCancelButtonClickEvent(EventHandler clickEvent)
      {
         m_cancelButton.Click += clickEvent;
      }

      public void SetRetryButtonClickEvent(EventHandler clickEvent)
      {
         m_retryButton.Click += clickEvent;
      }

      public void SetCloseButtonClickEvent(EventHandler clickEvent)
      {
         m_closeButton.Click += clickEvent;
      }

      /// <summary>
      /// Model events may arrive on another thread. BeginInvoke re-posts the same call to the UI
      /// thread and returns, so the body below only runs there. Only an UpdateStatus change to
      /// Error alters the controls.
      /// </summary>
      private void UpdateStatusChanged(object sender, PropertyChangedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.BeginInvoke(new MethodInvoker(() =>
            {
               UpdateStatusChanged(sender, e);
            }));

            return;
         }
         switch (e.PropertyName)
         {
            case "UpdateStatus":
               var status = m_model.UpdateStatus;
               switch (status)
               {
                  case AutoUpdateModel.Status.Error:
                     m_cancelButton.Visible = false;
                     m_retryButton.Enabled = true;
                     m_detail.Visible = true;
                     break;
               }
               break;
         }
      }

      /// <summary>
      /// Leaves Retry disabled until Cancel or a new Error status enables it again.
      /// </summary>
      private void m_retryButton_Click(object sender, EventArgs e)
      {
         m_retryButton.Enabled = false;
         m_cancelButton.Visible = true;
         m_detail.Visible = false;
      }

      private void m_cancelButton_Click(object sender, EventArgs e)
      {
         m_retryButton.Enabled = true;
         m_cancelButton.Visible = false;
         m_detail.Visible = true;
      }

      /// <summary>
      /// Writes a plain text report that combines environment details, the update's location,
      /// version, size and publish value, and the full exception text.
      /// </summary>
      private void m_detail_Click(object sender, EventArgs e)
      {
         // Let user save error stack
         using (var sfd = new SaveFileDialog())
         {
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            sfd.Filter = String.Format(@"{0}|*.txt|{1}|*.*", Resources.UPDATE_DISPLAY_ERROR_DETAIL_TEXT_FILE_TYPE, Resources.UPDATE_DISPLAY_ERROR_DETAIL_ALL_FILE_TYPE);
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            // The default name appends the current date as day_month_year.
            sfd.FileName = "cloudMgmtUpdate_" + DateTime.Now.ToString("dd_MM_yyyy");
            if (sfd.ShowDialog() != DialogResult.OK)
            {
               return;
            }

            // The report is built in memory first, so nothing is created on disk until the whole
            // text has been written and flushed.
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            sw.WriteLine(String.Empty);
            sw.WriteLine(String.Format("Cloud Management Suite [Version: {0}] Logging at {1}", ver.ToString(), DateTime.Now.ToString() ));
            sw.WriteLine(String.Empty);
            sw.WriteLine(String.Format("\tOS Version: {0}", Environment.OSVersion.ToString()));
            sw.WriteLine(String.Format("\tCLR Version: {0}", Environment.Version.ToString()));
            // Pointer size in bits: 4 bytes gives 32 and 8 gives 64.
            sw.WriteLine(String.Format("\tMode: {0}", IntPtr.Size*8));
            sw.WriteLine(String.Format("\tOS Language: {0}", System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName));
            sw.WriteLine(String.Format("\tUI Language: {0}", System.Threading.Thread.CurrentThread.CurrentUICulture.DisplayName));
            sw.WriteLine(String.Format("\tUser Domain: {0}", Environment.UserDomainName));
            sw.WriteLine(String.Format("\tUsername: {0}", Environment.UserName));
            sw.WriteLine(String.Empty);
            sw.WriteLine(String.Format("Check and download update from {0}", m_model.UpdateLocation));
            sw.WriteLine(String.Empty);
            sw.WriteLine(String.Format("\tUpdate version: {0}", m_model.Version));
            sw.WriteLine(String.Format("\tSize: {0}", m_model.Size));
            sw.WriteLine(String.Format("\tPublished: {0}", m_model.Published));
            sw.WriteLine(String.Empty);
            switch (m_model.ExceptionType)
            {
               case AutoUpdateModel.ErrorType.CheckError:
                  sw.WriteLine("An error occurs when checking the update:");
                  break;
               case AutoUpdateModel.ErrorType.DownloadError:
                  sw.WriteLine("An error occurs when downloading the update:");
                  break;
               case AutoUpdateModel.ErrorType.UpdateError:
                  sw.WriteLine("An error occurs when applying the update:");
                  break;
               default:
                  sw.WriteLine("An error occurs:");
                  break;
            }
            sw.WriteLine(String.Empty);
            // Replacing each newline with a newline plus a tab indents every line of the exception
            // text, stack trace included, under the heading.
            sw.WriteLine(string.Format("\t{0}", m_model.UpdateException.ToString().Replace("\n", "\n\t")));
            sw.Flush();

            //Write it into a file
            ms.Position = 0;
            // FileMode.Create overwrites an existing file with the same name.
            using (var fs = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create))
            {
               int length = (int)ms.Length;
               byte[] data = new byte[length];
               ms.Read(data, 0, length);
               ms.Position = 0;
               fs.Write(data, 0, length);
               fs.Flush();
            }
         }
      }
   }
}
