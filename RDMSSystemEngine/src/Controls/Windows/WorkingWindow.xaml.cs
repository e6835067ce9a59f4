using RDMSSystemEngine.Classes;
using System.Windows;
using System.Windows.Controls;

namespace RDMSSystemEngine.Controls.Windows
{
	public partial class WorkingWindow : Window
	{
		/// <summary>
		/// The answer of the button that closed the window; None until a button sets it.
		/// </summary>
		public MessageBoxResult result = MessageBoxResult.None;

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

		/// <summary>
		/// A question: shows the buttons that <paramref name="buttons"/> names, each of which sets
		/// result to its answer and closes the window.
		/// </summary>
		public WorkingWindow(string messageText, MessageBoxButton buttons)
			: this(messageText, buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel)
		{
			bool yesNo = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel;
			this.waitText.Visibility = Visibility.Collapsed;
			this.yesButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
			this.noButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
			this.cancelButton.Visibility = buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel
				? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Shows the progress text in place of the "..." wait text.
		/// </summary>
		public void SetProgress(string progress)
		{
			this.waitText.Text = progress;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			this.result = MessageBoxResult.OK;
			this.Close();
		}

		private void yesButton_Click(object sender, RoutedEventArgs e)
		{
			this.result = MessageBoxResult.Yes;
			this.Close();
		}

		private void noButton_Click(object sender, RoutedEventArgs e)
		{
			this.result = MessageBoxResult.No;
			this.Close();
		}

		/// <summary>
		/// Also the cancel of a wait that can be cancelled (OnTopInfoWindow.ShowProgress), which
		/// raises OnUserCancel through OnTopInfoWindow's own handler.
		/// </summary>
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.result = MessageBoxResult.Cancel;
			this.Close();
		}
	}
}
