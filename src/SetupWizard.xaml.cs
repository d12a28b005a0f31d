using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Extensions;
using EmbeddedUI.FlatWindow;
using EmbeddedUI.Pages;
using EmbeddedUI.Properties;

namespace EmbeddedUI
{
    /// <summary>
    /// The wizard's main window: a header with the product, a frame for the pages and a place for the
    /// current page's buttons. It runs on the UI thread that EuiHandler starts.
    /// </summary>
    public partial class SetupWizard : Window
    {
        private readonly EuiHandler eui;
        // Set once the wizard may really close; any other close request goes through CloseSetup.
        private bool closeConfirmed;

        /// <summary>1 shows install progress on the taskbar button.</summary>
        public int TaskbarProgressMode { get; set; } = 1;

        public SetupWizard(EuiHandler eui, BaseInfo info)
        {
            this.eui = eui;
            InitializeComponent();

            Title = info.ProductTitle.IsDefined() ? info.ProductTitle : BaseInfo.DefaultTitle;
            MediumTitle.Text = info.ProductTitle;
            try
            {
                if (info.ProductLogo != null)
                    LogoImage.Source = BitmapFrame.Create(info.ProductLogo, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                if (info.ProductColor.IsDefined())
                    Header.Background = (Brush)new BrushConverter().ConvertFromString(info.ProductColor);
            }
            catch (Exception)
            {
                // A broken logo or colour leaves the plain header.
            }
            Closing += SetupWizard_Closing;
        }

        public static SetupWizard GetMainWnd()
        {
            return EuiHandler.CurrentEui?.MainWindow;
        }

        public static Uri GetPageUri(string name)
        {
            string folder = name == "SetupProgress.xaml" ? "Pages/" : "";
            return new Uri($"/{typeof(SetupWizard).Assembly.GetName().Name};component/{folder}{name}", UriKind.Relative);
        }

        public static Button CreateNextButton(Page page)
        {
            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            content.Children.Add(new TextBlock
            {
                Text = Resource.String_Next,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });
            content.Children.Add(new TextBlock
            {
                Text = char.ConvertFromUtf32(0xE009),
                FontSize = 36,
                FontFamily = page.FindResource("GlyphDefaultFont") as FontFamily,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });
            return new Button { Content = content };
        }

        /// <summary>
        /// Cancel or Close as the user asks it: the current page may refuse; before the install starts
        /// and on the exit page the wizard closes, otherwise the installer is told to cancel.
        /// </summary>
        public static void CloseSetup()
        {
            var wnd = GetMainWnd();
            if (wnd == null)
                return;
            if ((wnd.PageFrame.Content as IWizardPage)?.CanCancel() == false)
                return;
            if (wnd.eui.CancelInstall())
                wnd.ForceClose();
        }

        /// <summary>Called once the package is read; null means reading it failed.</summary>
        public void InstallWelcome(SessionInfo info)
        {
            if (info == null)
            {
                EuiHandler.MessageBox(Resource.String_InstallInitializationFailure, MessageButtons.OK, MessageIcon.Error);
                ForceClose();
            }
            else if (info.LaunchMessages.Count > 0)
            {
                Navigate("InitializeError.xaml");
            }
            else
            {
                PreWelcomeSteps();
            }
        }

        /// <summary>Opens the first page for the mode chosen at launch.</summary>
        public void PreWelcomeSteps()
        {
            var info = EuiHandler.SetupInfo;
            switch (info.CurrentMode)
            {
                case SessionInfo.InstallMode.Complete:
                case SessionInfo.InstallMode.Custom:
                    if (info.Extras != null && info.Extras.DiagnosticSetup.IsDefined())
                        PageFrame.Navigate(new InstallServices(info.Extras));
                    else
                        Navigate("InstallWelcome.xaml");
                    break;
                case SessionInfo.InstallMode.Select:
                case SessionInfo.InstallMode.Remove:
                case SessionInfo.InstallMode.Repair:
                    Navigate("MaintenanceType.xaml");
                    break;
                case SessionInfo.InstallMode.Modify:
                    Navigate("CustomSetup.xaml");
                    break;
                case SessionInfo.InstallMode.Resume:
                    Navigate("SetupResume.xaml");
                    break;
                case SessionInfo.InstallMode.Patch:
                    Navigate("PatchWelcome.xaml");
                    break;
            }
        }

        /// <summary>
        /// An installer message on the UI thread: the current page answers first, then the wizard
        /// shows what the installer asks the user.
        /// </summary>
        public MessageResult ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            var page = PageFrame.Content as IWizardPage;
            var pageResult = page?.ProcessMessage(messageType, messageRecord, buttons, icon, defaultButton);
            if (pageResult != null)
                return pageResult.Value;

            switch (messageType)
            {
                case InstallMessage.FatalExit:
                case InstallMessage.Error:
                case InstallMessage.Warning:
                case InstallMessage.User:
                case InstallMessage.OutOfDiskSpace:
                    return EuiHandler.MessageBox(messageRecord?.ToString(), buttons, icon);

                case InstallMessage.RMFilesInUse:
                    return FilesInUse(messageRecord);

                case InstallMessage.Initialize:
                    // Sent by EuiHandler.TryRestartProgress: field 0 the title, field 1 is 1 for infinite.
                    if (page is SetupProgress progress && messageRecord != null)
                    {
                        string title = messageRecord.FormatString;
                        progress.Reset(title.IsDefined() ? title : null, messageRecord.GetInteger(1) == 1);
                    }
                    break;
            }
            return MessageResult.None;
        }

        /// <summary>Complete closes the wizard; otherwise the canceled page waits for Close.</summary>
        public void TryNavigateToExit(bool setupComplete)
        {
            if (setupComplete)
                ForceClose();
            else
                Navigate("SetupCanceled.xaml");
        }

        public void MoveTaskbarProgress(int percent)
        {
            if (TaskbarProgressMode == 1)
                TaskbarItemInfo.ProgressValue = percent / 100.0;
        }

        private MessageResult FilesInUse(Record messageRecord)
        {
            var dialog = new FilesInUseDlg { Owner = this, Title = Resource.String_FilesInUse };
            // The record pairs process ids with application names; the names are listed.
            for (int i = 1; messageRecord != null && i <= messageRecord.FieldCount; i++)
            {
                string name = messageRecord.GetString(i);
                if (name.IsDefined() && !int.TryParse(name, out _))
                    dialog.UsedFilesCollection.Add(name);
            }
            dialog.ShowDialog();

            if (dialog.Result != MessageBoxResult.OK)
                return MessageResult.Cancel;
            return dialog.NeedCloseApps ? MessageResult.OK : MessageResult.Ignore;
        }

        private void Navigate(string page)
        {
            PageFrame.Navigate(GetPageUri(page));
        }

        private void ForceClose()
        {
            closeConfirmed = true;
            Close();
        }

        private void PageFrame_Navigated(object sender, NavigationEventArgs e)
        {
            PageButtons.Content = (PageFrame.Content as IWizardPage)?.GetPageButtons();
        }

        private void SetupWizard_Closing(object sender, CancelEventArgs e)
        {
            // The caption's close button and Alt+F4 take the same path as Cancel.
            if (!closeConfirmed)
            {
                e.Cancel = true;
                Dispatcher.BeginInvoke(new Action(CloseSetup));
            }
        }

        private void Caption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Caption_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SystemMenuManager.ShowMenu(this, PointToScreen(e.GetPosition(this)));
        }
    }
}
