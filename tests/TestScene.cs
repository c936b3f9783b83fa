using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the program's scene over a fresh data folder, as the host does, and runs its commands.
/// </summary>
public abstract class TestScene : IDisposable
{
    protected readonly string DataFolder;
    protected readonly Scene Scene;

    protected TestScene()
    {
        DataFolder = Path.Combine(Path.GetTempPath(), "alrerix-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        Scene = Scene.Build(DataFolder);
        Program.s_Scene = Scene;
        StandIn.RunSeconds(1);
    }

    protected string MainDir => Path.Combine(DataFolder, "AlrerixOfficeMainDir");

    /// <summary>A command as a user types it into the host.</summary>
    protected void Run(string command) => Program.Execute(command);

    public virtual void Dispose()
    {
        Assert.Empty(StandIn.Exceptions);
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
