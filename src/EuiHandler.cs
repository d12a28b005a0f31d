/*
 * Hosts a WPF setup wizard on its own STA thread and bridges it to the Windows Installer thread
 * that drives the install. Initialize starts the UI thread and blocks until the wizard calls
 * StartInstall, cancels, or the UI thread ends. After that, each ProcessMessage call is posted to
 * the wizard's dispatcher, and the installer thread waits on shared manual-reset events for the
 * answer. The pause event holds the installer while a message box is open, the cancel and shutdown
 * events turn waits into Cancel or fallback results, and appExitReached releases every wait once
 * the UI thread exits.
 */
using EmbeddedUI.Extensions;
using EmbeddedUI.Properties;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading;
using System.Runtime;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Input;


namespace EmbeddedUI
{
    public class EuiHandler : IEmbeddedUI
    {
        private System.Threading.Thread uiThread;
        private System.Windows.Application uiApp;
        private EmbeddedUI.SetupWizard mainWnd;
        private EmbeddedUI.BaseInfo baseInfo;
        private EmbeddedUI.SessionInfo sessionInfo;
        /// <summary>
        /// Set by each constructor call, so the static members see the most recently constructed
        /// handler, from either thread.
        /// </summary>
        private static EuiHandler current;//for use on GUI thread
        /// <summary>
        /// Builds the full SessionInfo; it is run by LazyInit on a worker task after the wizard
        /// loads, not during Initialize.
        /// </summary>
        private Func<EmbeddedUI.SessionInfo> lazyInit;

        //events
        private System.Threading.ManualResetEvent installStartEvent;
        /// <summary>
        /// Set only when UiAppProc finishes, normally or by exception; each wait array includes it,
        /// so the installer thread cannot stay blocked after the UI is gone.
        /// </summary>
        private System.Threading.ManualResetEvent appExitReached;
        private ManualResetEvent messageDoneEvent;
        /// <summary>
        /// Signalled means running: it starts set, PauseInstall(true) resets it, and waits on
        /// waitInstallPause then block until it is set again, the UI exits or shutdown is
        /// signalled.
        /// </summary>
        private ManualResetEvent installPauseEvent;
        /// <summary>
        /// Raised by CancelInstall; ProcessMessage consumes it by resetting it and returning
        /// Cancel.
        /// </summary>
        private System.Threading.ManualResetEvent installCancelRequest;
        private System.Threading.ManualResetEvent shutdownReceived;
        /// <summary>
        /// Index order matters: ProcessMessage treats 0 as the wizard's answer, 2 as a cancel, and
        /// 1 or 3 as a fallback to None.
        /// </summary>
        private System.Threading.WaitHandle[] waitMessageInvoke;
        private System.Threading.WaitHandle[] waitInstallPause;
        private bool installCancelRequested;
        /// <summary>
        /// Exception that ended UiAppProc, rethrown by InitializeUiApp when the UI thread exits
        /// before the install starts.
        /// </summary>
        private System.Exception appExitDueError;
        private bool silentInit;

        public static SessionInfo SetupInfo => current.sessionInfo;

        public static EuiHandler CurrentEui { get => current; }
        public bool IsLoaded { get; private set; }
        public bool InitializeErrorMessaged { get; private set; }
        /// <summary>
        /// Initialize sets this to 1; Shutdown compares it with installsFinishedCount to tell the
        /// wizard whether setup completed.
        /// </summary>
        public int installsRequiredCount;
        public int installsFinishedCount = 0;
        private bool installInitializeDone=false;
        public bool installRollbackDetected = false;
        private bool rebootAtEndScheduled = false;
        public bool IsRebootAtEndScheduled
        {
            get => rebootAtEndScheduled;
            set => rebootAtEndScheduled = value;
        }

        public SetupWizard MainWindow
        {
            get => mainWnd;
        }

        public bool IsCanceledOrFinished() => (installCancelRequested || shutdownReceived.WaitOne(0));
        public bool IsClosed() => appExitReached.WaitOne(0);

