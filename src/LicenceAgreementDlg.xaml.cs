/*
 * An owned window that shows RTF licence text read from a stream, taking its title and subtitle
 * from the owning wizard.
 */
namespace EmbeddedUI
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for LicenceAgreementDlg.xaml
    /// </summary>
    public partial class LicenceAgreementDlg : Window
    {
        public LicenceAgreementDlg(SetupWizard owner, Stream data)
        {
            this.InitializeComponent();

            this.Owner = owner;
            this.Title = owner.Title;
            this.SubTitle = owner.MediumTitle.Text;

            // Any load failure is swallowed, leaving the text box with its XAML content. The
            // finally block always restores the normal cursor.
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                LoadLicense(data);
            }
            catch (Exception)
            {
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void LoadLicense(Stream rtf)
        {
            // Rewinds so a stream that was already read is loaded from the start. Selecting all
            // first makes Load replace the whole document.
            rtf.Position = 0;
            this.LicenseTextBox.SelectAll();
            this.LicenseTextBox.Selection.Load(rtf, DataFormats.Rtf);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string SubTitle { get; set; }
    }
}
