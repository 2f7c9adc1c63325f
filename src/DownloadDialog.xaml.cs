/*
 * Downloads an installation set over FTP with WinSCP into a local folder, then starts the
 * downloaded setup program with elevation. The first click on the OK button runs Download on a
 * worker thread. Download opens a session, builds the file list and total size for the chosen mode
 * (2 for server, anything else for client), and fetches each file while
 * Session_FileTransferProgress fills the per-file list and the overall bar. After a successful
 * download the same button reads Install, and the next click calls ExecuteAsAdmin. The downloaded,
 * installed and canceled flags carry this state between clicks and threads, and every UI change
 * goes through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VIEW
{
    /// <summary>
    /// Interaction logic for DownloadDialog.xaml
    /// </summary>
    public partial class DownloadDialog : Window
    {
        /// <summary>
        /// Executable names: prefixed with "/" to fetch them from the remote root, and appended to
        /// localpath to start the setup afterwards.
        /// </summary>
        private string clientrunname = "ZEPHIR_Avenue.exe";
        private string serverrunname = "ZEPHIR_Av_Srv.exe";

        /// <summary>
        /// State flags: downloaded and installed pick what the OK button does next; canceled stops
        /// the download loop and suppresses its error message.
        /// </summary>
        private bool downloaded;
        private bool installed;
        private bool canceled;

        /// <summary>
        /// Always ends with a backslash, so relative paths can be appended directly.
        /// </summary>
        private string localpath;

        /// <summary>
        /// Remote directory roots; each is walked recursively by GetFilenamesFromUrl and
        /// GetSizeFromUrl.
        /// </summary>
        private string adobepath;
        private string cdpath;
        private string crystalpath;
        private string fontspath;
        private string hasppath;
        private string mysqlpath;
        private string mariadbpath;
        private string miscpath;
        private string zephirpath;
        private string mandantinstallerpath;

        private long totalsize;
        /// <summary>
        /// totalprogress counts finished files and maxprogress holds the number of files in the
        /// list; their ratio drives the overall bar.
        /// </summary>
        private int totalprogress;
        private int maxprogress;

        /// <summary>
        /// 2 selects the server file set; any other value selects the client set.
        /// </summary>
        private int mode;

        private DownloadProgressItem aktDownloadProgressItem;
        private ObservableCollection<DownloadProgressItem> downloadProgressItems;

        /// <summary>
        /// Shared with MainWindow through FtpSession so it can be closed from outside.
        /// </summary>
        private WinSCP.Session session;
        /// <summary>
        /// Static, and reset to null at the start of each Download, so the first progress event is
        /// seen as a new file.
        /// </summary>
        private static string _lastFileName;

        public DownloadDialog(string downloadPath)
        {
            InitializeComponent();
            SetzeBeschriftungen();

            // Example: downloadPath "D:\Setup" gives "D:\Setup\Zephir_Installation\"; null or
            // empty falls back to the user's temp folder.
            if (string.IsNullOrEmpty(downloadPath))
                localpath = System.IO.Path.GetTempPath() + "Zephir_Installation\\";
            else
                localpath = downloadPath + "\\" + "Zephir_Installation\\";

            adobepath = "/Adobe";
            cdpath = "/CD";
            crystalpath = "/CRXI R2 Redist";
            fontspath = "/Fonts";
            hasppath = "/HASP";
            mysqlpath = "/MySQL";
            mariadbpath = "/MariaDB";
            miscpath = "/Misc";
            zephirpath = "/ZEPHIR Avenue";
            mandantinstallerpath = "/Mandanten_Installer";
        }

        /// <summary>
        /// Rotates each UTF-8 byte left by three bits, XORs it with Seed and returns the bytes as
        /// base64; empty input is returned unchanged. Example: byte 65 gives l = 520, (520 &amp;
        /// 1792) &gt;&gt; 8 = 2 and 520 &amp; 248 = 8, so the rotated value is 10 before the XOR.
        /// </summary>
        internal static string Encrypt(string Text, byte Seed)
        {
            if (Text == "")
                return Text;

            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(Text);
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            foreach (byte s in textBytes)
            {
                int l = s << 3;
                byte key = (byte)(((l & 1792) >> 8) + (l & 248));
                key = (byte)(key ^ Seed);
                stream.WriteByte(key);
            }
            return System.Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Undoes Encrypt: XOR with Seed first, then rotate left by five, which equals rotating
        /// right by three. Example: 10 &lt;&lt; 5 = 320, (320 &amp; 255) = 64 plus 320 &gt;&gt; 8 =
        /// 1 gives 65. Text that is not valid base64 yields an empty string.
        /// </summary>
        internal static string Decrypt(string Text, byte Seed)
        {
            if (Text == "")
                return Text;

            byte[] encodedBytes;
            try
            {
                encodedBytes = System.Convert.FromBase64String(Text);
            }
            catch
            {
                return "";
            }

            System.IO.MemoryStream stream = new System.IO.MemoryStream(encodedBytes);
            System.IO.MemoryStream result = new System.IO.MemoryStream();

            for (int i = 0; i < stream.Length; i++)
            {
                byte key = (byte)stream.ReadByte();
                key = (byte)(key ^ Seed);
                int l = key << 5;
                key = (byte)((l & 255) + (l >> 8));
                result.WriteByte(key);
            }
            return System.Text.Encoding.UTF8.GetString(result.ToArray());
        }

        /// <summary>
        /// Fills button captions, title, texts and column headers from the localized resources.
        /// </summary>
        private void SetzeBeschriftungen()
        {
            buOk.Content = VIEW.Properties.Strings.Start;
            buCancel.Content = VIEW.Properties.Strings.Cancel;

            Title = "ZEPHIR® Avenue Installer - " + VIEW.Properties.Strings.Download;
            txblText.Text = VIEW.Properties.Strings.ClickStartToDownloadZephirAvenue;
            txblProgress.Text = "0 %";
            colFileName.Header = VIEW.Properties.Strings.Filename;
            colProgress.Header = VIEW.Properties.Strings.Progress;
        }

        /// <summary>
        /// The button has three roles. After installation it closes the dialog with true; before
        /// download it reveals the progress area and runs Download; after download it launches the
        /// setup program.
        /// </summary>
        private async void buOk_Click(object sender, RoutedEventArgs e)
        {
            if (installed)
            {
                DialogResult = true;
            }
            else
            {
                if (!downloaded)
                {
                    pbProgress.Visibility = Visibility.Visible;
                    txblProgress.Visibility = Visibility.Visible;
                    lvProgress.Visibility = Visibility.Visible;
                    borderProgress.Visibility = Visibility.Visible;
                    rowdefLabel.Height = GridLength.Auto;
                    rowdefListView.Height = new GridLength(1, GridUnitType.Star);
                    // Awaiting on a pool thread keeps the window responsive; Download catches its
                    // own exceptions and reports them through the dispatcher.
                    await Task.Run(() => { Download(); });
                }
                else
                {
                    // Always true here, because installed was already checked above.
                    if (!installed)
                    {
                        string setuppath = string.Empty;

                        if (mode == 2)
                            setuppath = localpath + serverrunname;
                        else
                            setuppath = localpath + clientrunname;

                        // Win32Exception is raised, for example, when the user declines the
                        // elevation prompt; the dialog then stays open so Install can be clicked
                        // again.
                        try
                        {
                            ExecuteAsAdmin(setuppath);
                            DialogResult = true;
                        }
                        catch (System.ComponentModel.Win32Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread, so every control access is queued with BeginInvoke; queued
        /// actions run in the order they were posted.
        /// </summary>
        private void Download()
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    buOk.IsEnabled = false;
                    DownloadProgressItems.Clear();
                    txblText.Text = VIEW.Properties.Strings.ZephirDownloadedInitialize;
                }));

                UpdateProgressBar(0);
                maxprogress = 0;

                List<string> filelist = new List<string>();

                // The stored session is the one buCancel_Click and MainWindow close to abort a
                // transfer.
                session = new WinSCP.Session();
                WinSCP.SessionOptions sessionOptions = new WinSCP.SessionOptions
                {
                    Protocol = WinSCP.Protocol.Ftp,
                    HostName = Decrypt("Po4GDibUdo4m5u421NaOBg".PadRight(24, '='), 165),
                    UserName = Decrypt("pxefl79N7xe/f3evTU8Xnw".PadRight(24, '='), 60),
                    Password = Decrypt("SSAIEaApSpA".PadRight(12, '='), 139),
                    TimeoutInMilliseconds = 60000
                };
                // Subscribed before Open so every transfer of this session reports progress.
                session.FileTransferProgress += Session_FileTransferProgress;

                session.Open(sessionOptions);

                // Counters are reset here so a retry after a failure starts again from zero.
                totalprogress = 0;
                maxprogress = 0;
                totalsize = 0;
                _lastFileName = null;

                // Union drops duplicate paths when the lists are merged.
                if (mode == 2)
                {
                    filelist.Add("/" + serverrunname);
                    totalsize += session.GetFileInfo("/" + serverrunname).Length;
                    filelist = filelist.Union(GetFilenamesFromUrl(mariadbpath, session)).ToList();
                    totalsize += GetSizeFromUrl(mariadbpath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(hasppath, session)).ToList();
                    totalsize += GetSizeFromUrl(hasppath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(miscpath, session)).ToList();
                    totalsize += GetSizeFromUrl(miscpath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(mandantinstallerpath, session)).ToList();
                    totalsize += GetSizeFromUrl(mandantinstallerpath, session);
                }
                else
                {
                    filelist = filelist.Union(GetFilenamesFromUrl(adobepath, session)).ToList();
                    totalsize += GetSizeFromUrl(adobepath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(cdpath, session)).ToList();
                    totalsize += GetSizeFromUrl(cdpath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(crystalpath, session)).ToList();
                    totalsize += GetSizeFromUrl(crystalpath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(fontspath, session)).ToList();
                    totalsize += GetSizeFromUrl(fontspath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(hasppath, session)).ToList();
                    totalsize += GetSizeFromUrl(hasppath, session);
                    filelist = filelist.Union(GetFilenamesFromUrl(zephirpath, session)).ToList();
                    totalsize += GetSizeFromUrl(zephirpath, session);
                    filelist.Add("/" + clientrunname);
                    totalsize += session.GetFileInfo("/" + clientrunname).Length;
                }

                // Documents and configuration files fetched in both modes.
                filelist.Add("/Zephir_Install_ENG.pdf");
                totalsize += session.GetFileInfo("/Zephir_Install_ENG.pdf").Length;
                filelist.Add("/Zephir_Install_FRE.pdf");
                totalsize += session.GetFileInfo("/Zephir_Install_FRE.pdf").Length;
                filelist.Add("/Zephir_Install_GER.pdf");
                totalsize += session.GetFileInfo("/Zephir_Install_GER.pdf").Length;
                filelist.Add("/Zephir_Install_SPA.pdf");
                totalsize += session.GetFileInfo("/Zephir_Install_SPA.pdf").Length;
                filelist.Add("/HINWEISE.TXT");
                totalsize += session.GetFileInfo("/HINWEISE.TXT").Length;
                filelist.Add("/zephir_reg.ini");
                totalsize += session.GetFileInfo("/zephir_reg.ini").Length;
                filelist.Add("/CUSTDATA.INI");
                totalsize += session.GetFileInfo("/CUSTDATA.INI").Length;

                // Set before any transfer starts. The list always holds at least the seven common
                // files, so the progress handler never divides by zero.
                maxprogress = filelist.Count;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pbProgress.Maximum = 100;
                    txblText.Text = VIEW.Properties.Strings.ZephirIsDownloading;
                }));

                foreach (string filename in filelist)
                {
                    // Cancel is checked only between files; a transfer in progress ends when
                    // buCancel_Click closes the session, which surfaces here as an exception.
                    if (canceled)
                        break;

                    // CheckFilePath creates the local folders and either returns true or throws;
                    // Check() throws if WinSCP reports a failed transfer.
                    if (CheckFilePath(filename))
                        session.GetFiles(filename, GetFilePath(filename)).Check();
                }

                // Switches the dialog to its installed-ready layout and sets downloaded, so the
                // next click on the button launches the setup.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pbProgress.Visibility = Visibility.Hidden;
                    txblProgress.Visibility = Visibility.Hidden;
                    lvProgress.Visibility = Visibility.Hidden;
                    borderProgress.Visibility = Visibility.Hidden;
                    rowdefLabel.Height = new GridLength(1, GridUnitType.Star);
                    rowdefListView.Height = GridLength.Auto;
                    txblText.Text = VIEW.Properties.Strings.ZephirDownloadSuccessful + "\r\n\r\n" + VIEW.Properties.Strings.ClickOnInstall;
                    downloaded = true;
                    buOk.Content = VIEW.Properties.Strings.Install;
                }));
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A cancel closes the session mid-transfer, so the resulting error is not
                    // shown.
                    if (!canceled)
                        MessageBox.Show(ex.Message);
                }));
            }
            finally
            {
                // Runs on every outcome: closes the session and re-enables the button so a failed
                // download can be started again.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if(session?.Opened == true)
                        session.Close();

                    session = null;
                    buOk.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// Called from WinSCP while a file transfers. A file name different from the previous event
        /// means a new file began, so a list row is added; the count of finished files goes up
        /// except for the very first file.
        /// </summary>
        private void Session_FileTransferProgress(object sender, WinSCP.FileTransferProgressEventArgs e)
        {
            if (_lastFileName != e.FileName)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DownloadProgressItem item = new DownloadProgressItem();
                    item.FileName = string.Format(VIEW.Properties.Strings.DownloadingFile, e.FileName);
                    
                    DownloadProgressItems.Add(item);
                    AktDownloadProgressItem = item;
                    lvProgress.ScrollIntoView(AktDownloadProgressItem);
                    if (_lastFileName != null)
                        totalprogress++;
                }));
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // FileProgress is a fraction from 0 to 1, shown as a whole percent.
                AktDownloadProgressItem.Progress = (int)Math.Round(e.FileProgress * 100);
            }));

            // Example: 3 finished files out of 40 give Math.Round(7.5), which is 8 %.
            UpdateProgressBar((int)Math.Round((totalprogress * 100) / (double)maxprogress));

            _lastFileName = e.FileName;
        }

        /// <summary>
        /// Can be called from any thread; the bar's Maximum is set to 100 in Download.
        /// </summary>
        private void UpdateProgressBar(int percentage)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                pbProgress.Value = percentage;
                txblProgress.Text = $"{percentage} %";
            }));

        }

        /// <summary>
        /// With shell execute, the "runas" verb requests elevation. Start returns without waiting
        /// for the setup to finish, and installed is set only if Start did not throw.
        /// </summary>
        public void ExecuteAsAdmin(string fileName)
        {
            var proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = fileName;
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.Verb = "runas";
            proc.Start();
            installed = true;
        }

        private void buCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer cancels. Closing the session aborts any running transfer, and
            // canceled keeps Download from showing the resulting error.
            if (MessageBox.Show(VIEW.Properties.Strings.DoYouWantToQuit, VIEW.Properties.Strings.Quit,
                             MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                canceled = true;
                if (session?.Opened == true)
                    session.Close();

                session = null;
                DialogResult = false;
            }
        }

        /// <summary>
        /// Recursively lists a remote directory and returns full remote file paths such as
        /// "/CD/sub/file.ext". The ".." entry is skipped to avoid walking back up and looping.
        /// </summary>
        private List<string> GetFilenamesFromUrl(string url, WinSCP.Session session)
        {
            List<string> result = new List<string>();

            var dir = session.ListDirectory(url);

            foreach (var fi in dir.Files)
            {
                if (fi.IsDirectory)
                {
                    if (!fi.IsParentDirectory)
                        result = result.Union(GetFilenamesFromUrl(url + "/" + fi.Name, session)).ToList();
                }
                else
                {
                    result.Add(url + "/" + fi.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Same recursive walk as GetFilenamesFromUrl, but sums file lengths in bytes; it lists the
        /// tree a second time.
        /// </summary>
        private long GetSizeFromUrl(string url, WinSCP.Session session)
        {
            long size = 0;

            var dir = session.ListDirectory(url);

            foreach (var fi in dir.Files)
            {
                if (fi.IsDirectory)
                {
                    if (!fi.IsParentDirectory)
                        size += GetSizeFromUrl(url + "/" + fi.Name, session);
                }
                else
                {
                    size += fi.Length;
                }
            }

            return size;
        }

        /// <summary>
        /// Example: "/CD/setup.exe" becomes localpath followed by "\CD\setup.exe".
        /// </summary>
        private string GetFilePath(string path)
        {
            return localpath + path.Replace("/", "\\");
        }

        /// <summary>
        /// Creates localpath and every folder of the remote path below it. Example: "/CD/sub/a.txt"
        /// becomes "\CD\sub", splits to "", "CD", "sub", and creates localpath\CD\ and
        /// localpath\CD\sub\. A root file such as "/HINWEISE.TXT" creates only localpath. It
        /// returns true or throws.
        /// </summary>
        private bool CheckFilePath(string path)
        {
            try
            {
                path = path.Replace("/", "\\");

                string[] split = path.Remove(path.LastIndexOf("\\")).Split('\\');

                string check = localpath;

                if (!System.IO.Directory.Exists(check))
                    System.IO.Directory.CreateDirectory(check);

                foreach (string s in split)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        check = check + s + "\\";
                        if (!System.IO.Directory.Exists(check))
                            System.IO.Directory.CreateDirectory(check);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Setting a new item also selects it in the list, so the current download row is
        /// highlighted.
        /// </summary>
        public DownloadProgressItem AktDownloadProgressItem
        {
            get { return aktDownloadProgressItem; }
            set
            {
                if (AktDownloadProgressItem != value)
                {
                    aktDownloadProgressItem = value;
                    this.lvProgress.SelectedItem = AktDownloadProgressItem;
                }
            }
        }

        /// <summary>
        /// Created on first access, which also binds the list view to it. That first access happens
        /// inside a dispatcher action, so the binding is made on the UI thread.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DownloadProgressItem> DownloadProgressItems
        {
            get
            {
                if (downloadProgressItems == null)
                {
                    downloadProgressItems = new System.Collections.ObjectModel.ObservableCollection<DownloadProgressItem>();

                    lvProgress.ItemsSource = downloadProgressItems;
                }
                return downloadProgressItems;
            }
        }

        /// <summary>
        /// Set by MainWindow before the dialog is shown, because Download reads it to choose the
        /// file set.
        /// </summary>
        public int Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Lets MainWindow close the session if it is still open when the application shuts down.
        /// </summary>
        public WinSCP.Session FtpSession
        {
            get { return session; }
            set { session = value; }
        }
    }
}
