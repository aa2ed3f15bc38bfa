/*
 * Edits one list entry that pairs a package name with an icon image. The name is bound to m_input1
 * through the base registration, while the image exists only as a Base64 PNG string in byteArray.
 * Browsing loads a picked file, previews it and encodes it into that string, and ParseEncodedValue
 * turns a stored value back into a preview. ValidateData requires a valid name and a non-empty
 * image before it accepts the entry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.Garratia.Windows;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class ApplicationIconSSProfileDialog : PluginListItemDialog
    {
        const string VALUE_PACKAGE_NAME = "PackageName";
        const string VALUE_IMAGE = "Image";

        /// <summary>
        /// Base64 text of the icon as PNG bytes; an empty string means no image was chosen, and
        /// ValidateData rejects that.
        /// </summary>
        string byteArray = string.Empty;

        public ApplicationIconSSProfileDialog()
        {
            InitializeComponent();
            RegisterColumn(Resources.POLICY_APPLICATION_SAFE_ApplicationIcon_COLUMN_PACKAGE_NAME, m_input1);

            Register(VALUE_PACKAGE_NAME, m_input1, "");

            // The image has no bound control, so it is registered with delegates that reset, store
            // and return byteArray, plus a check that always passes; the real check happens in
            // ValidateData.
            Register(VALUE_IMAGE, 
                () => { byteArray = string.Empty; },
                (v) => { byteArray = v; },
                () => byteArray,
                () => { return (true); });

        }

        #region Properties

        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        #endregion

        #region PluginListItemDialog Overrides

        protected override bool ValidateData()
        {
            //Check package
            if (m_input1.Text.Length == 0)
            {
                Focus(m_input1);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_SAFE_VALIDATE_PACKAGE_NAME_EMPTY);
                return false;
            }

            if (!IsValidPackageName(m_input1.Text))
            {
                Focus(m_input1);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID);
                return false;
            }

            // Focus goes to the path box m_input2 because the image itself has no focusable input.
            if (byteArray.Length==0)
            {
                Focus(m_input2);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_SAFE_VALIDATE_ICON_EMPTY);
                return false;
            }
            
            return true;
        }

        private void openFileDialog1_FileOk(object sender, CancelEventArgs e)
        {
            FileInfo fi = new FileInfo(m_openFileDialog.FileName);
            // FileInfo.Length is in bytes, so any file over 1,048,576 bytes (1 MiB) is rejected;
            // setting Cancel keeps the open-file dialog showing so another file can be picked.
            if (fi.Length > 1048576)
            {
                MessageBox.ShowError(Resources.POLICY_APPLICATION_SAFE_VALIDATE_FILE_SIZE_TOO_LARGE);      
                e.Cancel = true;
            }
        }

        private void m_browseButton_Click(object sender, EventArgs e)
        {
            m_openFileDialog.Filter = "Image Files(*.png; *.jpg; *.jpeg; *.gif; *.bmp)|*.png; *.jpg; *.jpeg; *.gif; *.bmp";

            if (m_openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.m_input2.Text = m_openFileDialog.FileName;
                m_pictureBox.Image = Image.FromFile(m_openFileDialog.FileName);
                Image img = Image.FromFile(m_openFileDialog.FileName);

                using (MemoryStream ms = new MemoryStream())
                {
                    // Whatever format was picked, the image is written as PNG before encoding, so
                    // choosing a .jpg stores Base64 of PNG bytes.
                    img.Save(ms, ImageFormat.Png);
                    string byteArray2 = Convert.ToBase64String(ms.ToArray());
                    this.byteArray = byteArray2;

                }
            }
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            base.ParseEncodedValue(encodedValue);

            if (String.IsNullOrEmpty(encodedValue))
            {
                m_pictureBox.Image = null;
                m_input2.Text = string.Empty;
            }

            var values = DecodeValues(encodedValue).Where(v => v.Key == VALUE_IMAGE).Select(v => v.Value);
            if (values.Any())
            {
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(values.First())))
                using (Image streamImage = Image.FromStream(ms))
                {
                    // Image.FromStream needs its stream alive for the image's lifetime, so the
                    // picture is copied into a new Bitmap before the using blocks dispose the
                    // stream and the source image.
                    Image imgback = new Bitmap(streamImage);
                    m_pictureBox.Image = imgback;
                }
            }
        }



        #endregion
    }
}
