/*
 * Wizard page for resuming setup. Its content comes from XAML alone, and its buttons pair Cancel,
 * which closes setup, with Install, which moves to the progress page and then starts installation.
 * Unlike the other pages, it answers CanCancel with null instead of true.
 */
using EmbeddedUI.Extensions;
using EmbeddedUI.Properties;
using Microsoft.Deployment.WindowsInstaller;
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI
{
    /// <summary>
    /// SetupResume.xaml 的交互逻辑
    /// </summary>
    public partial class SetupResume : Page, IWizardPage
    {
        public SetupResume()
        {
            InitializeComponent();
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
                // StartInstall runs only if Navigate returns true; a cancelled navigation leaves
                // nothing started.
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
            // Returns neither yes nor no, so how cancel requests are handled on this page depends
            // on how the caller treats null.
            return null;
        }
    }
}
