using System.IO;
using System.Threading.Tasks;

namespace RevitAddinInstall
{
    /// <summary>
    /// Model des Hauptfensters. Es reicht die Eingaben an InstallCommand weiter
    /// und meldet den Stand der Installation.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        string status;

        /// <summary>
        /// Adresse des FTP-Servers, z. B. ftp://server
        /// </summary>
        public string Server { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Gewählte Revit-Version
        /// </summary>
        public string Version
        {
            get { return InstallCommand.updateversion; }
            set { InstallCommand.updateversion = value; }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Prüft die Zip-Datei der Version auf dem Server, leert den Add-In-Ordner,
        /// lädt die Datei herunter und entpackt sie dort.
        /// </summary>
        public async Task Install(string password)
        {
            InstallCommand.setuser = User;
            InstallCommand.setpw = password;
            string file = Version + ".zip";
            if (await InstallCommand.GetFile(Server, file))
            {
                InstallCommand.delPreVersion();
                await InstallCommand.downloadFile(Server + "/" + file, Path.Combine(Path.GetTempPath(), file));
                Status = "Add-Ins für Revit " + Version + " installiert";
            }
        }
    }
}
