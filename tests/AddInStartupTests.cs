using System.Linq;
using ValsaRia.Components;
using ValsaRia.Example;
using ValsaRia.Globalization;
using Xunit;

[Collection("AddIn")]
public class AddInStartupTests
{
    readonly AddInHost host;

    public AddInStartupTests(AddInHost host)
    {
        this.host = host;
    }

    [Fact]
    public void StartupGivesRibbonCellMenuAndHiddenPanes()
    {
        // One ribbon control per Menu entry, labelled through the callbacks the XML names.
        var ids = Host.RibbonXml.Descendants().Select(e => (string)e.Attribute("id")).Where(id => NotesCommandBar.FindEntry(id) != null);
        Assert.Equal(NotesCommandBar.Entries.Select(e => e.Id).OrderBy(id => id), ids.OrderBy(id => id));
        foreach (var entry in NotesCommandBar.Entries)
            Assert.Contains("ribbon " + entry.Id + ": " + entry.Caption, host.Started);

        Assert.Contains("cell menu: " + Lang.ContextMenuAddTextNote + " | " + Lang.ContextMenuAddWebNote + "\n", host.Started);

        // Both panes made from their ProgIds, hidden; the notes pane holds the viewer.
        Assert.Contains("notes pane: hidden", host.Started);
        Assert.Contains("search pane: hidden", host.Started);
        Assert.Same(NotesViewer.x, CTPFactory.NotesPane2007.ContentControl);
        Assert.Same(NotesSearcher.x, CTPFactory.SearchPane2007.ContentControl);
    }
}
