/*
 * A wizard page that shows its XAML content and gives the wizard's button area a single Next
 * button. It implements IWizardPage by building that button on request, giving no result for any
 * installer message, and always allowing cancel.
 */
namespace EmbeddedUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for FilesToUpdate.xaml
    /// </summary>
    public partial class FilesToUpdate : Page, IWizardPage
    {
        public FilesToUpdate()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds a new button on each call. Its content is a localized label followed by a
        /// 36-point glyph, placed side by side in a horizontal StackPanel. IsDefault makes Enter
        /// activate the button.
        /// </summary>
        public FrameworkElement GetPageButtons()
        {
            Button eNext = new Button()
            {
                IsDefault = true
            };
            TextBlock eNextText = new TextBlock()
            {
                Text = EmbeddedUI.Properties.Resource.String_Next,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            TextBlock eNextChevron = new TextBlock()
            {
                Text = Char.ConvertFromUtf32(0xE009),
                FontSize = 36.0,
                FontFamily = this.FindResource("GlyphDefaultFont") as FontFamily,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            StackPanel eNextContent = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            eNextContent.Children.Add(eNextText);
            eNextContent.Children.Add(eNextChevron);
            eNext.Content = eNextContent;
            eNext.Click += (s, e) =>
            {
            };

            return eNext;
        }

        public Nullable<Microsoft.Deployment.WindowsInstaller.MessageResult> ProcessMessage(Microsoft.Deployment.WindowsInstaller.InstallMessage messageType, Microsoft.Deployment.WindowsInstaller.Record messageRecord, Microsoft.Deployment.WindowsInstaller.MessageButtons buttons, Microsoft.Deployment.WindowsInstaller.MessageIcon icon, Microsoft.Deployment.WindowsInstaller.MessageDefaultButton defaultButton)
        {
            // Returns null for every message type, so this page never supplies a result of its
            // own.
            return null;
        }

        public Nullable<bool> CanCancel()
        {
            return true;
        }
    }
}