        /// <summary>
        /// Returns at once when running, and also when the UI has exited or shutdown started, so
        /// callers cannot hang on a dead UI.
        /// </summary>
        public void WaitIfPaused()
        {
            WaitHandle_WaitAny(waitInstallPause, null);
        }

        public EuiHandler()
        {
            current = this;
            installStartEvent = new ManualResetEvent(false);
            appExitReached = new ManualResetEvent(false);
            messageDoneEvent = new ManualResetEvent(false);
            installPauseEvent = new ManualResetEvent(true);
            installCancelRequest = new ManualResetEvent(false);
            shutdownReceived = new ManualResetEvent(false);
            waitMessageInvoke = new WaitHandle[] { messageDoneEvent, appExitReached, installCancelRequest, shutdownReceived };
            waitInstallPause = new WaitHandle[] { installPauseEvent, appExitReached, shutdownReceived };
        }//ctor

        ~EuiHandler()
        {
        }//dtor

        /// <summary>
        /// Returns false for a null session, a UI level without all Full bits, or admin mode. On
        /// success it has blocked until the wizard started the install, then commits any session
        /// info and hands back SourceResolutionOnly.
        /// </summary>
        public Boolean Initialize(Session session, String resourcePath, ref InstallUIOptions internalUiLevel)
        {
            this.installsRequiredCount = 1;
            if (session == null) //safe
                return false;
            //check
            if (!ParseUiLevel(internalUiLevel) || session.IsAdminMode())
                return false;

            //create
            var bi = new EmbeddedUI.BaseInfo(session);
            var lazyInfo = new Func<SessionInfo>(() => {
                var si = new SessionInfo(session);
                si.LazyInit(session, null);
                return si;
            });

            var initOk = InitializeFullUi(bi, lazyInfo);
            if (initOk)
            {
                //all done: allow to commit info
                if (sessionInfo != null)
                    sessionInfo.CommitTo(session);
                CommitUiLevel(out internalUiLevel);
            }
            return initOk;
        }
        /// <summary>
        /// A cancel latches installCancelRequested and propagates; any other failure shows one
        /// error box, sets InitializeErrorMessaged so ProcessMessage skips its own error box, and
        /// returns false.
        /// </summary>
        public bool InitializeFullUi(BaseInfo baseInfo, Func<SessionInfo> lazyInfo)
        {
            try
            {
                this.baseInfo = baseInfo;
                lazyInit = lazyInfo;

                InitializeUiApp();

                if (sessionInfo != null)
                    sessionInfo.TryCommit();

                return true;
            }
            catch (InstallCanceledException)
            {
                installCancelRequested = true;
                throw;
            }
            catch (Exception)
            {
                MessageBox(Resource.String_InstallInitializationFailure, MessageButtons.OK, MessageIcon.Error);
                InitializeErrorMessaged = true;
                return false;
            }
            finally
            {
                // Set on every path, including failure, so CancelInstall switches from forcing
                // shutdown to raising a cancel request.
                installInitializeDone = true;
            }
        }
        /// <summary>
        /// Records Silent for MessageBox and accepts only when every bit of Full is set, so a level
        /// with only part of Full is rejected.
        /// </summary>
        private Boolean ParseUiLevel(InstallUIOptions internalUiLevel)
        {
            //assume UI version = 5
            silentInit = 0 != (internalUiLevel & InstallUIOptions.Silent);
            if ((internalUiLevel & InstallUIOptions.Full) != InstallUIOptions.Full)
                return false;
            return true;
        }
        private void CommitUiLevel(out InstallUIOptions internalUiLevel)
        {
            internalUiLevel = InstallUIOptions.SourceResolutionOnly;
        }

