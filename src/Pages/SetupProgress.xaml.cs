/*
 * Shows installation progress for an embedded Windows Installer UI. ProcessMessage gets each
 * installer message and offers it to three handlers: one sets the cancel button, one moves the
 * progress bar and title, and one logs action text. Progress totals live in a ProgressCounter that
 * Reset replaces. The cancel button exists only after GetPageButtons has built it, so every
 * handler checks it for null. Log lines reach the UI thread through the dispatcher, and CanCancel
 * asks the user before an install is cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Deployment.WindowsInstaller;
using System.Windows.Threading;
using EmbeddedUI.Extensions;

namespace EmbeddedUI.Pages
{
    public partial class SetupProgress : Page, IWizardPage
    {
        /// <summary>
        /// When set, the next ProcessMessage call cancels the install and answers Cancel; it is
        /// cleared there so the cancel happens once.
        /// </summary>
        private bool needCancel = false;
        /// <summary>
        /// Holds the running progress totals; Reset swaps in a new instance, so counts from an
        /// earlier phase do not carry over.
        /// </summary>
        private ProgressCounter progressCounter = new ProgressCounter();
        private Button cancelBtn;
        /// <summary>
        /// Title given to Reset; while it is non-empty, it replaces the stage titles chosen in
        /// TryProgress.
        /// </summary>
        private string extraTitle;
        /// <summary>
        /// Setting the title also copies it to the main window's taskbar description, so both
        /// always show the same text.
        /// </summary>
        public string ProgressTitle_Text
        {
            get { return ProgressTitle.Text; }
            set
            {
                ProgressTitle.Text = value;
                SetupWizard.GetMainWnd().TaskbarItemInfo.Description = value;
            }
        }
        /// <summary>
        /// Last message queued for the log, used to drop consecutive repeats.
        /// </summary>
        private string prevMessage = string.Empty;

        public SetupProgress()
        {
            InitializeComponent();
            // Runs on every load of the page, so the bar and the preparation title are reset each
            // time it is shown.
            this.Loaded += (aa, bb) =>
            {
                ProgressBar.Value = 0;
                ProgressTitle_Text = Properties.Resource.String_Preparation;
            };

            LogExpander.Loaded += LogExpander_Loaded;

            // The log stays hidden until AsyncProgressLog queues its first non-empty line.
            LogExpander.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts a new progress phase. For example, Reset(null, true) gives a marquee bar,
        /// disables cancel and sets the installing title. An empty title is shown as given here,
        /// but TryProgress will ignore it later.
        /// </summary>
        public void Reset(string title, bool infinite)
        {
            progressCounter = new ProgressCounter();
            ProgressBar.Value = 0;
            ProgressBar.IsIndeterminate = infinite;
            var mainWindow = EuiHandler.CurrentEui.MainWindow;
            // The taskbar progress is updated only in this mode; in any other mode it is left
            // unchanged.
            if (mainWindow.TaskbarProgressMode == 1)
            {
                mainWindow.TaskbarItemInfo.ProgressState = infinite ? System.Windows.Shell.TaskbarItemProgressState.Indeterminate : System.Windows.Shell.TaskbarItemProgressState.Normal;
                mainWindow.TaskbarItemInfo.ProgressValue = 0.00;
            }
            ProgressText.Text = "";
            if (cancelBtn != null)
            {
                cancelBtn.IsEnabled = !infinite;
            }
            extraTitle = title;
            if(extraTitle != null){
                ProgressTitle_Text = extraTitle;
            } else {
                ProgressTitle_Text = Properties.Resource.String_Installing;
            }
            
        }

        private void LogExpander_Loaded(object sender, RoutedEventArgs e)
        {
            // 현재 높이로 재고정
            try 
            {
                // Fixes the page's maximum height to its height at load, so opening the log does
                // not make the page taller. Any failure is ignored.
                this.MaxHeight = this.ActualHeight;
            } catch (Exception) { }
        }

        public FrameworkElement GetPageButtons()
        {
            // Each call builds a new button and replaces the stored one. IsCancel lets the Escape
            // key press it.
            cancelBtn = new Button
            {
                Content = Properties.Resource.String_CancelInstall,
                IsCancel = true 
            };
            cancelBtn.Click += (s, e) =>
            {
                SetupWizard.CloseSetup();
            };
            return cancelBtn;
        }

        public MessageResult? ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            MessageResult? result = null;
            try
            {
                // The non-short-circuit | makes all three handlers see every message. OK is
                // returned if any of them handled it, and null if none did.
                if (EnableCancel(messageType, messageRecord) | 
                    TryProgress(messageType, messageRecord) |
                    ActionText(messageType, messageRecord))
                {
                    result = MessageResult.OK;
                }
                // A pending cancel overrides OK, so the installer gets Cancel after CancelInstall
                // has been called.
                if (needCancel)
                {
                    needCancel = false;
                    EuiHandler.CurrentEui.CancelInstall();
                    result = MessageResult.Cancel;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
       

        private bool TryProgress(InstallMessage messageType, Record messageRecord)
        {
            try
            {
                // ProgressCounter decides whether the message is a progress message; if it is not,
                // the method returns false and nothing changes.
                if (progressCounter.ProcessMessage(messageType, messageRecord))
                {
                    var pct = progressCounter.Percentage();
                    // The shown percentage never drops below 1, so a computed 0 appears as "1%".
                    if (pct < 1)
                    {
                        pct = 1;
                    }
                    // In marquee mode only the title is updated; the value, text and taskbar stay
                    // as they are.
                    if (!ProgressBar.IsIndeterminate)
                    {
                        ProgressBar.Value = progressCounter.CalcValue( ProgressBar.Minimum , ProgressBar.Maximum);
                        ProgressText.Text = pct + "%";
                        EuiHandler.CurrentEui.MainWindow.MoveTaskbarProgress(pct);
                    }

                    // Moving forward picks the title by stage. For example, 10% shows the
                    // preparation text, while 40% during a repair shows the correction text.
                    // Moving backward shows a cancelling title.
                    if (progressCounter.MoveForward)
                    {
                        if (StringExtensions.IsDefined(extraTitle))
                        {
                            ProgressTitle_Text = extraTitle;
                        }
                        else if (progressCounter.Preparing || pct < 15)
                        {
                            ProgressTitle_Text = Properties.Resource.String_Preparation;
                        }
                        else if (EuiHandler.SetupInfo.CurrentMode == SessionInfo.InstallMode.Remove)
                        {
                            ProgressTitle_Text = Properties.Resource.String_Deleting;
                        }
                        else if (EuiHandler.SetupInfo.CurrentMode == SessionInfo.InstallMode.Repair)
                        {
                            ProgressTitle_Text = Properties.Resource.String_Correction;
                        }
                        else
                        {
                            ProgressTitle_Text = Properties.Resource.String_Installing;
                        }
                    }
                    else
                    {
                        if (StringExtensions.IsDefined(extraTitle))
                        {
                            ProgressTitle_Text = string.Format(Properties.Resource.String_CancelOf, extraTitle);
                        }
                        else
                        {
                            ProgressTitle_Text = Properties.Resource.String_Canceling;
                        }
                    }
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool EnableCancel(InstallMessage messageType, Record messageRecord)
        {
            try
            {
                // Only CommonData messages with at least two fields are handled. When field 1 is
                // 2, a nonzero field 2 enables the cancel button and zero disables it. Other
                // values fall through and return false.
                if (messageType == InstallMessage.CommonData
                    && messageRecord != null && messageRecord.FieldCount >= 2)
                {
                    int dataType = messageRecord.GetInteger(1);
                    switch (dataType)
                    {
                        case 0x00:
                            break;
                        case 0x01:
                            break;
                        case 0x02:
                            if (cancelBtn != null)
                            {
                                int flag = messageRecord.GetInteger(2);
                                cancelBtn.IsEnabled = (flag != 0);
                            }
                            // The message counts as handled even when the button has not been
                            // built yet.
                            return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool ActionText(InstallMessage messageType, Record messageRecord)
        {
            try
            {
                // Every ActionStart message counts as handled, even when nothing is logged.
                if (messageType == InstallMessage.ActionStart)
                {
                    // Only records whose format ends in ": [1]. [2]" are logged. Field 2 holds the
                    // text, and field 1 holds the action name used for filtering.
                    if (messageRecord != null && messageRecord.FieldCount >= 2 && messageRecord.FormatString.EndsWith(": [1]. [2]"))
                    {
                        string message = messageRecord.GetString(2);
                        //업데이트 제거/공개/추가 등록 메시지 숨김
                        if (EuiHandler.SetupInfo.CurrentMode != SessionInfo.InstallMode.Remove)
                        {
                            var installerAction = messageRecord.GetString(1);
                            if (installerAction != null)
                            {
                                installerAction = installerAction.ToLower();
                                if (installerAction.Contains("remove") || installerAction.Contains("unpublish") || installerAction.Contains("unreg") 
                                                                       || installerAction.Contains("publish") || installerAction.Contains("odbc") || installerAction.Contains("delete")
                                                                       || installerAction.Contains("duplicate")
                                                                       || installerAction.Equals("RegisterProgIdInfo", StringComparison.OrdinalIgnoreCase)
                                                                       || installerAction.Equals("WriteIniValues", StringComparison.OrdinalIgnoreCase)
                                                                       || installerAction.Equals("WriteEnvironmentStrings", StringComparison.OrdinalIgnoreCase))
                                {
                                    message = null;
                                }
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            char[] chars = { ':', ';', ' ' };
                            // Trailing colons, semicolons and spaces are trimmed, so "Copying
                            // files: " becomes "Copying files".
                            message = message.TrimEnd(chars);
                            this.AsyncProgressLog(message);
                        }
                    }
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void AsyncProgressLog(string message)
        {
            try
            {
                // Blank messages and a repeat of the previous message are skipped. prevMessage is
                // updated before the dispatch, so a repeat that arrives before the UI runs is
                // still dropped.
                if (string.IsNullOrWhiteSpace(message) || message.Equals(this.prevMessage))
                {
                    return;
                }
                this.prevMessage = message;
                // Queues the append on the UI thread at Input priority, so the caller does not
                // wait for the text box.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action<string>(s =>
                {
                    if (this.LogExpander.Visibility == Visibility.Hidden && !string.IsNullOrEmpty(s))
                    {
                        this.LogExpander.Visibility = Visibility.Visible;
                    }
                    this.ProgressLog.AppendText(s + Environment.NewLine);
                    this.ProgressLog.ScrollToEnd();
                }), message);
            }
            catch (Exception)
            {
            }
        }

        public bool? CanCancel()
        {
            // If cancel is currently disabled, the user is only told, and false is returned
            // without asking.
            if (cancelBtn != null && !cancelBtn.IsEnabled)
            {
                EuiHandler.MessageBox(Properties.Resource.String_CannotShutDownWarrning, MessageButtons.OK, MessageIcon.Information);
                return false;
            }
            var result = EuiHandler.MessageBox(Properties.Resource.String_CancelInstallQuestion, MessageButtons.YesNo, MessageIcon.Question);
            // Either Yes or OK counts as agreeing to cancel; any other answer returns false.
            return (result == MessageResult.Yes) || (result == MessageResult.OK);
        }
    }
}
