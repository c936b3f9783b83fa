/*
 * Checks the scene's first state after setup, with the main window shown, the version label set
 * and the default folder made and selected. It also checks that creating a folder through the
 * host's commands makes it on disk, selects it and lists it.
 */
using System.IO;
using System.Linq;
using Xunit;

public class StartTests : TestScene
{
    [Fact]
    public void StartShowsMainWindowWithDefaultFolderSelected()
    {
        Assert.True(Scene.MainWindow.activeInHierarchy);
        Assert.False(Scene.EditWindow.activeInHierarchy);
        Assert.Equal("v1.0", Scene.Office.versionNumberTmpro.text);
        Assert.True(Directory.Exists(Path.Combine(MainDir, "MainDirectory")));
        Assert.Equal("MainDirectory", Scene.Office.currentBrowsingDirectory.strDirName);
    }

    [Fact]
    public void CreatingAFolderListsAndSelectsIt()
    {
        Run("AlrerixOfficeManager.CreateDirectory");
        Run("type DirectoryNameInputField Letters");
        Run("AlrerixOfficeManager.DirectoryNameChoosed");

        Assert.True(Directory.Exists(Path.Combine(MainDir, "Letters")));
        Assert.Equal("Letters", Scene.Office.currentBrowsingDirectory.strDirName);
        var rows = Scene.Directories.scrollListParentContent.GetComponentsInChildren<DirInfoScrollItem>();
        // Rows come in child order, so the new folder must be listed after the default one.
        Assert.Equal(new[] { "MainDirectory", "Letters" }, rows.Select(r => r.strDirName));
    }
}
