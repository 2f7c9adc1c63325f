/*
 * Lets the user choose a client or server installation and a download folder. Mode becomes 1 for
 * client or 2 for server and stays 0 if the dialog is cancelled. DownloadPath is read straight
 * from the text box, which starts with the user's temp folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VIEW
{
    /// <summary>
    /// Interaction logic for VersionSelectDialog.xaml
    /// </summary>
    public partial class VersionSelectDialog : Window
    {
        private int mode;

        public VersionSelectDialog()
        {
            InitializeComponent();
            SetzeBeschriftungen();
        }

        private void SetzeBeschriftungen()
        {
            buClient.Content = VIEW.Properties.Strings.Client;
            buServer.Content = VIEW.Properties.Strings.Server;
            buCancel.Content = VIEW.Properties.Strings.Cancel;

            Title = "ZEPHIR® Avenue Installer - Select Version";
            txblPath.Text = VIEW.Properties.Strings.DownloadPath;
            tbPath.Text = System.IO.Path.GetTempPath();
            txblText.Text = VIEW.Properties.Strings.SelectVersion;
            txblClient.Text = VIEW.Properties.Strings.ClientInstallation + ":";
            txblClient.Text += "\r\n\r\n";
            txblClient.Text += VIEW.Properties.Strings.ClientDescription;
            txblServer.Text = VIEW.Properties.Strings.ServerInstallation + ":";
            txblServer.Text += "\r\n\r\n";
            txblServer.Text += VIEW.Properties.Strings.ServerDescription;
        }

        /// <summary>
        /// Any choice closes the dialog with true, and MainWindow then reads Mode and DownloadPath.
        /// </summary>
        private void buClient_Click(object sender, RoutedEventArgs e)
        {
            mode = 1;
            DialogResult = true;
        }

        private void buServer_Click(object sender, RoutedEventArgs e)
        {
            mode = 2;
            DialogResult = true;
        }

        /// <summary>
        /// The dialog closes only if the user confirms with Yes.
        /// </summary>
        private void buCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(VIEW.Properties.Strings.DoYouWantToQuit, VIEW.Properties.Strings.Quit,
                             MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DialogResult = false;
            }
        }

        public int Mode
        {
            get { return mode; }
        }

        public string DownloadPath
        {
            get { return tbPath.Text; }
        }

        /// <summary>
        /// Opens a folder picker starting at the current path; the text box changes only when the
        /// picker returns OK.
        /// </summary>
        private void buPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = tbPath.Text;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
                tbPath.Text = dlg.SelectedPath;
        }
    }
}
