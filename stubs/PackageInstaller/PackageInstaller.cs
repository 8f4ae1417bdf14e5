// Stand-in for the Microsoft redistributable packages that RequiredComponentsInstaller runs:
// VSTOR30.EXE, VSTOR30SP1.EXE (VSTO 3.0 runtime and SP1) and O2007PIA.MSI (Office 2007 PIAs).
// It appends "<its own file name> <args>" to PackageInstaller.log in its own folder and exits 0.
using System;
using System.IO;
using System.Reflection;

static class PackageInstaller
{
    static int Main(string[] args)
    {
        string self = Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "PackageInstaller.log"),
            Path.GetFileName(self) + " " + string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
