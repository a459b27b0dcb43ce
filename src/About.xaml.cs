/*
 * Shows the running assembly's version in the About dialog's label, and closes the dialog when OK
 * is clicked.
 */
using System.Reflection;
using System.Windows;

namespace QuaraTor
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            labelVersion.Content = "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
