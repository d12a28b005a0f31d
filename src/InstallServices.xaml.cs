/*
 * Wizard page for a diagnostics opt-in. It sets the option on each time the page loads and copies
 * the check box into the shared SetupExtras object. The description text and its mark are shown
 * only while the box is checked. Its button row holds only Next, and it acts on no installer
 * messages.
 */
using EmbeddedUI.Extensions;
using Microsoft.Deployment.WindowsInstaller;
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI
{
    /// <summary>
    /// InstallServices.xaml 的交互逻辑
    /// </summary>
    public partial class InstallServices : Page, IWizardPage
    {
        /// <summary>
        /// Held by reference, so the caller sees the changes made here.
        /// </summary>
        private SetupExtras targetExtras;
        public InstallServices(SetupExtras extras)
        {
            this.targetExtras = extras;
            this.InitializeComponent();
            // This runs on each Loaded event, so returning to a reused page undoes an earlier
            // unchecking.
            this.Loaded += (a, b) =>
                {
                    targetExtras.AgreeDiagnostic = true;
                    this.AgreeDiagnosticBox.IsChecked = true;
                };
        }

        private void AgreeDiagnostic_Check(object sender, RoutedEventArgs e)
        {
            targetExtras.AgreeDiagnostic = AgreeDiagnosticBox.IsChecked.Value;
            // The handler can run while InitializeComponent is still building the page, before
            // these elements are assigned, so the null checks are needed.
            if (DescriptionText != null)
            {
                DescriptionText.Visibility = targetExtras.AgreeDiagnostic ? Visibility.Visible : Visibility.Collapsed;
            }
            if (DescriptionMark != null)
            {
                DescriptionMark.Visibility = targetExtras.AgreeDiagnostic ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public FrameworkElement GetPageButtons()
        {
            Grid grid = new Grid();
            // Next leads forward to InstallWelcome.
            Button btnNext = SetupWizard.CreateNextButton(this);
            btnNext.IsDefault = true;
            btnNext.Click += (s, e) =>
            {
                NavigationService.Navigate(SetupWizard.GetPageUri("InstallWelcome.xaml"));
            };
            grid.Children.Add(btnNext);
            return grid;
        }

        public MessageResult? ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            // Returns null for every message, so this page acts on none of them.
            return null;
        }

        public bool? CanCancel()
        {
            return true;
        }
    }
}
