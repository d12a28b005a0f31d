/*
 * Maintenance page for an installed product. The user picks change, repair or remove, and the
 * change option is hidden when ARPNOMODIFY is set. The constructor preselects an option from the
 * shared SetupInfo.CurrentMode. Next writes the choice back to CurrentMode. It then goes to
 * CustomSetup.xaml for change, or to the progress page followed by StartInstall for repair and
 * remove. A binding switches the Next caption as change is checked or unchecked.
 */
using EmbeddedUI.Converters;
using EmbeddedUI.Properties;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace EmbeddedUI
{
    /// <summary>
    /// MaintenanceType.xaml 的交互逻辑
    /// </summary>
    public partial class MaintenanceType : Page, IWizardPage
    {
        public MaintenanceType()
        {
            InitializeComponent();

            var noModify = EuiHandler.SetupInfo.ARPNOMODIFY;
            // Hiding the option does not uncheck it, so the default branch below must not select
            // it.
            if (noModify)
            {
                changeRb.Visibility = Visibility.Collapsed;
            }
            switch (EuiHandler.SetupInfo.CurrentMode)
            {
                case SessionInfo.InstallMode.Remove: removeRb.IsChecked = true; break;
                case SessionInfo.InstallMode.Repair: reinstallRb.IsChecked = true; break;
                // Any mode other than Remove or Repair selects change, or repair when change is
                // hidden, so a hidden option is never the selection.
                default:
                    if (noModify)
                    {
                        reinstallRb.IsChecked = true;
                    }
                    else
                    {
                        changeRb.IsChecked = true;
                    }
                    break;
            }
        }

        public FrameworkElement GetPageButtons()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { });

            // Despite its name, this is a Cancel button. IsCancel lets Escape trigger it, and it
            // closes setup instead of going back.
            Button btnBack = new Button()
            {
                Content = Resource.String_Cancel,
            };
            btnBack.IsCancel = true;
            Grid.SetColumn(btnBack, 0);
            btnBack.Click += (s, e) =>
            {
                SetupWizard.CloseSetup();
            };
            grid.Children.Add(btnBack);

            Button btnNext = new Button();
            btnNext.IsDefault = true;
            Grid.SetColumn(btnNext, 1);
            btnNext.Click += (s, e) =>
            {
                // Change only records the mode and moves to CustomSetup.xaml; no installation
                // starts from this page.
                if (changeRb.IsChecked == true)
                {
                    EuiHandler.SetupInfo.CurrentMode = SessionInfo.InstallMode.Modify;
                    NavigationService.Navigate(SetupWizard.GetPageUri("CustomSetup.xaml"));
                    return;
                }
                if (removeRb.IsChecked == true)
                {
                    EuiHandler.SetupInfo.CurrentMode = SessionInfo.InstallMode.Remove;
                }
                else
                {
                    EuiHandler.SetupInfo.CurrentMode = SessionInfo.InstallMode.Repair;
                }
                // Navigate returns false when the navigation is cancelled, so StartInstall runs
                // only once the progress page is actually reached.
                if (NavigationService.Navigate(SetupWizard.GetPageUri("SetupProgress.xaml")))
                {
                    EuiHandler.CurrentEui.StartInstall();
                }
            };
            var textName = new TextBlock() { Text = Resource.String_Next, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            // FindResource throws if the GlyphDefaultFont key is missing, and the as-cast gives
            // null if the resource is not a FontFamily.
            var textIcon = new TextBlock()
            {
                Text = char.ConvertFromUtf32(0xE009),
                FontSize = 36,
                FontFamily = this.FindResource("GlyphDefaultFont") as FontFamily,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            panel.Children.Add(textName);
            panel.Children.Add(textIcon);
            // changeRb.IsChecked drives the button content through BooleanToContentConverter. The
            // converter chooses between the Next text-and-icon panel and the Execute text, so the
            // caption follows the radio button without extra event code.
            Binding binding = new Binding();
            binding.Source = changeRb;
            binding.Path = new PropertyPath("IsChecked");
            binding.Converter = new BooleanToContentConverter(panel, new TextBlock() { Text = Resource.String_Execute });
            BindingOperations.SetBinding(btnNext, ContentControl.ContentProperty, binding);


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
