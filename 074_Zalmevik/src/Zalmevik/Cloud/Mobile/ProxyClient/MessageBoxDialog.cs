/*
 * A small modal dialog with an icon, a title and a message. The constructor is private, so callers
 * use the static helpers, which create the dialog, show it and dispose it. ShowError uses the
 * error icon and, when an exception is given, merges the exception's message into the text through
 * a resource format.
 */
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.ProxyClient.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
   public partial class MessageBoxDialog : BaseForm
   {
      private MessageBoxDialog(Image icon, String title, String text)
      {
         InitializeComponent();

         m_iconPictureBox.Image = icon;
         m_messageLabel.Text = text;
         Text = title;
      }

      public static void ShowInformation(String title, String text)
      {
         using (MessageBoxDialog dlg = new MessageBoxDialog(SystemIcons.Information.ToBitmap(), title, text) )
         {
            dlg.ShowDialog();
         }
      }

      public static void ShowError(String title, String text, Exception e = null)
      {
         if (e != null)
         {
            text = String.Format(Resources.MESSAGE_BOX_ERROR_FORMAT, text, e.Message);
         }

         using (MessageBoxDialog dlg = new MessageBoxDialog(SystemIcons.Error.ToBitmap(), title, text))
         {
            dlg.ShowDialog();
         }
      }
   }
}
