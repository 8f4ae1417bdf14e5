using System;

namespace ValsaRia.Example
{
    /// <summary>
    /// mono ValsaRia.Example.exe [WORKBOOK]: Excel with the add-in loaded, driven by one user action a
    /// line on standard input (see Host.Run). The main thread runs the window loop; a background
    /// thread reads the lines, so they keep coming while a dialog is open.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Host.RunLoop(() =>
            {
                Console.Write(Host.Start(args.Length > 0 ? args[0] : null));
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string printed = Host.Run(line);
                    Console.Write(printed);
                    if (printed.EndsWith("bye\n")) return;
                }
                // End of input: quit, or, with a dialog still open, just leave.
                string last = Host.Run("quit");
                Console.Write(last);
                if (!last.EndsWith("bye\n")) Environment.Exit(1);
            });
        }
    }
}
