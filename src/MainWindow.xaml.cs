/*
 * Runs the installer as a wizard: once loaded, it shows WelcomeDialog, VersionSelectDialog and
 * DownloadDialog modally in that order. The mode and download path from the version step are
 * passed into the download dialog. Any step that does not return true closes the main window, as
 * does the end of the last step. Each field holds the dialog currently open and is nulled
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VIEW
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private WelcomeDialog welcdlg;
        private VersionSelectDialog selversdlg;
        private DownloadDialog downldlg;

        public MainWindow()
        {
            InitializeComponent();
            // Keeps the window no taller than the usable area of the primary screen.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.Loaded += MainWindow_Loaded;
            this.Activated += MainWindow_Activated;
        }

        /// <summary>
        /// When the main window gets focus, the open modal step is brought back to the front; each
        /// field is non-null only while its dialog is open.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (welcdlg != null)
                welcdlg.Activate();

            if (selversdlg != null)
                selversdlg.Activate();
            else if (downldlg != null)
                downldlg.Activate();
        }

        /// <summary>
        /// ShowDialog blocks until each step closes, so the steps run strictly one after another.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            welcdlg = new WelcomeDialog();
            welcdlg.Activate();

            if (welcdlg.ShowDialog() != true)
            {
                CloseWindow();
                return;
            }

            welcdlg = null;

            selversdlg = new VersionSelectDialog();
            selversdlg.Activate();
            if (selversdlg.ShowDialog() != true)
            {
                CloseWindow();
                return;
            }
            int mode = selversdlg.Mode;
            string downloadpath = selversdlg.DownloadPath;
            selversdlg = null;

            downldlg = new DownloadDialog(downloadpath);
            downldlg.Mode = mode;
            downldlg.Activate();
            if (downldlg.ShowDialog() != true)
            {
                CloseWindow();
                return;
            }
            downldlg = null;
            CloseWindow();
        }

        /// <summary>
        /// Closes an FTP session left open by the download step before closing the window.
        /// </summary>
        private void CloseWindow()
        {
            if (downldlg?.FtpSession != null && downldlg.FtpSession.Opened)
            {
                downldlg.FtpSession.Close();
                downldlg.FtpSession = null;
            }
            this.Close();
        }
    }
}
