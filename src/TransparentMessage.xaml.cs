/*
 * A WPF window that closes from its OK button, returning true to whoever opened it with
 * ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuaraTor
{
    /// <summary>
    /// Interaction logic for TransparentMessage.xaml
    /// </summary>
    public partial class TransparentMessage : Window
    {
        public TransparentMessage()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // WPF throws here unless the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }
    }
}
