/*
 * Shows the page for an interrupted setup: when built, it marks the main window's taskbar entry as
 * an error with a full progress bar and an interrupted description. Its only button closes setup.
 * It handles no installer messages and always allows cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Extensions;

namespace EmbeddedUI
{
	/// <summary>
	/// Interaction logic for SetupCanceled.xaml
	/// </summary>
	public partial class SetupCanceled : System.Windows.Controls.Page, IWizardPage
	{
		public SetupCanceled()
		{
			InitializeComponent();
			TaskbarItemInfo tbi = SetupWizard.GetMainWnd().TaskbarItemInfo;
			tbi.Description = EmbeddedUI.Properties.Resource.String_InstallWasInterrupted;
			tbi.ProgressState = TaskbarItemProgressState.Error;
			tbi.ProgressValue = 100;
		}

		public FrameworkElement GetPageButtons()
		{
			Button buttonClose = new Button();
			buttonClose.Content = EmbeddedUI.Properties.Resource.String_Close;
			buttonClose.IsDefault = true;
			// Being both default and cancel, the button closes setup on Enter or Esc.
			buttonClose.IsCancel = true;
			buttonClose.Click += (s, e) =>
			{
                SetupWizard.CloseSetup();
			};

			return buttonClose;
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
