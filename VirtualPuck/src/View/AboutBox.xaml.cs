using System;
using System.Windows;
using VirtualPuck.Utils;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml: version, copyright and the tech support details.
    /// </summary>
    public partial class AboutBox : Window, IAboutBox
    {
        public event Action AboutBoxClosed;

        /// <summary>
        /// The support details shown at first can be replaced later through SetTechSupportDetails.
        /// </summary>
        public AboutBox(string supportDetails)
        {
            InitializeComponent();
            var assemblyInfo = new AssemblyInfoWrapper();
            VersionText.Text = Properties.Resources.Version + " " + assemblyInfo.GetApplicationVersionString();
            CopyrightText.Text = assemblyInfo.GetCopyright();
            SetTechSupportDetails(supportDetails);
        }

        public void BringToFront()
        {
            // A minimized box is restored first, so the window that gets activated can be seen.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        public void SetTechSupportDetails(string details)
        {
            SupportDetailsText.Text = details;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // This is raised after the base close handling, and with no subscriber nothing is
            // raised.
            AboutBoxClosed?.Invoke();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
