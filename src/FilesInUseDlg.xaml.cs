/*
 * Modal dialog that shows a list of file names and reports which button closed it. Show fills
 * UsedFilesCollection, blocks in ShowDialog, then returns Result, which the button handlers set
 * before closing.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;

namespace EmbeddedUI
{
    public partial class FilesInUseDlg
    {
        /// <summary>
        /// Defaults to true, and nothing in this class reads or changes it.
        /// </summary>
        public static readonly DependencyProperty NeedCloseAppsProperty =
            DependencyProperty.Register("NeedCloseApps", typeof(bool), typeof(FilesInUseDlg), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Stays None if the window is closed by any means other than the two buttons, and Show
        /// then returns None.
        /// </summary>
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(MessageBoxResult), typeof(FilesInUseDlg), new FrameworkPropertyMetadata(MessageBoxResult.None));

        public bool NeedCloseApps
        {
            get { return (bool)GetValue(NeedCloseAppsProperty); }
            set { SetValue(NeedCloseAppsProperty, value); }
        }

        public MessageBoxResult Result
        {
            get { return (MessageBoxResult)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public FilesInUseDlg()
        {
            InitializeComponent();

            // Starts empty; Show fills it after construction.
            UsedFilesCollection = new ObservableCollection<string>();
        }

        public static MessageBoxResult Show(Window owner, string title, List<string> files)
        {
            FilesInUseDlg fd = new FilesInUseDlg()
                               {
                                   Owner = owner,
                                   Title = title
                               };

            // files must not be null, and the names are added in list order.
            foreach (var file in files)
            {
                fd.UsedFilesCollection.Add(file);
            }

            fd.ShowDialog();
            // Read only after ShowDialog returns, once a button handler or the window close has
            // ended the dialog.
            return fd.Result;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            this.Close();
        }

        public ObservableCollection<string> UsedFilesCollection { get; private set; }
    }
}
