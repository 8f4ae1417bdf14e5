using System.Linq;
using ValsaRia.Example;
using Xunit;

// The add-in keeps static state (notes, panes, ribbon), so one host serves the whole test process:
// started once on a UI thread of its own and driven like the example, by its command lines. The
// add-in's tests share it in collection "AddIn"; no two collections run at once, as 002's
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
}
