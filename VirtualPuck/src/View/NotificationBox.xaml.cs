using System.Windows;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for NotificationBox.xaml: a server notice, closed with OK.
    /// </summary>
    public partial class NotificationBox : Window, INotificationBox
    {
        public NotificationBox(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
