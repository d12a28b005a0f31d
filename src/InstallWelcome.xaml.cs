/*
 * Runs the welcome page, where the user picks full or custom setup, sets the install folder and
 * accepts the license. TargetPath is a dependency property kept in sync with the text box in both
 * directions, and each change to it or to the setup type reruns the path and disk check. That
 * check shows one of three panels: required space, a blocking error or a non-blocking warning, and
 * it repeats every three seconds while disk space is short or the folder holds files. The radio
 * choice decides whether Install (full) or Next (custom) is visible; either is enabled from the
 * license box and the error panel, and stores the folder in the shared setup info when clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Extensions;
using EmbeddedUI.Converters;


namespace EmbeddedUI
{
	/// <summary>
	/// Welcome page
	/// </summary>
	public partial class InstallWelcome : System.Windows.Controls.Page, IWizardPage
	{
		public static readonly DependencyProperty TargetPathProperty = DependencyProperty.Register(
			"TargetPath", typeof(string), typeof(InstallWelcome));
		public string TargetPath
		{
			get { return (string)GetValue(TargetPathProperty); }
			set { SetValue(TargetPathProperty, value); }
		}

		public InstallWelcome()
		{
			InitializeComponent();
			// Handlers are attached before a radio button is checked, so the initial check below
			// already sets the mode, fills the cost text and runs a verification.
			customSetupRb.Checked += new RoutedEventHandler(customSetup_Checked);
			fullSetupRb.Checked += new RoutedEventHandler(fullSetup_Checked);

			// Complete mode preselects full setup; every other mode preselects custom.
			if (EuiHandler.SetupInfo.CurrentMode == SessionInfo.InstallMode.Complete)
				fullSetupRb.IsChecked = true;
			else
				customSetupRb.IsChecked = true;

			TargetPath = EuiHandler.SetupInfo.InstallDir;

			// With the install folder locked, the folder row is hidden and its box made read-only.
			if (EuiHandler.SetupInfo.DISABLEINSTALLDIR)
			{
				TargetPathTextBox.IsReadOnly = true;
				InstallDirStack.Visibility = Visibility.Collapsed;
			}

			// With no features to display, the choice between full and custom setup is hidden.
			if (EuiHandler.SetupInfo.Features == null || !EuiHandler.SetupInfo.Features.HasDisplayItems)
			{
				InstallTypeStack.Visibility = Visibility.Collapsed;
			}

			// The page is built anew each time it is shown, so its checks stop when it goes.
			Unloaded += (s, e) => verifyTimer?.Stop();
		}
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Setting TargetPath, from code, the browse dialog or typing, pushes the value into
			// the text box and reruns the check.
			if (e.Property == TargetPathProperty)
			{
				TargetPathTextBox.Text = e.NewValue as string;
			    VerifyTargetPathAndDiskSpace();
			}
		}

		/// <summary>
		/// Shared with CustomSetup: returns a stopped timer at Input priority that calls tick every
		/// three seconds once the caller starts it.
		/// </summary>
		public static DispatcherTimer CreateVerifyTimer(Action tick)
		{
			var verifyTimer = new DispatcherTimer(DispatcherPriority.Input);
			verifyTimer.Interval = TimeSpan.FromSeconds(3);
			verifyTimer.Tick += (s, e) => { tick(); };
			return verifyTimer;
		}	

		DispatcherTimer verifyTimer;
		void VerifyTargetPathAndDiskSpace()
		{
			if (verifyTimer != null)
				verifyTimer.Stop();
			
			String warning = String.Empty;
            bool showAsWarning = false;
			// An invalid path is reported first as a blocking error. Disk space is checked here
			// only for full setup, and the timer keeps rechecking while space is short.
			if (!EuiHandler.SetupInfo.DONTVALIDATEPATH && !SessionInfo.VerifyTargetPath(TargetPath))
                warning = EmbeddedUI.Properties.Resource.String_IncorrectInstallPath;
			else if (EuiHandler.SetupInfo.CurrentMode == SessionInfo.InstallMode.Complete)
			{				
				warning = EuiHandler.SetupInfo.VerifyDiskSpace(TargetPath);
				if (warning.IsDefined())
				{
					if (verifyTimer == null)
					{
						verifyTimer = CreateVerifyTimer(VerifyTargetPathAndDiskSpace);
					}
					verifyTimer.Start();
				}
			}
            // The root and non-empty-folder notes are added only when no error was found,
            // validation is on and a path is set. For a drive root that already holds files, both
            // notes appear on two lines in the warning panel.
            if (warning.NotDefined() && !EuiHandler.SetupInfo.DONTVALIDATEPATH && TargetPath.IsDefined())
            {
                if (TargetPath.PathIsLogicalRoot())
                {
                    warning = EmbeddedUI.Properties.Resource.String_NotRecommendedInstallInRoot;
                    showAsWarning = true;
                }

                if (!TargetPath.PathIsEmptyDir())
                {
                    if (warning.IsDefined())
                        warning += Environment.NewLine;
                    warning += EmbeddedUI.Properties.Resource.String_FolderHasFiles;
                    // showAsWarning sends the message to the warning panel, which leaves the
                    // Install and Next buttons enabled, because they bind only to the error panel's
                    // visibility. The timer is re-armed so that the folder becoming empty clears
                    // the note.
                    showAsWarning = true;

                    if (verifyTimer == null)
                    {
                        verifyTimer = CreateVerifyTimer(VerifyTargetPathAndDiskSpace);
                    }
                    verifyTimer.Start();
                }
            }

			// Only the error panel disables Install and Next; the warning panel and the
			// required-space text leave them enabled.
			if (warning.NotDefined())
			{
				TargetPathError.Visibility = Visibility.Collapsed;
                TargetPathWarning.Visibility = Visibility.Collapsed;
                RequiredDiskSpace.Visibility = Visibility.Visible;
			}
			else 
			{
                RequiredDiskSpace.Visibility = Visibility.Collapsed;
                if (showAsWarning)
                {
                    TargetPathWarningTextBlock.Text = warning;
                    TargetPathWarning.Visibility = Visibility.Visible;
                    TargetPathError.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TargetPathErrorTextBlock.Text = warning;
                    TargetPathError.Visibility = Visibility.Visible;
                    TargetPathWarning.Visibility = Visibility.Collapsed;
                }
			}
		}
		public FrameworkElement GetPageButtons()
		{
			Grid buttons = new Grid();

			Binding agreeLicenseChecked = new Binding("IsChecked")
			{
				Source = agreeLicenseCb
			};

			Binding targetPathErrorVisible = new Binding("IsVisible")
			{
				Source = TargetPathError,
				Converter = new BooleanNegationConverter()
			};

			Button installButton = new Button();
			installButton.Content = EmbeddedUI.Properties.Resource.String_Install;
			installButton.IsDefault = true;
			installButton.Click += (s, e) =>
			{
				// The folder is copied into the setup info only on click, not as the user types.
				EuiHandler.SetupInfo.InstallDir = TargetPath;
				if (NavigationService.Navigate(SetupWizard.GetPageUri("SetupProgress.xaml")))
				{
					EuiHandler.CurrentEui.StartInstall();
				}
			};
			Binding fullSetupChecked = new Binding("IsChecked")
			{
				Source = fullSetupRb,
				Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
			};
			
			// Install is visible only for full setup and Next only for custom, so just one of the
			// two default buttons shows at a time.
			installButton.SetBinding(UIElement.VisibilityProperty, fullSetupChecked);

			MultiBinding agreementAndPath = new MultiBinding()
			{
				Converter = new MultiBooleanToBooleanConverter()
			};
			agreementAndPath.Bindings.Add(agreeLicenseChecked);
			agreementAndPath.Bindings.Add(targetPathErrorVisible);

			// Both buttons combine the license check box with the negated visibility of the error
			// panel.
			BindingOperations.SetBinding(installButton, UIElement.IsEnabledProperty, agreementAndPath);


			buttons.Children.Add(installButton);

			Button nextButton = SetupWizard.CreateNextButton(this);
			nextButton.IsDefault = true;
			nextButton.Click += (s, e) =>
			{
				EuiHandler.SetupInfo.InstallDir = TargetPath;
				NavigationService.Navigate(SetupWizard.GetPageUri("CustomSetup.xaml"));
			};
			Binding customSetupChecked = new Binding("IsChecked")
			{
				Source = customSetupRb,
				Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
			};
			nextButton.SetBinding(UIElement.VisibilityProperty, customSetupChecked);

			MultiBinding agreementAndPath2 = new MultiBinding()
			{
				Converter = new MultiBooleanToBooleanConverter()
			};
			agreementAndPath2.Bindings.Add(agreeLicenseChecked);
			agreementAndPath2.Bindings.Add(targetPathErrorVisible);
			BindingOperations.SetBinding(nextButton, UIElement.IsEnabledProperty, agreementAndPath2);
			buttons.Children.Add(nextButton);

			return buttons;
		}

		private void ShowLicense_Click(object sender, RoutedEventArgs e)
		{
			SetupWizard wnd = EuiHandler.CurrentEui.MainWindow;
			System.IO.Stream license = EuiHandler.SetupInfo.ProductLicense;
			// The license dialog opens only if both the main window and the license stream exist.
			if (wnd != null && license != null)
			{
			    LicenceAgreementDlg dialog = new LicenceAgreementDlg(wnd, license);
				dialog.ShowDialog();
			}
		}

		public MessageResult? ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
		{
			return null;
		}

		public bool? CanCancel()
		{
			return true;
		}

		private void BrowsePath_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Window wnd = SetupWizard.GetMainWnd();
                BrowseForFolder dialog = new BrowseForFolder();
			    // Any exception from the dialog is caught below, and an empty or whitespace result
			    // keeps the current path.
			    string selectedPath = dialog.SelectFolder(null, TargetPath, wnd, EuiHandler.SetupInfo.DONTVALIDATEPATH);


			    if (!String.IsNullOrWhiteSpace(selectedPath))
					TargetPath = selectedPath;
			}
			catch(Exception ) {}
		}

		private void fullSetup_Checked(object sender, RoutedEventArgs e)
		{
			EuiHandler.SetupInfo.CurrentMode = SessionInfo.InstallMode.Complete;
            // The cost is read after the mode is set, so the text matches the chosen setup type.
            RequiredSpaceMb.Text = EuiHandler.SetupInfo.CurrentCost().TotalBytes.ToMegabytesStr();		
			VerifyTargetPathAndDiskSpace();
		}
		private void customSetup_Checked(object sender, RoutedEventArgs e)
		{
			EuiHandler.SetupInfo.CurrentMode = SessionInfo.InstallMode.Custom;
            RequiredSpaceMb.Text = EuiHandler.SetupInfo.CurrentCost().TotalBytes.ToMegabytesStr();
			VerifyTargetPathAndDiskSpace();
		}

		private void TargetPathTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Without this comparison, setting TargetPath writes the text box, which raises
			// TextChanged and sets TargetPath again; equal values end that round trip.
			if (TargetPathTextBox.Text != TargetPath)
				TargetPath = TargetPathTextBox.Text;
		}
	}
}
