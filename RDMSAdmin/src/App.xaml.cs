using System.Windows;

namespace RDMSAdmin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The login window is the main window until it hands over to Admin.
            MainWindow = new Login();
            MainWindow.Show();
        }
    }
}
