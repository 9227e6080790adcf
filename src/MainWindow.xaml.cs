using System.Windows;

namespace RevitAddinInstall
{
    /// <summary>
    /// Hauptfenster: Eingabe der Zugangsdaten und Wahl der Revit-Version.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Startet die Installation mit dem eingegebenen Passwort.
        /// </summary>
        private async void Install_Click(object sender, RoutedEventArgs e)
        {
            await ((MainViewModel)DataContext).Install(password.Password);
        }
    }
}
