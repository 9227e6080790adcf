/*
 * Runs MainViewModel.Install against a pyftpdlib server process on loopback that serves a zip
 * built at setup time. xUnit creates a new instance per test, so each test gets its own random
 * root folder, server and port from the constructor. Dispose tears these down by killing the
 * process and deleting the root. XDG_CONFIG_HOME points below the root, so the add-in folders the
 * install code touches land there as well. The tests check three things: a successful install
 * replaces the old add-ins, a failed one leaves them and Status untouched, and deleteDirectory
 * removes nested trees.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RevitAddinInstall;
using Xunit;

/// <summary>
/// Installation gegen einen echten FTP-Server (pyftpdlib) auf 127.0.0.1.
/// Alle Tests in einer Klasse: Umgebung und updateversion sind geteilter Zustand.
/// </summary>
public class InstallTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string address;
    readonly Process server;

    public InstallTests()
    {
        // Zip mit zwei Dateien, eine davon im Unterordner
        string content = Path.Combine(root, "inhalt");
        string served = Path.Combine(root, "ftp");
        Directory.CreateDirectory(Path.Combine(content, "sub"));
        Directory.CreateDirectory(served);
        File.WriteAllText(Path.Combine(content, "neu.addin"), "neu");
        File.WriteAllText(Path.Combine(content, "sub", "neu.dll"), "dll");
        ZipFile.CreateFromDirectory(content, Path.Combine(served, "2021.zip"));

        // Mono legt ApplicationData unter XDG_CONFIG_HOME an
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));

        // Binding to port 0 lets the OS choose a free port, which is read back and released so the
        // server process can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            $"-m pyftpdlib -i 127.0.0.1 -p {port} -d {served} -u nutzer -P geheim") { UseShellExecute = false });
        address = "ftp://127.0.0.1:" + port;
        // Polls until the server accepts a connection. Attempts 0 to 99 each sleep 100 ms, so
        // after about 10 seconds the filter turns false and the SocketException escapes, failing
        // the constructor.
        for (int i = 0; ; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                break;
            }
            catch (SocketException) when (i < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
        Directory.Delete(root, true);
    }

    string AddinFolder(string version)
    {
        // On Unix the backslashes are not path separators, so this is a single folder name
        // directly under config.
        return Path.Combine(root, "config", @"Autodesk\Revit\Addins", version);
    }

    /// <summary>
    /// Legt ein bereits installiertes Add-In an und gibt seinen Pfad zurück.
    /// </summary>
    string PreviousAddin(string version)
    {
        Directory.CreateDirectory(Path.Combine(AddinFolder(version), "altordner"));
        string file = Path.Combine(AddinFolder(version), "alt.addin");
        File.WriteAllText(file, "alt");
        return file;
    }

    [Fact]
    public async Task Install_ersetzt_die_Add_Ins_der_Version()
    {
        string previous = PreviousAddin("2021");
        var model = new MainViewModel { Server = address, User = "nutzer", Version = "2021" };
        string changed = null;
        model.PropertyChanged += (sender, e) => changed = e.PropertyName;

        await model.Install("geheim");

        Assert.Equal("neu", File.ReadAllText(Path.Combine(AddinFolder("2021"), "neu.addin")));
        Assert.Equal("dll", File.ReadAllText(Path.Combine(AddinFolder("2021"), "sub", "neu.dll")));
        // Both the old file and the old subfolder must be gone, which shows the folder was emptied
        // before extraction.
        Assert.False(File.Exists(previous));
        Assert.False(Directory.Exists(Path.Combine(AddinFolder("2021"), "altordner")));
        // The zip downloaded to the temp folder must be removed once it has been extracted.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "2021.zip")));
        Assert.Equal("Status", changed);
    }

    [Theory]
    [InlineData("falsch", "2021")] // falsches Passwort
    [InlineData("geheim", "2022")] // Zip fehlt auf dem Server
    public async Task Fehlschlag_laesst_die_Add_Ins_stehen(string password, string version)
    {
        string previous = PreviousAddin(version);
        var model = new MainViewModel { Server = address, User = "nutzer", Version = version };

        // Install clears the folder and sets Status only after GetFile returns true, so both
        // failure cases must keep the old add-in and leave Status null.
        await model.Install(password);

        Assert.True(File.Exists(previous));
        Assert.Null(model.Status);
    }

    [Fact]
    public void deleteDirectory_entfernt_Ordner_samt_Inhalt()
    {
        string folder = Path.Combine(root, "weg");
        Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
        File.WriteAllText(Path.Combine(folder, "a", "b", "c.txt"), "c");
        File.WriteAllText(Path.Combine(folder, "d.txt"), "d");

        InstallCommand.deleteDirectory(folder);

        Assert.False(Directory.Exists(folder));
    }
}
