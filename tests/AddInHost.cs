using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Example;
using Xunit;

// The add-in keeps static state (notes, panes, ribbon), so one host serves the whole test process:
// started once on a UI thread of its own and driven like the example, by its command lines. The
// add-in's tests share it in collection "AddIn"; no two collections run at once, as the installer's
// Application.Exit closes every open form of the process, the add-in's too.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("AddIn")]
public class AddInCollection : ICollectionFixture<AddInHost>
{
}

public class AddInHost
{
    /// <summary>What the start-up printed: ribbon controls, cell menu, panes.</summary>
    public readonly string Started = Host.Start();

    /// <summary>Runs the lines one after the other (answers to come are queued by "answer ..."), returning all they printed.</summary>
    public string Run(params string[] lines)
    {
        return string.Concat(lines.Select(Host.Run));
    }

    /// <summary>Empties the notes pane: each text note's unload shows Mono's message, answered.</summary>
    public void Unload()
    {
        Run(Enumerable.Repeat("answer OK", Host.Invoke(() => Host.All(NotesViewer.x).OfType<TabControl>().First().TabCount)).ToArray());
        Host.Invoke(() => { NotesViewer.x.UnloadAllAndHide(); return 0; });
        Run("answer");
    }

    /// <summary>A new workbook with A1 selected, the pane emptied, its toggle as asked and the pin off.</summary>
    public void NewBook(bool pane)
    {
        Unload();
        Run("new");
        if (Host.Invoke(() => NotesRibbon.FixedButtonPressed)) Run("click FixPaneVisibility");
        if (Host.Invoke(() => NotesRibbon.NotesPaneButtonPressed) != pane) Run("click PaneManagement");
        Run("select A1");
    }

    public static string Comment(string address) => Host.Invoke(() => ((Worksheet)Host.Excel.ActiveSheet).get_Range(address).Comment?.Text());

    internal static string Db(int id, DBColumn column) => Host.Invoke(() => Notes.ActiveBook.dbSelect(id, column));

    public static string Extracted(int id) => Path.Combine(Notes.AppDirectory, Db(id, DBColumn.ExtractionName));

    /// <summary>A folder of its own for the test.</summary>
    public static string Folder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"))).FullName;
}
