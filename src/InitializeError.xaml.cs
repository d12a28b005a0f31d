/*
 * A wizard page that lists the setup launch messages and offers one button whose action depends on
 * their severity. If any message has the Error icon the button is Close; otherwise it is Continue.
 */
namespace EmbeddedUI
{
    using Microsoft.Deployment.WindowsInstaller;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InitializeError.xaml
    /// </summary>
    public partial class InitializeError : Page, IWizardPage
    {
        public ObservableCollection<Tuple<MessageIcon, string>> ErrorCollection { get; private set; }

        public InitializeError()
        {
            this.InitializeComponent();

            // The ObservableCollection constructor copies the launch messages when the page is
            // created, so later changes to LaunchMessages do not appear here.
            this.ErrorCollection = new ObservableCollection<Tuple<MessageIcon, string>>(EuiHandler.SetupInfo.LaunchMessages);
        }

        public FrameworkElement GetPageButtons()
        {
            Grid panel = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                }
            };
            Button button = new Button();
            Grid.SetColumn(button, 0);

            // FirstOrDefault gives null when no tuple has the Error icon, because Tuple is a
            // reference type. Warnings or information alone therefore still lead to Continue.
            if (ErrorCollection.Where(n => n.Item1 == MessageIcon.Error).FirstOrDefault() != null)
            {
                button.Content = EmbeddedUI.Properties.Resource.String_Close;
                // IsCancel lets Escape trigger closing setup as well as a click.
                button.IsCancel = true;
                button.Click += (s, e) =>
                {
                    SetupWizard.CloseSetup();
                };
            }
            else
            {
                button.Content = EmbeddedUI.Properties.Resource.String_Continue;
                button.IsDefault = true;
                button.Click += (s, e) =>
                {
                    EuiHandler.CurrentEui.MainWindow.PreWelcomeSteps();
                };
            }

            panel.Children.Add(button);

            return panel;
        }

        public Nullable<MessageResult> ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
           // Returns null for every message, so this page answers no installer message itself.
           return null;
        }

        public Nullable<bool> CanCancel()
        {
            return true;
        }
    }
}
