/*
 * Drives the feature-selection page: it shows how much disk space the current selection needs,
 * adds or frees, keeps the check-all box in step with the feature list, and checks that the
 * install folder has room. The page follows the shared feature list only while loaded, and every
 * list change refreshes the space text and, unless a bulk change is underway, rechecks disk space.
 * Bulk actions such as check all and set default clear _needVerifyDiskSpace around the change, so
 * the check runs once afterwards. While space is short a timer repeats the check, and the Next
 * button stays disabled for as long as the error panel shows.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Extensions;
using EmbeddedUI.Converters;


namespace EmbeddedUI
{
    /// <summary>
    /// Interaction logic for CustomSetup.xaml
    /// </summary>
    public partial class CustomSetup : System.Windows.Controls.Page, IWizardPage
    {
        /// <summary>
        /// False only while a check-all or default selection is running, so the many list changes
        /// it raises don't each rerun the disk check.
        /// </summary>
        bool _needVerifyDiskSpace;
        private readonly bool modeModify;
		
        public FeatureList Features { get; set; }
		
        public CustomSetup()
        {
            InitializeComponent();
            // Fixed when the page is built; modify mode changes the space wording, the button
            // labels and what Ctrl does on Set Default.
            modeModify = (EuiHandler.SetupInfo.CurrentMode == SessionInfo.InstallMode.Modify);
			_needVerifyDiskSpace = true;			
			Features = EuiHandler.SetupInfo.Features;
			DataContext = this;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            Features.CollectionChanged += Features_CollectionChanged;
            // Fills the space text, the check-all box and the disk check on each show; the null
            // arguments are never read.
            Features_CollectionChanged(null, null);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The list outlives the page: a page no longer shown stops following it and checking.
            Features.CollectionChanged -= Features_CollectionChanged;
            verifyTimer?.Stop();
        }

		private void Features_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            if (modeModify)
            {
                // The sign of the cost picks the wording: zero shows the estimated size of all
                // features as occupied space, a positive value is extra space needed, and a
                // negative one is space freed, e.g. -5242880 is passed through Math.Abs and shown
                // as 5242880 bytes released.
                Int64 addSize = EuiHandler.SetupInfo.CurrentCost().TotalBytes;
                if (addSize == 0)
                {
                    addSize = EuiHandler.SetupInfo.Features.EstimatedSize.TotalBytes;
                    RequiredSpaceVal.Text = String.Format(EmbeddedUI.Properties.Resource.String_SizeOccupiedDiskSpace, addSize.ToMegabytesStr());
                }
                else if (addSize > 0)
                {
                    RequiredSpaceVal.Text = String.Format(EmbeddedUI.Properties.Resource.String_AdditionallyRequired, addSize.ToMegabytesStr());
                }
                else
                {
                    RequiredSpaceVal.Text = String.Format(EmbeddedUI.Properties.Resource.String_WillBeReleased, Math.Abs(addSize).ToMegabytesStr());
                }
            }
            else
            {

                Int64 requiredSize = EuiHandler.SetupInfo.CurrentCost().TotalBytes;
                RequiredSpaceVal.Text = String.Format(EmbeddedUI.Properties.Resource.String_ForInstallationRequired, requiredSize.ToMegabytesStr());
            }
			// Recomputed on each change, so the box follows selections made one feature at a time
			// as well as bulk ones.
			checkAllCb.IsChecked = Features.IsAllChecked;

		    if (_needVerifyDiskSpace)
		    {
		        VerifyDiskSpace();
		    }
		}
		private void checkAll_Click(object sender, RoutedEventArgs e)
		{
		    if (sender is System.Windows.Controls.CheckBox)
		    {
                Boolean check = ((sender as CheckBox).IsChecked == true);
				// Cleared so the list changes raised by CheckAll skip the disk check; it is set
				// back and the check runs once at the end.
				_needVerifyDiskSpace = false;
                Features.CheckAll(check);
				_needVerifyDiskSpace = true;
				VerifyDiskSpace();
		    }
		}

		private void setDefault_Click(object sender, RoutedEventArgs e)
		{
			_needVerifyDiskSpace = false;
			// In modify mode, holding Ctrl selects features by InstallState.Local instead of
			// InstallState.Default.
			if (modeModify && Keyboard.Modifiers == ModifierKeys.Control)
			{
				Features.CheckBy(InstallState.Local);
			}
			else
			{
				Features.CheckBy(InstallState.Default);
			}
			_needVerifyDiskSpace = true;
			VerifyDiskSpace();
		}

		public FrameworkElement GetPageButtons()
		{
			Grid grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			// In modify mode, unless the wizard began in Select mode, Back becomes Cancel and
			// closes setup instead of navigating back.
			bool nonBack = modeModify && (EuiHandler.SetupInfo.InitialMode != SessionInfo.InstallMode.Select);
			if (modeModify)
			{
				// A trailing period in the caption string is replaced by a colon.
				TableCaption.Text = EmbeddedUI.Properties.Resource.String_ChangeInstalledComponents.TrimEnd('.') + ":";
			}

			Button buttonBack = new Button();
			TextBlock label = new TextBlock()
			{
				Text = nonBack ? EmbeddedUI.Properties.Resource.String_Cancel : EmbeddedUI.Properties.Resource.String_Back,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
			};
			// The arrow glyph appears only on a real Back button and is left out when the button
			// reads Cancel.
			TextBlock arrowIcon = nonBack ? null : new TextBlock()
			{
				Text = char.ConvertFromUtf32(0xE00A),
				FontSize = 36,
				FontFamily = this.FindResource("GlyphDefaultFont") as System.Windows.Media.FontFamily,
				Margin = new Thickness(0, 4, 0, 0),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
			};
			StackPanel content = new StackPanel()
			{
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
			};
            if (arrowIcon != null)
				content.Children.Add(arrowIcon);
			content.Children.Add(label);
			buttonBack.Content = content;

			// IsCancel lets Esc trigger this button, whether it goes back or closes setup.
			buttonBack.IsCancel = true;
			Grid.SetColumn(buttonBack, 0);
			buttonBack.Click += (s, e) =>
			{
                if (nonBack)
                    SetupWizard.CloseSetup();
                else
                    NavigationService.GoBack();
			};
			grid.Children.Add(buttonBack);

			Button buttonNext = new Button();
			buttonNext.Content = (modeModify ? EmbeddedUI.Properties.Resource.String_Change : EmbeddedUI.Properties.Resource.String_Install);
			buttonNext.IsDefault = true;
			Grid.SetColumn(buttonNext, 1);
			buttonNext.Click += (s, e) =>
			{
				// Installation starts only if navigation to the progress page was accepted.
				if (NavigationService.Navigate(SetupWizard.GetPageUri("SetupProgress.xaml")))
				{
					EuiHandler.CurrentEui.StartInstall();		
				}
			};
			// Next is enabled exactly while the disk-space error panel is not visible.
			Binding targetPathErrorVisible = new Binding("IsVisible")
			{
				Source = TargetPathError,
				Converter = new BooleanNegationConverter()
			};
			BindingOperations.SetBinding(buttonNext, UIElement.IsEnabledProperty, targetPathErrorVisible);
			grid.Children.Add(buttonNext);

			return grid;
		}

		/// <summary>
		/// Returns null for every message, so this page handles none of them.
		/// </summary>
		public MessageResult? ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
		{
			return null;
		}

		public bool? CanCancel()
		{
			return true;
		}

		DispatcherTimer verifyTimer;
		/// <summary>
		/// Stops any pending tick first, then checks the shared install folder. On success the
		/// timer stays stopped; on error it shows the message and starts the timer, which calls
		/// this method again every three seconds until the error clears. The timer is created once
		/// and reused.
		/// </summary>
		void VerifyDiskSpace()
		{
			if (verifyTimer != null)
				verifyTimer.Stop();
			string installDir = EuiHandler.SetupInfo.InstallDir;		       
			string err = EuiHandler.SetupInfo.VerifyDiskSpace(installDir);
			if (string.IsNullOrEmpty(err))
			{
				TargetPathError.Visibility = Visibility.Collapsed;
				RequiredDiskSpace.Visibility = Visibility.Visible;
			}
			else
			{
				RequiredDiskSpace.Visibility = Visibility.Collapsed;
				TargetPathErrorTextBlock.Text = err;
				TargetPathError.Visibility = Visibility.Visible;

				if (verifyTimer == null)
				{
					verifyTimer = InstallWelcome.CreateVerifyTimer(VerifyDiskSpace);
				}
				verifyTimer.Start();
			}
		}
	}
}
