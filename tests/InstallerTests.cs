using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RequiredComponentsInstaller;
using Xunit;

// RequiredComponentsInstaller runs in-process on FOLDER: packages are the stand-in (stubs/PackageInstaller), downloads go through
// WebRequest.DefaultWebProxy to a server on 127.0.0.1 that answers 200 (the stand-in), 404, or never.
public class InstallerTests : IDisposable
{
    /// <summary>
    /// Bin holds PackageInstaller.exe, the program that is copied as every package and served as
    /// the download body.
    /// </summary>
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rci-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Port 0 lets the system choose a free port, which Start then reads for the proxy address.
    /// </summary>
    readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
    readonly List<string> requests = new List<string>();
    readonly Dictionary<string, string> shown = new Dictionary<string, string>();
    readonly ManualResetEvent exited = new ManualResetEvent(false);
    GUI gui;
    // Every window on one UI thread: Mono's WindowsFormsSynchronizationContext posts to the first one.
    static readonly BlockingCollection<Action> UI = new BlockingCollection<Action>();

    static InstallerTests()
    {
        // Mono's machine registry, kept apart; it shows Office 2007, so O2007PIA.MSI queues.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "rci-registry"));
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\12.0\Excel\InstallRoot", "Path", @"C:\Office12\");
        // One STA consumer thread runs every queued action, so each test's window lives on the
        // same UI thread.
        var t = new Thread(() => { foreach (var a in UI.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    void Start(int answer, params string[] packages)
    {
        Directory.CreateDirectory(Path.Combine(dir, "Packages"));
        foreach (var p in packages)
            File.Copy(Path.Combine(Bin, "PackageInstaller.exe"), Path.Combine(dir, "Packages", p));
        server.Start();
        // Every WebRequest now goes to the local server, which records the request line.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        // The accept loop ends when Dispose stops the listener and AcceptTcpClient throws a
        // SocketException.
        new Thread(() => { try { for (; ; ) Reply(server.AcceptTcpClient(), answer); } catch (SocketException) { } }) { IsBackground = true }.Start();
        GUI.Folder = dir;
        GUI.InstallationSuccess = true;
        UI.Add(() =>
        {
            gui = new GUI();
            foreach (var n in new[] { "vsto30", "vsto30sp1", "pias2007" })
            {
                var c = (RequiredComponentControl)gui.Controls[n];
                // The status is recorded under a lock, since the tests read shown from the test
                // thread.
                c.InstallDone += (s, e) => { lock (shown) shown[n] = c.Controls["status"].Text; };
            }
            Application.Run(gui);
            // Set only after Application.Run returns, that is when the window has closed.
            exited.Set();
        });
    }

    void Reply(TcpClient c, int answer)
    {
        var s = c.GetStream();
        var r = new StreamReader(s);
        lock (requests) requests.Add(r.ReadLine());
        // Skips the headers up to the blank line that ends them.
        while (r.ReadLine() != "") { }
        if (answer == 0) return; // never answers
        var body = answer == 200 ? File.ReadAllBytes(Path.Combine(Bin, "PackageInstaller.exe")) : new byte[0];
        // Connection: close and the Content-Length tell the client where the body ends.
        var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + answer + " X\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        s.Write(head, 0, head.Length);
        s.Write(body, 0, body.Length);
        c.Close();
    }

    string[] Log(string folder) { return File.ReadAllLines(Path.Combine(dir, folder, "PackageInstaller.log")); }

    void Click(string button) { gui.BeginInvoke((Action)(() => ((Button)gui.Controls[button]).PerformClick())); }

    public void Dispose()
    {
        server.Stop();
        // WaitOne(0) checks without waiting; a window that is still open is closed on its own
        // thread.
        if (!exited.WaitOne(0)) gui?.BeginInvoke((Action)Application.Exit);
        // An IOException is ignored, as a file may still be held open at this point.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    [Fact]
    public void InstallsEachQueuedPackageFromFolderAndCloses()
    {
        Start(404, "VSTOR30.EXE", "VSTOR30SP1.EXE", "O2007PIA.MSI");
        Assert.True(exited.WaitOne(30000));
        // Each package runs in queue order with its quiet switch, and no request is made because
        // every package is already present.
        Assert.Equal(new[] { "VSTOR30.EXE /q", "VSTOR30SP1.EXE /q", "O2007PIA.MSI /quiet" }, Log("Packages"));
        Assert.Equal(3, shown.Count);
        Assert.All(shown.Values, t => Assert.Equal("Instalation completed succesfully", t));
        Assert.Empty(requests);
    }

    [Fact]
    public void DownloadsMissingPackageIntoFolderThenRunsIt()
    {
        Start(200, "VSTOR30.EXE", "VSTOR30SP1.EXE");
        Assert.True(exited.WaitOne(30000));
        // The missing O2007PIA.MSI is fetched through the proxy with one GET and saved into the
        // folder itself.
        Assert.Equal(new[] { "GET http://downloads.example/Packages/O2007PIA.MSI HTTP/1.1" }, requests);
        Assert.Equal(new[] { "O2007PIA.MSI /quiet" }, Log(""));
        Assert.Equal("Instalation completed succesfully", shown["pias2007"]);
    }

    [Fact]
    public void FailedComponentsShowReasonAndExitCodeAndWaitForClose()
    {
        var script = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Packages")).FullName, "VSTOR30SP1.EXE");
        // A shell script that exits with 3 takes the place of VSTOR30SP1.EXE, so that component
        // fails with that code.
        File.WriteAllText(script, "#!/bin/sh\nexit 3\n");
        Process.Start("chmod", "+x " + script).WaitForExit();
        Start(404, "VSTOR30.EXE");
        Assert.True(SpinWait.SpinUntil(() => shown.Count == 3, 30000));
        Assert.Equal("Instalation failed: Installing error ExitCode: 3", shown["vsto30sp1"]);
        // O2007PIA.MSI is absent and the server answers 404, which is shown as a connection error.
        Assert.Equal("Instalation failed: Connection error", shown["pias2007"]);
        // After a failure the window stays open until button_close is clicked.
        Assert.False(exited.WaitOne(2000));
        Assert.True((bool)gui.Invoke((Func<bool>)(() => gui.Controls["button_close"].Visible)));
        Click("button_close");
        Assert.True(exited.WaitOne(5000));
    }

    [Fact]
    public void CancelStopsQueueAndExits()
    {
        // Answer 0 makes the server read the request and never reply, so the download hangs until
        // it is cancelled.
        Start(0);
        Assert.True(SpinWait.SpinUntil(() => requests.Count == 1, 30000));
        Click("button1");
        Assert.True(exited.WaitOne(5000));
        // The pause gives time for any retry or status to appear, which the two checks then rule
        // out.
        Thread.Sleep(1000);
        Assert.Single(requests);
        Assert.Empty(shown);
    }
}
