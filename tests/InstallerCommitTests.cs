/*
 * Runs installutil under Mono on a copy of RunAfterInstall.dll in a temporary inst folder and
 * checks that the commit starts RequiredComponentsInstaller, seen through the log that the copied
 * package installer writes. The package installer is copied under each package name into Packages
 * folders of both root and inst, and the test accepts the log in either one. The proxy points at
 * local port 9, so no download can succeed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class InstallerCommitTests
{
    [Fact]
    public void InstallUtilCommitStartsRequiredComponentsInstaller()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rai-" + Guid.NewGuid().ToString("N"))).FullName;
        string inst = Directory.CreateDirectory(Path.Combine(root, "inst")).FullName;
        foreach (var f in new[] { "RunAfterInstall.dll", "RequiredComponentsInstaller.exe" })
            File.Copy(Path.Combine(bin, f), Path.Combine(inst, f));
        foreach (var d in new[] { root, inst })
            foreach (var p in new[] { "VSTOR30.EXE", "VSTOR30SP1.EXE", "O2007PIA.MSI" })
                File.Copy(Path.Combine(bin, "PackageInstaller.exe"), Path.Combine(Directory.CreateDirectory(Path.Combine(d, "Packages")).FullName, p));
        var psi = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe RunAfterInstall.dll") { WorkingDirectory = inst, UseShellExecute = false };
        // MONO_IOMAP set to "all" lets Mono resolve the add-in's Windows-style paths.
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:9";
        using (var p = Process.Start(psi))
        {
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
        // Mono starts "inst\RequiredComponentsInstaller.exe" with root as its base directory (its default FOLDER).
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(root, "Packages", "PackageInstaller.log"))
            || File.Exists(Path.Combine(inst, "Packages", "PackageInstaller.log")), 30000));
    }
}
