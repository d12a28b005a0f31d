/*
 * A modal message box styled from the application's resources. Callers use the static Show
 * methods, which set the text, icon and button set, show the window modally and return Result once
 * it closes. The Loaded handler reads MessageIcon and Buttons to pick a colored glyph and to build
 * a grid with one button per choice; each button stores its result before closing. The Closing
 * handler fills in a result when the window is shut without a button, so for the four handled
 * button sets Show does not return None.
 */
namespace EmbeddedUI
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for FlatMessageBox.xaml
    /// </summary>
    public partial class FlatMessageBox : Window
    {
        /// <summary>
        /// These dependency properties back the four public properties. Their defaults are empty
        /// text, no icon, an OK button and a None result. The Closing handler treats None as "no
        /// choice made yet".
        /// </summary>
        public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(string), typeof(FlatMessageBox), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty MessageIconProperty = DependencyProperty.Register("MessageIcon", typeof(MessageBoxImage), typeof(FlatMessageBox), new FrameworkPropertyMetadata(MessageBoxImage.None));
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register("Buttons", typeof(MessageBoxButton), typeof(FlatMessageBox), new FrameworkPropertyMetadata(MessageBoxButton.OK));
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(MessageBoxResult), typeof(FlatMessageBox), new FrameworkPropertyMetadata(MessageBoxResult.None));

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public MessageBoxImage MessageIcon
        {
            get { return (MessageBoxImage)GetValue(MessageIconProperty); }
            set { SetValue(MessageIconProperty, value); }
        }

        public MessageBoxButton Buttons
        {
            get { return (MessageBoxButton)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public MessageBoxResult Result
        {
            get { return (MessageBoxResult)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        /// <summary>
        /// The handlers are attached here so they are in place before ShowDialog. Loaded reads
        /// MessageIcon and Buttons, so those values must be set before the window loads, as both
        /// Show overloads do in their initializers.
        /// </summary>
        public FlatMessageBox()
        {
            InitializeComponent();
            Loaded += this.FlatMessageBox_Loaded;
            this.Closing += this.FlatMessageBox_Closing;
        }

        private void FlatMessageBox_Loaded(object sender, RoutedEventArgs rea)
        {
            // Caps the width at half the primary screen so long messages wrap instead of
            // stretching the window. For example, a 1920-pixel-wide screen gives a 960-pixel
            // limit.
            MaxWidth = SystemParameters.PrimaryScreenWidth * 0.5;
            // Hand, Exclamation and Asterisk share enum values with Error/Stop, Warning and
            // Information, so those values also land in these cases. None and other values leave
            // the icon text block unchanged.
            switch (MessageIcon)
            {
                case MessageBoxImage.Hand:
                    MessageIconTextBlock.Text = Char.ConvertFromUtf32(0xE004);
                    MessageIconTextBlock.Foreground = FindResource("ErrorBrush") as SolidColorBrush;
                    break;
                case MessageBoxImage.Exclamation:
                    MessageIconTextBlock.Text = Char.ConvertFromUtf32(0xE003);
                    MessageIconTextBlock.Foreground = FindResource("WarningBrush") as SolidColorBrush;
                    break;
                case MessageBoxImage.Question:
                    MessageIconTextBlock.Text = Char.ConvertFromUtf32(0xE002);
                    MessageIconTextBlock.Foreground = FindResource("QuestionBrush") as SolidColorBrush;
                    break;
                case MessageBoxImage.Asterisk:
                    MessageIconTextBlock.Text = Char.ConvertFromUtf32(0xE010);
                    MessageIconTextBlock.Foreground = FindResource("FocusTextBrush") as SolidColorBrush;
                    break;
            }

            // Each case adds one column per button so the buttons share the width equally. The
            // OK-only case needs no column definitions because a Grid without them has a single
            // column.
            Grid panel = new Grid();

            switch (Buttons)
            {
                case MessageBoxButton.OK:
                {
                    // Both IsDefault and IsCancel are set, so Enter and Escape both press the
                    // single OK button.
                    Button buttonOK = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_OK,
                        IsDefault = true,
                        IsCancel = true
                    };
                    // Every click handler stores Result before calling Close, so the Closing
                    // handler sees a choice already made and keeps it.
                    buttonOK.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.OK;
                        Close();
                    };
                    panel.Children.Add(buttonOK);
                    break;
                }

                case MessageBoxButton.OKCancel:
                {
                    Button buttonOK = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_OK,
                        IsDefault = true
                    };
                    buttonOK.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.OK;
                        Close();
                    };
                    Button buttonCancel = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_Cancel,
                        IsCancel = true
                    };
                    buttonCancel.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.Cancel;
                        Close();
                    };
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(buttonOK, 0);
                    Grid.SetColumn(buttonCancel, 1);
                    panel.Children.Add(buttonOK);
                    panel.Children.Add(buttonCancel);
                    break;
                }

                case MessageBoxButton.YesNo:
                {
                    Button buttonYes = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_Yes,
                        IsDefault = true
                    };
                    buttonYes.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.Yes;
                        Close();
                    };
                    Button buttonNo = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_No,
                        IsCancel = true
                    };
                    buttonNo.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.No;
                        Close();
                    };
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(buttonYes, 0);
                    Grid.SetColumn(buttonNo, 1);
                    panel.Children.Add(buttonYes);
                    panel.Children.Add(buttonNo);
                    break;
                }

                case MessageBoxButton.YesNoCancel:
                {
                    Button buttonYes = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_Yes,
                        IsDefault = true
                    };
                    buttonYes.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.Yes;
                        Close();
                    };
                    // No has neither IsDefault nor IsCancel, so only a direct click selects it;
                    // Enter picks Yes and Escape picks Cancel.
                    Button buttonNo = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_No,
                    };
                    buttonNo.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.No;
                        Close();
                    };
                    Button buttonCancel = new Button()
                    {
                        Content = EmbeddedUI.Properties.Resource.String_Cancel,
                        IsCancel = true
                    };
                    buttonCancel.Click += (object s, RoutedEventArgs e) =>
                    {
                        Result = MessageBoxResult.Cancel;
                        Close();
                    };
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    panel.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(buttonYes, 0);
                    Grid.SetColumn(buttonNo, 1);
                    Grid.SetColumn(buttonCancel, 2);
                    panel.Children.Add(buttonYes);
                    panel.Children.Add(buttonNo);
                    panel.Children.Add(buttonCancel);
                    break;
                }
            }

            // Replaces whatever the ButtonsPanel content control held with the grid built above.
            ButtonsPanel.Content = panel;
        }

        /// <summary>
        /// Blocks until the dialog closes, then returns the Result left by a button or by the
        /// Closing handler. This overload sets Owner so the dialog belongs to the given window.
        /// </summary>
        static public MessageBoxResult Show(Window owner, string message, string title, MessageBoxImage icon, MessageBoxButton buttons)
        {
            FlatMessageBox msg = new FlatMessageBox()
            {
                Owner = owner,
                Title = title,
                MessageText = message,
                MessageIcon = icon,
                Buttons = buttons
            };
            msg.ShowDialog();
            return msg.Result;
        }

        /// <summary>
        /// Runs on every close, including button clicks. Because buttons set Result first, only a
        /// close without a button, such as the title-bar close, reaches the switch.
        /// </summary>
        private void FlatMessageBox_Closing(object sender, CancelEventArgs e)
        {
            if (Result == MessageBoxResult.None)
                switch (Buttons)
                {
                    case MessageBoxButton.OK:
                        Result = MessageBoxResult.OK;
                        break;
                    case MessageBoxButton.OKCancel:
                        Result = MessageBoxResult.Cancel;
                        break;
                    case MessageBoxButton.YesNo:
                        Result = MessageBoxResult.No;
                        break;
                    case MessageBoxButton.YesNoCancel:
                        Result = MessageBoxResult.Cancel;
                        break;
                }
        }

        /// <summary>
        /// Same as the owner overload, but the dialog is left without an Owner.
        /// </summary>
        static public MessageBoxResult Show(string message, string title, MessageBoxImage icon, MessageBoxButton buttons)
        {
            FlatMessageBox msg = new FlatMessageBox()
            {
                Title = title,
                MessageText = message,
                MessageIcon = icon,
                Buttons = buttons
            };
            msg.ShowDialog();
            return msg.Result;
        }
    }
}
