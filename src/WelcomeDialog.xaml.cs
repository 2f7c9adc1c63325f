/*
 * Fills the title, button captions and body text from the localized resource table, then sets
 * DialogResult to true on OK, or to false on Cancel once the user confirms with Yes.
 */
using System.Windows;
using System.Windows.Interop;
using VIEW.Properties;

namespace VIEW
{
    public partial class WelcomeDialog : Window
    {
        public WelcomeDialog()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named controls exist only after it
            // runs.
            SetzeBeschriftungen();
        }
        
        private void SetzeBeschriftungen()
        {
            buOk.Content = Strings.OK;
            buCancel.Content = Strings.Cancel;
            this.Title = "ZEPHIR® Avenue Downloader - " + Strings.Welcome;
            txblText.Text = Strings.WelcomeToZephirAvenueDownloader;
            // Two line breaks leave one blank line between the greeting and the explanation.
            txblText.Text += "\r\n\r\n";
            txblText.Text += Strings.ThisProgramWillAssistYouWithTheDownloadAndTheInstallationOfZephirAvenue;
        }
        
        //Buttons
        private void buOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void buCancel_Click(object sender, RoutedEventArgs e)
        {
            var dr = MessageBox.Show(Strings.DoYouWantToQuit, Strings.Quit, MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Any answer other than Yes leaves DialogResult unset and the dialog open.
            if (dr != MessageBoxResult.Yes)
                return;

            DialogResult = false;
        }
    }
}
