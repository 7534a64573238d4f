/*
 * A window that lets the user clean up the settings for the current user or, where allowed, for
 * the whole machine. The window is its own data source, and its properties raise change
 * notifications for the bindings. OK starts the clean-up on a new thread. For the whole machine
 * this needs admin rights; without them the program relaunches elevated with "-asAdmin -cleanAll",
 * which the application startup handles. The wait cursor doubles as a busy flag that blocks
 * repeated OK and Cancel clicks. A message hook activates the window when a second copy of the
 * program posts "CleanupSetFocus".
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Interop;
using Dazzle;
using System.Threading;
using System.Diagnostics;


namespace Cleanup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Saved by OK and put back only when elevation fails, so the buttons work again.
        /// </summary>
        private System.Windows.Input.Cursor oldCursor = System.Windows.Input.Cursors.Arrow;

        private Visibility _ShowAll;        
        private bool _DoAdmin;
        private bool _EnableAdmin;
        public event PropertyChangedEventHandler PropertyChanged;
        
        //! Constructor
        /*!
         * Initializes the Clean Up window and sets the window content based on user settings.
         * @see MainWindow.Clicked.OkClick
         * @see MainWindow.Clicked.CancelClick
         * */
        public MainWindow()
        {
            InitializeComponent();

            // Bindings in the markup resolve against this window's own properties.
            DataContext = this;
            if (Control.HasPerMachineInstallOrSettings() && Config.AllowAllMachineReset)
            {
                ShowAll = Visibility.Visible;
                // The window grows only when the all-users option is shown; otherwise it keeps its
                // markup height.
                Height = 286;
            }
            else
            {
                ShowAll = Visibility.Collapsed;
            }
            
            EnableAdmin = true;
        }

        //! SourceInitialized
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            // The hook needs a window handle, which only exists once the source is initialized, so
            // it can't be added in the constructor.
            hwndSource.AddHook(new HwndSourceHook(WndProc));

        }

        //! Window Process
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr iParam, ref bool handled)
        {
            // The id is registered again on each message. It equals the one the second copy posts,
            // because the string is the same.
            int interProcessMessage = (int)(NativeMethods.RegisterWindowMessage("CleanupSetFocus"));

            if (msg == interProcessMessage)
            {
                Activate();
                // Marking the message handled keeps WPF from processing it further.
                handled = true;
                return IntPtr.Zero;
            }

            handled = false;
            return IntPtr.Zero;
        }
       

        private void OnPropertyChanged(string Property)
        {
            // With no subscribers the event is null, and the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }

        public Visibility ShowAll
        {
            get
            {
                return _ShowAll;
            }

            set
            {
                _ShowAll = value;
                OnPropertyChanged("ShowAll");
            }
        }

        public bool DoAdmin
        {
            get
            {
                return _DoAdmin;
            }

            set
            {
                _DoAdmin = value;
                OnPropertyChanged("DoAdmin");
            }
        }

        public bool EnableAdmin
        {
            get
            {
                return _EnableAdmin;
            }

            set
            {
                _EnableAdmin = value;
                OnPropertyChanged("EnableAdmin");
            }
        }

        private void HideWindow()
        {            
            // Hide must run on the UI thread, so callers on worker threads go through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(Hide));
        }

        private void ShowMessage(bool hide, String msg, MessageBoxImage img)
        {            
            // On completion the window hides first, leaving only the box on screen.
            Action a = delegate
            {
                if (hide)
                    Hide();
                MessageBox.Show(this, msg, Resource.ObrotroReceiver, MessageBoxButton.OK, img);
            };

            // Invoke blocks the worker thread until the box is dismissed, so its following
            // Environment.Exit waits for the user to click OK.
            Application.Current.Dispatcher.Invoke(a);    
        }

        //! DoCleanupUser
        /*!
         * For local values for the user*/
        private void DoCleanupUser()
        {
            // The clean-up runs off the UI thread, so the wait cursor stays visible and the window
            // keeps pumping messages.
            Thread backgroundThread = new Thread(
            new ThreadStart(() =>
            {
                // Clean-ups started from the window always request the restart.
                Control.Cleanup(false, true);
                ShowMessage(true, Resource.Complete, MessageBoxImage.Asterisk);
                Environment.Exit(0);
            }));
            backgroundThread.Start();
        }

        //! DoCleanupAll
        /*!
         *  For local values for all users on a machine
         */
         private void DoCleanupAll()
        {
            Thread backgroundThread = new Thread(
            new ThreadStart(() =>
            {
                // When already elevated, the all-machine clean-up runs in this process; otherwise
                // it relaunches elevated with flags the application startup recognizes.
                if (Control.IsRunningAsAdmin)
                {
                    Control.Cleanup(true, true);
                    ShowMessage(true, Resource.Complete, MessageBoxImage.Asterisk);
                    Environment.Exit(0);
                }
                else
                {
                    // A false result leaves the window open for another try. Any other result
                    // shows completion and exits this copy.
                    if (!Control.SwitchToElevated("-asAdmin -cleanAll"))
                    {
                        ShowMessage(false, Resource.ElevationFailed, MessageBoxImage.Error);
                        // The cursor belongs to the UI thread, so this thread restores it through
                        // the dispatcher.
                        Dispatcher.Invoke(new Action(() => Cursor = oldCursor));
                    }
                    else
                    {
                        ShowMessage(true, Resource.Complete, MessageBoxImage.Asterisk);
                        Environment.Exit(0);
                    }
                }
            }));
            backgroundThread.Start();
        }

        //! OkClick
        /*!
         * Depending on the DoAdmin boolean, either cleans up all for a machine, or cleans up values for just the user.
         * */
        void OkClick(object sender, RoutedEventArgs e)
        {
            // While the wait cursor is set a clean-up is running, so extra clicks are ignored.
            if (Cursor == Cursors.Wait)
                return;
            oldCursor = Cursor;
            Cursor = Cursors.Wait;

            if (DoAdmin)
                DoCleanupAll();
            else
                DoCleanupUser();
        }

        //! CancelClick
        /*!
         * Cancels the clean up window and closes the application */
        void CancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel is also ignored mid-clean-up, so the worker thread is not cut off by an exit.
            if (Cursor == Cursors.Wait)
                return;

            Environment.Exit(0);
        }

        /// <summary>
        /// One shared converter turns the font-face strings from resources into a new FontFamily on
        /// each property read.
        /// </summary>
        private static FontFamilyConverter _converter = new FontFamilyConverter();

        public static FontFamily TitleTextBoldFontFamily
        {
            get { return (FontFamily)_converter.ConvertFromString(Resource.TitleTextBoldFontFace); }
        }

        public static FontFamily TextFontFamily
        {
            get { return (FontFamily)_converter.ConvertFromString(Resource.TextFontFace); }
        }
    }
}
