using System.Windows;

namespace QuaraTor
{
    /// <summary>
    /// Interaction logic for IpInput.xaml
    /// </summary>
    public partial class IpInput : Window
    {
        public IpInput()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The text is not checked here: MainWindow parses it and reports a bad address.
            DialogResult = true;
        }
    }
}
