/*
 * Installs Revit add-ins for one Revit version from an FTP server. The credentials and the chosen
 * version are kept in static fields, which must be set before the other methods run. GetFile and
 * downloadFile build their credentials from those fields. delPreVersion and downloadFile both turn
 * updateversion into the same add-in folder under the roaming application data. downloadFile
 * fetches a ZIP, extracts it into that folder and deletes the ZIP, so files left by an earlier
 * install must first be cleared by delPreVersion.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using System.IO.Compression;
using System.Threading.Tasks;

namespace RevitAddinInstall
{
    /// <summary>
    /// Hier werden die Befehle ausgeführt, welche beim Ausführen der jeweiligen Buttons
    /// starten.
    /// </summary>
    static partial class InstallCommand
    {
        /// <summary>
        /// Zugangsdaten für den FTP-Server
        /// </summary>
        static string user;
        static string pwd;

        /// <summary>
        /// Gewählte Revit-Version, deren Add-Ins installiert werden
        /// </summary>
        internal static string updateversion;

        /// <summary>
        /// Write-only: the value is stored solely for the NetworkCredential built in GetFile and
        /// downloadFile, so it must be assigned before either runs.
        /// </summary>
        internal static string setuser
        {
            set { user = value; }
        }

        internal static string setpw
        {
            set { pwd = value; }
        }

        /// <summary>
        /// Sends a download request for ftp + "/" + file and closes the response without reading
        /// it, so true means only that the server accepted the request with the stored credentials.
        /// Any error, such as a missing file or a refused login, is shown in a message box and
        /// yields false instead of throwing.
        /// </summary>
        internal static async Task<bool> GetFile(string ftp, string file)
        {
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(ftp + @"/" + file);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UsePassive = true;
                request.KeepAlive = true;

                request.UseBinary = true;

                request.Credentials = new NetworkCredential(user, pwd);
                (await request.GetResponseAsync()).Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Löscht ein Verzeichnis samt Inhalt.
        /// </summary>
        /// <param name="path"></param>

        internal static void deleteDirectory(string path)
        {

            // Depth-first: each subfolder is emptied and removed before this folder, because the
            // non-recursive Directory.Delete at the end throws on a folder that still has content.
            foreach (string directory in Directory.GetDirectories(path))
            {

                deleteDirectory(directory);

            }


            Array.ForEach(Directory.GetFiles(path), File.Delete);

            Directory.Delete(path);

        }

        /// <summary>
        /// File.Delete does nothing when the file is absent, but it throws when a directory in the
        /// path does not exist.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// Löscht den Inhalt des Add-In-Ordners der gewählten Version.
        /// </summary>
        internal static void delPreVersion()
        {
            string revitVersion = "";
            // Known versions map to themselves; any other value, including null, falls back to
            // "2019", so "2023" would clear the 2019 folder.
            switch (updateversion)
            {
                case "2019":
                    revitVersion = "2019";
                    break;
                case "2020":
                    revitVersion = "2020";
                    break;
                case "2021":
                    revitVersion = "2021";
                    break;
                case "2022":
                    revitVersion = "2022";
                    break;
                default:
                    revitVersion = "2019";
                    break;
            }

            string addinsPath = @"Autodesk\Revit\Addins";

            string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string addinsFolder = System.IO.Path.Combine(appdata, addinsPath);
            // For "2021" this gives <ApplicationData>\Autodesk\Revit\Addins\2021.
            string modulespath = System.IO.Path.Combine(addinsFolder, revitVersion);

            //vorhandenes Verzeichnis leeren
            if (Directory.Exists(modulespath))
            {
                DirectoryInfo directory = new DirectoryInfo(modulespath);
                // Files and subfolders are removed but the version folder itself stays; a missing
                // folder is skipped without error.
                foreach (FileInfo file in directory.GetFiles()) file.Delete();
                foreach (DirectoryInfo subDirectory in directory.GetDirectories()) subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Lädt die Datei herunter, entpackt sie in den Add-In-Ordner
        /// und löscht die heruntergeladene Datei.
        /// </summary>

        public static async Task downloadFile(string ftpPath, string outputFile)
        {

            // Same mapping as in delPreVersion, so both methods act on the same folder.
            string revitVersion = "";
            switch (updateversion)
            {
                case "2019":
                    revitVersion = "2019";
                    break;
                case "2020":
                    revitVersion = "2020";
                    break;
                case "2021":
                    revitVersion = "2021";
                    break;
                case "2022":
                    revitVersion = "2022";
                    break;
                default:
                    revitVersion = "2019";
                    break;
            }

            string addinsPath = @"Autodesk\Revit\Addins";

            string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string addinsFolder = System.IO.Path.Combine(appdata, addinsPath);
            string modulespath = System.IO.Path.Combine(addinsFolder, revitVersion);
            //Erstellen vom Verzeichnis zur Sicherheit nach der einfachen Ordnerlöschung
            Directory.CreateDirectory(modulespath);

            //Datei herunterladen
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential(user, pwd);
                // The download must finish before extraction starts; if it fails, the exception
                // leaves this method and nothing is extracted.
                await client.DownloadFileTaskAsync(ftpPath, outputFile);
            }

            // Extraction throws IOException when a file from the archive already exists in the
            // folder; in that case the downloaded file is not deleted.
            ExtractZIPFile(zipFilePath: outputFile, targetFolder: modulespath);
            File.Delete(outputFile);


        }

        /// <summary>
        /// Creates targetFolder if needed and writes each archive entry beneath it.
        /// </summary>
        public static void ExtractZIPFile(string zipFilePath, string targetFolder)
        {
            //Zip-Datei in den Add-In-Ordner entpacken
            ZipFile.ExtractToDirectory(zipFilePath, targetFolder);

        }


    }





}
