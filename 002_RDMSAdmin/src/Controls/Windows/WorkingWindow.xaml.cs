using RDMSSystemEngine.Classes;
using RDMSSystemEngine.NamedTypes;
using System.Windows;
using System.Windows.Controls;

namespace RDMSAdmin.Controls.Windows
{
	public partial class WorkingWindow : Window
	{
		/// <summary>
		/// Without the OK button the window is a wait notice that closes only from code; with it,
		/// the user dismisses it.
		/// </summary>
		public WorkingWindow(string messageText, bool showOKButton = false)
		{
			InitializeComponent();
			this.message.Text = messageText;
			this.waitText.Visibility = showOKButton ? Visibility.Collapsed : Visibility.Visible;
			this.okButton.Visibility = showOKButton ? Visibility.Visible : Visibility.Collapsed;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
