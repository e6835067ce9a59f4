/*
 * Login window of the admin program: checks the typed credentials through Utilities.DoLogin and,
 * on success, hands the application over to a new Admin window.
 */
using System.Windows;
using RDMSSystemEngine;
using RDMSSystemEngine.Classes;

namespace RDMSAdmin
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
            Utilities.SetLanguageDictionary(this, AdminGlobal.dict);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The three results are handled apart: null means the login could not be checked
            // against the database, false a rejected user name or password.
            bool? loggedIn = Utilities.DoLogin(txtUserName.Text, txtPassword.Password);
            if (loggedIn == null)
            {
                Utilities.ShowDatabaseErrorMessage(this);
            }
            else if (loggedIn.Value)
            {
                // Admin becomes the main window before this one closes, so the application keeps
                // running.
                var admin = new Admin();
                Application.Current.MainWindow = admin;
                admin.Show();
                Close();
            }
            else
            {
                OnTopInfoWindow.Show("Numele de utilizator sau parola sunt greşite.", MessageBoxButton.OK, this);
            }
        }
    }
}