        //ui thread
        private void InitializeUiApp()
        {
            //prepare and create WPF app in another thread
            uiThread = new Thread(UiAppProc);
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();

            //wait create start or fail
            //!very important to avoid deadlock!
            int waitKind = WaitHandle_WaitAny(
                new WaitHandle[]
                {
                    installStartEvent,
                    installCancelRequest,
                    appExitReached,
                    shutdownReceived
                }, "InstallStart");

            // Also waits until the install is not paused, for example while a message box is open.
            WaitHandle_WaitAny(waitInstallPause, "InstallPause (start)");

            // waitKind is the index in the array above: 0 start, 1 cancel request; 2 (UI exited)
            // and 3 (shutdown) fall to the default branch.
            switch(waitKind)
            {
                case 0:
                    //normal, works
                    return;

                case 1:
                case 4:
                    //cancel
                    TryForceUiShutdown();
                    throw new InstallCanceledException();

                default:
                    //error
                    if (appExitDueError != null)
                        throw appExitDueError;
                    throw new InstallCanceledException();
            }
        }
        /// <summary>
        /// Body of the UI thread: builds the app and wizard and runs the WPF message loop, which
        /// returns only when the application shuts down.
        /// </summary>
        private void UiAppProc()
        {
            appExitDueError = null;
            try
            {
                //wpf app
                uiApp = new App();
                if (Application.ResourceAssembly == null)
                    Application.ResourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                mainWnd = new SetupWizard(this, baseInfo);
                mainWnd.Loaded += WizardLoaded;
                uiApp.SessionEnding += UserSessionEnding;
                uiApp.Run(mainWnd);
                //wait end
            }
            catch (Exception ex)
            {
                appExitDueError = ex;
            }

            //!very important
            //this must be force after threads wait or when application failed
            try
            {
                // Must run on every exit path: it releases any installer-thread wait that would
                // otherwise block forever.
                appExitReached.Set();
            }
            catch (Exception)
            {
            }
        }
        //ui thread
        private void UserSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            //cannot do anything without app change
        }
        /// <summary>
        /// Stops the wizard's dispatcher, which ends uiApp.Run, then gives the UI thread 30 seconds
        /// (30000 ms) before aborting it; each step swallows its own exceptions.
        /// </summary>
        private void TryForceUiShutdown()
        {
            try
            {
                if (mainWnd != null && !mainWnd.Dispatcher.HasShutdownStarted)
                    mainWnd.Dispatcher.InvokeShutdown();
            }
            catch (Exception)
            {
            }

            try
            {
                //keep some for finalize
                if (uiThread != null && uiThread.IsAlive)
                {
                    if (!uiThread.Join(30000))
                        uiThread.Abort();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the installer thread. An Error result marks a failure and may be replaced by OK
        /// after one error box. A pending cancel request overrides any result with Cancel.
        /// </summary>
        public MessageResult ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            // messageCount feeds messageId; the result stays None when the UI exits or shutdown is
            // signalled mid-message.
            messageCount++;
            MessageResult msgRes = MessageResult.None;
            try
            {
                detectInstallState(messageType, messageRecord);
                // With no UI to ask, the Error result goes through the one-time error box path
                // below.
                if (appExitReached.WaitOne(0) || uiThread == null)
                {
                    msgRes = MessageResult.Error;
                }
                else
                {
                    WaitHandle_WaitAny(waitInstallPause, "InstallPause (1)");

                    //message box calls must have sync with any input/lock thread
                    //cannot use sync invoke because via P/Invoke messed with fake thread ID

                    messageDoneEvent.Reset();
                    // Inactive operations are not run by the dispatcher, so the Completed and
                    // Aborted handlers are attached before the operation can finish; raising it to
                    // Normal afterwards lets it run.
                    var opResult = mainWnd.Dispatcher.BeginInvoke(DispatcherPriority.Inactive, new Func<MessageResult>(() =>
                    {
                        try
                        {
                            return mainWnd.ProcessMessage(messageType, messageRecord, buttons, icon, defaultButton);
                        }
                        catch (Exception)
                        {
                            return MessageResult.Error;
                        }
                    }));

                    opResult.Completed += delegate (object s, EventArgs e) { messageDoneEvent.Set(); };//success
                    opResult.Aborted += delegate (object s, EventArgs e) { messageDoneEvent.Set(); };//cancel/exit

                    opResult.Priority = DispatcherPriority.Normal;//higher - lock here; lower - skip invoke

                    // Blocks without timeout until the wizard answers, the UI exits, a cancel is
                    // requested or shutdown is signalled.
                    int waitKind = WaitHandle_WaitAny(waitMessageInvoke, "MessageInvoke");

                    //normal
                    if (waitKind == 0)
                    {
                        // An aborted operation also sets messageDoneEvent, so the status is
                        // checked before reading Result.
                        if (opResult.Status == DispatcherOperationStatus.Completed)
                            msgRes = (MessageResult)opResult.Result;//normal
                        else
                            msgRes = MessageResult.None;//something is wrong yet
                    }
                    else if (waitKind == 2)
                    {
                        //prevent dead locks on force (or ignore!?) message but cancel install
                        msgRes = MessageResult.Cancel;
                    }
                    else
                    {
                        //use defaults (execute action)
                        msgRes = MessageResult.None;//ignore
                    }
                }
            }
            catch (Exception)
            {
                //fail
                msgRes = MessageResult.Error;
            }

            //reset pause event during message processing
            WaitHandle_WaitAny(waitInstallPause, "InstallPause (2)");

            //failure processing
            if (msgRes == MessageResult.Error && processErrorOnce && InitializeErrorMessaged == false)
            {
                // Shown at most once per handler and never after the initialization error box; the
                // first Error shows the box and becomes OK, a later Error is returned unchanged.
                MessageBox(Resource.String_InstallError, MessageButtons.OK, MessageIcon.Error);
                processErrorOnce = false;

                //try to continue
                msgRes = MessageResult.OK;
            }

            //unexpected cancel (callback required) - just force it
            if (installCancelRequest.WaitOne(0))
            {
                //reset request on ignore
                installCancelRequest.Reset();
                //force
                msgRes = MessageResult.Cancel;
            }

            if (msgRes == MessageResult.Cancel)
                installCancelRequested = true;

            return msgRes;
        }
        /// <summary>
        /// Counts InstallEnd messages whose field 3 is 1; Shutdown compares the count with
        /// installsRequiredCount.
        /// </summary>
        private void detectInstallEnd(InstallMessage messageType, Record messageRecord)
        {
            if (messageType == InstallMessage.InstallEnd && messageRecord != null && messageRecord.FieldCount >= 3 && messageRecord.GetInteger(3/*IsFinished*/) == 1)
            {
                installsFinishedCount++;
            }
        }
        private void detectInstallRollback(InstallMessage messageType, Record messageRecord)
        {
            // Flags a rollback once an ActionStart record names the action Rollback, compared
            // case-insensitively; nothing here clears the flag.
            if (messageType == InstallMessage.ActionStart && messageRecord != null && messageRecord.FieldCount >= 1 && messageRecord.GetString(1).Equals("Rollback", StringComparison.OrdinalIgnoreCase))
            {
                installRollbackDetected = true;
            }

        }
        private void detectRebootRestart(InstallMessage messageType, Record messageRecord)
        {
            // Requires exactly two fields: field 1 must be ScheduleReboot and field 2 must be 1.
            if (messageType == InstallMessage.Info && messageRecord != null && messageRecord.FieldCount == 2 
                && messageRecord.GetString(1/*ScheduleReboot*/).Equals("ScheduleReboot", StringComparison.OrdinalIgnoreCase) 
                && messageRecord.GetInteger(2) == 1)
            {
                rebootAtEndScheduled = true;
            }
        }
        private void detectInstallState(InstallMessage messageType, Record messageRecord)
        {
            detectInstallEnd(messageType, messageRecord);
            detectInstallRollback(messageType, messageRecord);
            detectRebootRestart(messageType, messageRecord);
        }
        //user function, called early
        private void LazyInit()
        {
            // Runs on the task started by WizardLoaded. The result also replaces baseInfo, so
            // MessageBox later reads its product name; a cancel triggers Shutdown, other
            // exceptions fault the task.
            try
            {
                //NOTE: async context of wizard's ProcessMessage

                var info = lazyInit();

                sessionInfo = info;
                baseInfo = info;//rewrite with new session info
            }
            catch (InstallCanceledException)
            {
                Shutdown();
            }
            catch (Exception)
            {
                throw;
            }
        }

        //ui thread
        private void WizardLoaded(object sender, RoutedEventArgs e)
        {
            IsLoaded = true;
            var oldCursor = Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            Task.Run(new Action(() =>
            {
                //async
                LazyInit();

            })).ContinueWith((Task t1)=>
            {
                //join together with UI thread again
                mainWnd.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The continuation runs whether LazyInit succeeded or faulted, so the cursor
                    // is restored on the UI thread and InstallWelcome can receive a null
                    // sessionInfo.
                    System.Windows.Input.Mouse.OverrideCursor = oldCursor;
                    try
                    {
                        mainWnd.InstallWelcome(sessionInfo);
                    }
                    catch (Exception)
                    {
                    }
                }), DispatcherPriority.Input);
            });
        }
        public void StartInstall()
        {
            installStartEvent.Set();
        }
        public void PauseInstall(bool pause)
        {
            if (pause)
                installPauseEvent.Reset();
            else
                installPauseEvent.Set();
        }
        /// <summary>
        /// Returns true when the caller must force the shutdown itself: before initialization has
        /// ended or once shutdown was signalled. Otherwise it raises the cancel request, which
        /// ProcessMessage turns into Cancel.
        /// </summary>
        public bool CancelInstall()
        {
            bool forceShutdown = false;

            if (installInitializeDone ==false || shutdownReceived.WaitOne(0))//already closing
                forceShutdown = true;
            else
                installCancelRequest.Set();

            return forceShutdown;
        }
        /// <summary>
        /// In silent mode no box is shown: OK buttons answer OK, others None.
        /// </summary>
        public static MessageResult MessageBox(string text, MessageButtons buttons, MessageIcon icon)
        {
            MessageResult msgr = MessageResult.None;

            if (current?.silentInit ?? false)
            {
                //button OK simulation
                //just ignore and lose message
                if (buttons == MessageButtons.OK)
                    msgr = MessageResult.OK;
                else
                    msgr = MessageResult.None;

                return msgr;
            }

            //custom kind of this message
            string msgTitle = "Setup";
            
            // A yes/no button set without an icon gets the Question image.
            var btns = MessageTools.Convert(buttons);
            var img = MessageTools.Convert(icon);

            if (img == MessageBoxImage.None)
            {
                if (btns == MessageBoxButton.YesNo || btns == MessageBoxButton.YesNoCancel)
                    img = MessageBoxImage.Question;
            }

            try
            {
                Window wnd = null;

                if (CurrentEui != null)
                {
                    // Pauses the installer while the box is open; the finally block resumes it.
                    CurrentEui.PauseInstall(true);
                    wnd = CurrentEui.mainWnd;

                    if (CurrentEui.baseInfo != null && CurrentEui.baseInfo.ProductName.IsDefined())
                        msgTitle = CurrentEui.baseInfo.ProductName;
                }

                //check availability
                if (wnd != null)
                {
                    //avoid hang with invoke, just drop it
                    try
                    {
                        // The window owns the box only on its own, still running UI thread; called
                        // from the installer thread, as in InitializeFullUi, the box has no owner.
                        if (wnd.Dispatcher.HasShutdownStarted || wnd.Dispatcher.HasShutdownFinished || !wnd.Dispatcher.CheckAccess())
                            wnd = null;
                    }
                    catch (Exception)
                    {
                        wnd = null;
                    }
                }

                if (text == null)
                    text = string.Empty;

                MessageBoxResult mbr;

                //allow to close
                if (wnd != null)
                {
                    //light emphasize on taskbar?
                    var oldProgressState = wnd.TaskbarItemInfo.ProgressState;
                    double oldProgressValue = wnd.TaskbarItemInfo.ProgressValue;
                    // Marks the taskbar button as Error or Paused while the box is up; both values
                    // are restored afterwards.
                    wnd.TaskbarItemInfo.ProgressValue = 100;
                    wnd.TaskbarItemInfo.ProgressState = icon == MessageIcon.Error ? System.Windows.Shell.TaskbarItemProgressState.Error : System.Windows.Shell.TaskbarItemProgressState.Paused;

                    mbr = FlatMessageBox.Show(wnd, text, msgTitle, img, btns);

                    wnd.TaskbarItemInfo.ProgressState = oldProgressState;
                    wnd.TaskbarItemInfo.ProgressValue = oldProgressValue;
                }
                else
                {
                    mbr = FlatMessageBox.Show(text, msgTitle, img, btns);
                }

                msgr = MessageTools.Convert(mbr, buttons);
            }
            catch (Exception)//code bug or resource fail
            {
                //use simple message (just in case)
                try
                {
                    // Falls back to the plain WPF box. If that also fails, the result stays None.
                    var plainResult = System.Windows.MessageBox.Show(text, msgTitle, btns, img);
                    msgr = MessageTools.Convert(plainResult, buttons);
                }
                catch (Exception)
                {
                    //give up and ignore
                }
            }
            finally
            {
                CurrentEui?.PauseInstall(false);//ignore error
            }

            return msgr;
        }
        /// <summary>
        /// Returns at once if the UI already exited. Otherwise it waits out any pause, signals
        /// shutdownReceived to release pending waits, asks the wizard to show its exit page and
        /// joins the UI thread without timeout. setupComplete: 1 of 1 finished gives true, 0 of 1
        /// gives false.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                if (appExitReached.WaitOne(0) || uiThread == null)
                    return;//not need

                WaitHandle_WaitAny(waitInstallPause, "InstallPause (shutdown)");

                //indication for fast shutdown
                shutdownReceived.Set();
                bool setupComplete = installsFinishedCount != 0 && installsFinishedCount >= installsRequiredCount;
                mainWnd.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    mainWnd.TryNavigateToExit(setupComplete);
                }));

                //wait need complete
                uiThread.Join();
            }
            catch (Exception)
            {
                TryForceUiShutdown();
            }
        }//Shutdown

        /// <summary>
        /// Calls compile only when TRACE is defined. setup.LOG, matched case-insensitively, becomes
        /// setup.EUI.log; a name without .log gets .EUI.log appended.
        /// </summary>
        [Conditional("TRACE")]
        private void TrySwitchLog(Session session)
        {
            try
            {
                //for our process only
                var curLogStr = SessionExtensions.SafeProp(session, "MsiLogFileLocation", "");
                if (curLogStr.IsDefined())
                {
                    if (curLogStr.ToLower().EndsWith(".log"))
                        curLogStr = curLogStr.Remove(curLogStr.Length - 4);
                    curLogStr += ".EUI.log";
                }
            }
            catch (Exception)
            {
                //just drop
            }
        }//TrySwitchLog

        /// <summary>
        /// Sends an Initialize message through ProcessMessage so the wizard handles it like an
        /// installer message; field 0 is the title, field 1 is 1 when infinite is true.
        /// </summary>
        public void TryRestartProgress(string title, bool infinite)
        {
            try
            {
                var rec = new Record(2);
                rec[0] = title;
                rec[1] = (infinite ? 1 : 0);
                this.ProcessMessage(InstallMessage.Initialize, rec, MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1);
                Thread.Sleep(100);
            }
            catch (Exception)
            {
                //not important
            }
        }

        /// <summary>
        /// Waits without timeout and returns the index of the signalled handle, the lowest index
        /// when several are set.
        /// </summary>
        private static int WaitHandle_WaitAny(WaitHandle[] waitHandles, string traceName)
        {
            return WaitHandle.WaitAny(waitHandles);
        }

        private Boolean processErrorOnce = true;
        public MessageResult? lastErrorMessaged;
        public InstallMessage? lastErrorType;
        public String lastErrorText;
        public int lastErrorCode;

        private ulong messageCount = 0;
        /// <summary>
        /// Formats messageCount as m plus eight hex digits, e.g. 26 gives m0000001A.
        /// </summary>
        private string messageId
        {
            get { return $"m{messageCount:X8}"; }
        }
    }//class

}//namespace
