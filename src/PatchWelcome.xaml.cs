/*
 * Welcome page for applying a patch. It titles itself with the patch version, or with the product
 * name when no version is given, and shows the patch message when one is defined. Cancel closes
 * setup. Install moves to the progress page and starts installation only if that navigation
 * succeeds. The page acts on no installer messages and always allows cancel.
 */
using EmbeddedUI.Extensions;
using EmbeddedUI.Properties;
using Microsoft.Deployment.WindowsInstaller;
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI
{
    /// <summary>
    /// PatchWelcome.xaml 的交互逻辑
    /// </summary>
    public partial class PatchWelcome : Page, IWizardPage
    {
        public PatchWelcome()
        {
            this.InitializeComponent();
            // Whitespace-only versions count as missing, so "  " falls back to the product name.
            if (string.IsNullOrWhiteSpace(EuiHandler.SetupInfo.PatchVersion))
            {
                PatchName.Text = EuiHandler.SetupInfo.ProductName;
            }
            else
            {
                PatchName.Text = EuiHandler.SetupInfo.PatchVersion;
            }
            // When IsDefined is false, the element keeps the text it was given in XAML.
            if (EuiHandler.SetupInfo.PatchMessage.IsDefined())
            {
                PatchMessage.Text = EuiHandler.SetupInfo.PatchMessage;
            }
        }
        public FrameworkElement GetPageButtons()
        {
            Grid grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
            };
            Button btnCancel = new Button()
            {
                Content = Resource.String_Cancel,
                IsCancel = true,
            };
            Grid.SetColumn(btnCancel, 0);
            btnCancel.Click += (s, e) =>
            {
                SetupWizard.CloseSetup();
            };
            grid.Children.Add(btnCancel);
            Button btnNext = new Button()
            {
                Content = Resource.String_Install,
                IsDefault = true,
            };
            Grid.SetColumn(btnNext, 1);
            btnNext.Click += (s, e) =>
            {
                // A cancelled navigation returns false, and then StartInstall is skipped.
                if (NavigationService.Navigate(SetupWizard.GetPageUri("SetupProgress.xaml")))
                {
                    EuiHandler.CurrentEui.StartInstall();
                }
            };
            grid.Children.Add(btnNext);
            return grid;
        }
        public MessageResult? ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            return null;
        }

        public bool? CanCancel()
        {
            return true;
        }
    }
}
