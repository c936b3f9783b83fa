/*
 * Drives the main window and the editor through TestScene's text commands, then checks both the UI
 * and the files on disk for folders and documents. A document lives as
 * <folder>/<name>_ALL/<name>.dravDoc, beside a .json settings file, a .dravToc contents file, a
 * page subfolder named after it and optional image parts. Tests either make documents through the
 * dialogs or write that layout directly with MakeDocument and re-list the default folder. Names
 * are sorted ordinally before comparison, so only the browsing test depends on list order.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Documents and folders on the main window: folders, new, open, save, quit, rename, copy, delete.
/// </summary>
public class DocumentsTests : TestScene
{
    string Home => Path.Combine(MainDir, "MainDirectory");
    /// <summary>
    /// For example, Alpha gives MainDirectory/Alpha_ALL/Alpha.dravDoc.
    /// </summary>
    string DocPath(string name) => Path.Combine(Home, name + "_ALL", name + ".dravDoc");
    /// <summary>
    /// Ordinal sorting puts "(copy)Alpha" before "Alpha", since "(" sorts below letters.
    /// </summary>
    string[] RowNames => Scene.Files.GetCurrentFiles().Select(r => r.strFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    string[] FolderNames => Scene.Directories.scrollListParentContent.GetComponentsInChildren<DirInfoScrollItem>()
        .Select(d => d.strDirName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    /// <summary>
    /// Lists only files directly in dir; page subfolders are checked separately.
    /// </summary>
    static string[] Names(string dir) => Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

    void NewFolder(string name)
    {
        Run("click CreateDirectoryButton");
        Run("type DirectoryNameInputField " + name);
        Run("click DirectoryOkButton");
    }

    void NewDocument(string name)
    {
        Run("click CreateFileButton");
        // Quoting keeps names with spaces or dots whole; "" types an empty name.
        Run("type FileNameInputField \"" + name + "\"");
        Run("click FileOkButton");
    }

    /// <summary>
    /// In these tests, item 1 saves and leaves, 2 saves and stays, 3 opens the rename dialog and 4
    /// deletes.
    /// </summary>
    void FileMenu(int item) => Run("set Dropdown[FileDropdown].value " + item);

    // A saved document made in code in the default folder (text, settings, contents, a page), then listed.
    void MakeDocument(string name, string text, bool imagePart = false)
    {
        string dir = Path.Combine(Home, name + "_ALL");
        Directory.CreateDirectory(Path.Combine(dir, name));
        File.WriteAllText(Path.Combine(dir, name + ".dravDoc"), text);
        File.WriteAllText(Path.Combine(dir, name + ".json"), "{\"customBG\":true,\"bgColorNumber\":5}");
        File.WriteAllText(Path.Combine(dir, name + ".dravToc"), "0;Greeting.");
        File.WriteAllText(Path.Combine(dir, name, "01.dkb"), "page");
        if (imagePart) File.WriteAllText(Path.Combine(dir, "02.dravDoc_Img"), "part");
        // Clicking the default folder re-lists it, so the document written straight to disk shows
        // as a row.
        Run("click MainDirectory");
    }

    [Fact]
    public void FolderNameClashIsNumberedAndRemovingAFolderDeletesItsDocuments()
    {
        NewFolder("Notes");
        NewFolder("Notes");
        NewFolder("Notes");
        // A clash takes the first free number: Notes, Notes1, Notes2. Each new folder becomes the
        // browsed one, so Memo is made in Notes2.
        Assert.Equal(new[] { "MainDirectory", "Notes", "Notes1", "Notes2" }, FolderNames);
        NewDocument("Memo");
        Run("click QuitButton");
        Run("click QuitNoSaveButton");
        Assert.True(File.Exists(Path.Combine(MainDir, "Notes2", "Memo_ALL", "Memo.dravDoc")));

        // The default folder has no remove button; removing Notes2 deletes it with its documents
        // and browsing falls back to MainDirectory.
        Assert.False(Scene.Find("MainDirectory/RemoveButton").activeSelf);
        Run("click Notes2/RemoveButton");
        Assert.False(Directory.Exists(Path.Combine(MainDir, "Notes2")));
        Assert.Equal(new[] { "MainDirectory", "Notes", "Notes1" }, FolderNames);
        Assert.Equal("MainDirectory", Scene.Office.currentBrowsingDirectory.strDirName);
    }

    [Fact]
    public void BrowsingAFolderListsItsDocumentsNewestFirstWithDateAndSize()
    {
        NewFolder("Letters");
        string letters = Path.Combine(MainDir, "Letters");
        var written = new DateTime(2026, 3, 4, 10, 30, 0);
        // 1999 bytes shows as 1KB and 2000 as 2KB, so the size is bytes divided by 1000 with the
        // remainder dropped.
        foreach (var (name, size, hoursAgo) in new[] { ("Old", 1999, 2), ("New", 2000, 1) })
        {
            string dir = Path.Combine(letters, name + "_ALL");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".dravDoc"), new string('a', size));
            File.SetLastWriteTime(Path.Combine(dir, name + ".dravDoc"), written);
            // Folder times are set after the file is written into them, since creating the file
            // changes the folder's time; New is one hour old, Old two.
            Directory.SetLastWriteTime(dir, DateTime.Now.AddHours(-hoursAgo));
        }
        Run("click MainDirectory");
        Assert.Empty(Scene.Files.GetCurrentFiles());
        Run("click Letters");

        var rows = Scene.Files.GetCurrentFiles();
        // Rows come newest first, and the date shown is the .dravDoc's own write time in short
        // date and time form.
        Assert.Equal(new[] { "New", "Old" }, rows.Select(r => r.fileName.text));
        Assert.Equal(new[] { "2KB", "1KB" }, rows.Select(r => r.fileSize.text));
        Assert.Equal(written.ToShortDateString() + " " + written.ToShortTimeString(), rows[0].creationDate.text);
    }

    [Fact]
    public void NewDocumentIsMadeInTheBrowsedFolderAndOpened()
    {
        NewDocument("Alpha");
        Assert.True(File.Exists(DocPath("Alpha")));
        Assert.True(Scene.EditWindow.activeInHierarchy);
        Assert.Equal("Alpha", Scene.Office.fileNameTextMesh.text);
    }

    [Fact]
    public void CancelMakesNoDocumentAndAnEmptyNameTakesThePlaceholder()
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField Never");
        Run("click FileCancelButton");
        // Cancel leaves no _ALL folder behind and returns to the main window.
        Assert.Empty(Directory.GetDirectories(Home));
        Assert.True(Scene.MainWindow.activeInHierarchy);

        NewDocument("");
        // An empty name falls back to "notInitialized name".
        Assert.True(File.Exists(DocPath("notInitialized name")));
    }

    [Fact]
    public void NewDocumentWithATakenNameIsNumberedAndLeavesTheOldOne()
    {
        MakeDocument("Alpha", "Kept");
        NewDocument("Alpha");
        // The existing Alpha keeps its text; the new one becomes Alpha1 and is opened.
        Assert.Equal("Kept", File.ReadAllText(DocPath("Alpha")));
        Assert.True(File.Exists(DocPath("Alpha1")));
        Assert.Equal("Alpha1", Scene.Office.fileNameTextMesh.text);
    }

    [Fact]
    public void SavedDocumentComesBackWithTextBackgroundContentsAndPicture()
    {
        // A 300 × 100 all-red PNG goes into the data folder; its path is then fed through standard
        // input, which the picture insert reads.
        var texture = new Texture2D(300, 100);
        texture.SetPixels(Enumerable.Repeat(Color.red, 300 * 100).ToArray());
        string png = Path.Combine(DataFolder, "red.png");
        File.WriteAllBytes(png, texture.EncodeToPNG());

        NewDocument("Alpha");
        Run("type MainTextInputField \"Hello watch\"");
        Run("click BackgroundColorButton");
        Run("click BackgroundColor5");
        Run("select MainTextInputField 0 5");
        Run("click AddToContentsButton");
        Run("type TocCaptionInputField Greeting");
        Run("click TocAddOkButton");
        // The caret goes to the end so the picture tag follows "watch".
        Run("caret MainTextInputField " + Scene.MainText.text.Length);
        Console.SetIn(new StringReader(png + "\n"));
        Run("set Dropdown[InsertDropdown].value 1");
        Run("click CropButton");
        Run("click AcceptImageButton");
        Run("click EditImageButton");
        string text = Scene.MainText.text;
        Assert.EndsWith("watch<sprite name=\"02\">", text);

        FileMenu(2);
        Run("wait 2");
        string dir = Path.Combine(Home, "Alpha_ALL");
        Assert.Equal(text, File.ReadAllText(DocPath("Alpha")));
        // The saved background number 5 maps back to Scene.Colors[5] on reopening.
        Assert.Equal("{\"customBG\":true,\"bgColorNumber\":5}", File.ReadAllText(Path.Combine(dir, "Alpha.json")));
        Assert.Equal("0;Greeting.", File.ReadAllText(Path.Combine(dir, "Alpha.dravToc")));
        Assert.True(File.Exists(Path.Combine(dir, "02.dravDoc_Img")));
        Assert.True(File.Exists(Path.Combine(dir, "Alpha", "01.dkb")));

        // Saved: leaving does not ask.
        Run("click QuitButton");
        Assert.True(Scene.MainWindow.activeInHierarchy);
        Run("click Alpha/EditButton");
        Run("wait 1");
        Assert.Equal(text, Scene.MainText.text);
        Assert.Equal(Scene.Colors[5], Scene.MainText.image.color);
        Assert.Equal("Greeting", Scene.Find("TocControl(Clone)/Caption").GetComponent<TMPro.TMP_Text>().text);
        Assert.NotNull(Scene.Find("ImageBarItem02"));
    }

    /// <summary>
    /// Quitting without saving leaves the file empty, quitting with save writes "Draft", and file
    /// menu item 1 saves and leaves with no prompt; params gathers the remaining values as
    /// commands.
    /// </summary>
    [Theory]
    [InlineData("", "click QuitButton", "click QuitNoSaveButton")]
    [InlineData("Draft", "click QuitButton", "click QuitSaveButton")]
    [InlineData("Draft", "set Dropdown[FileDropdown].value 1")]
    public void LeavingAnUnsavedDocumentAsksOrSaves(string saved, params string[] commands)
    {
        NewDocument("Alpha");
        Run("type MainTextInputField Draft");
        foreach (string command in commands)
        {
            Run(command);
            if (command == "click QuitButton") Assert.True(Scene.Office.quitPopup.activeInHierarchy);
        }
        Run("wait 2");
        Assert.True(Scene.MainWindow.activeInHierarchy);
        Assert.Equal(saved, File.ReadAllText(DocPath("Alpha")));
        // Every path ends with a single Alpha row.
        Assert.Equal(new[] { "Alpha" }, RowNames);
    }

    [Fact]
    public void RenameFromTheListMovesTheDocumentAndItsSideFiles()
    {
        MakeDocument("Alpha", "Text", imagePart: true);
        Run("click Alpha/RenameButton");
        Assert.Equal("Alpha", Scene.RenameDialog.folderNameInput.text);
        Run("type RenameFileInputField \"Plan 2.5\"");
        Run("click RenameOkButton");

        string dir = Path.Combine(Home, "Plan 2.5_ALL");
        Assert.False(Directory.Exists(Path.Combine(Home, "Alpha_ALL")));
        // Files named after the document and its page subfolder are renamed, the image part keeps
        // its name, and the dot in the new name stays.
        Assert.Equal(new[] { "02.dravDoc_Img", "Plan 2.5.dravDoc", "Plan 2.5.dravToc", "Plan 2.5.json" }, Names(dir));
        Assert.Equal("page", File.ReadAllText(Path.Combine(dir, "Plan 2.5", "01.dkb")));
        Assert.Equal(new[] { "Plan 2.5" }, RowNames);
    }

    [Fact]
    public void RenameFromTheEditorReopensTheDocumentUnderItsNewName()
    {
        MakeDocument("Alpha", "Text");
        Run("click Alpha/EditButton");
        FileMenu(3);
        // After OK and a wait, the editor has the document open again from its new path.
        Assert.Equal("Alpha", Scene.RenameEditorDialog.folderNameInput.text);
        Run("type RenameEditorFileNameInputField \"Plan 2.5\"");
        Run("click RenameEditorOkButton");
        Run("wait 2");

        Assert.True(Scene.EditWindow.activeInHierarchy);
        Assert.False(Scene.RenameEditorDialog.gameObject.activeSelf);
        Assert.Equal("Plan 2.5", Scene.Office.fileNameTextMesh.text);
        Assert.Equal(DocPath("Plan 2.5"), Scene.Office.currentEditingFile.strFullFilePath);
        Assert.Equal(new[] { "Plan 2.5.dravDoc", "Plan 2.5.dravToc", "Plan 2.5.json" }, Names(Path.Combine(Home, "Plan 2.5_ALL")));
        Assert.Equal("Text", File.ReadAllText(DocPath("Plan 2.5")));
    }

    [Fact]
    public void CancelledEditorRenameKeepsTheNameAndTheShortcuts()
    {
        NewDocument("Alpha");
        Run("type MainTextInputField \"Some text\"");
        FileMenu(3);
        Run("click RenameEditorCancelButton");
        Assert.False(Scene.RenameEditorDialog.gameObject.activeSelf);
        Assert.Equal("Alpha", Scene.Office.fileNameTextMesh.text);
        // Ctrl+A selects all nine characters of "Some text", showing the editor's shortcuts work
        // again after cancelling.
        Run("key LeftControl+A");
        Assert.Equal(9, Scene.MainText.selectionStringAnchorPosition);
    }

    [Fact]
    public void RenameFileFromEditorCopiesANewDocumentIntoItsNewFolder()
    {
        NewDocument("Alpha");
        // Alpha stays and Beta appears, with newFile at Beta's path; full paths are compared so
        // relative and absolute forms match.
        Scene.Files.RenameFileFromEditor(Scene.Office.currentEditingFile, "Beta");
        Assert.True(File.Exists(DocPath("Alpha")));
        Assert.True(File.Exists(DocPath("Beta")));
        Assert.Equal(Path.GetFullPath(DocPath("Beta")), Path.GetFullPath(Scene.Files.newFile.strFullFilePath));
    }

    [Fact]
    public void CopyFromTheListNamesTheFilesAsCopyFileDoesAndCanBeRepeated()
    {
        MakeDocument("Alpha", "Text", imagePart: true);
        Run("click Alpha/CopyButton");
        // A second copy still leaves one "(copy)Alpha", with "(copy)" in front of each file named
        // after the document and of its page folder.
        Run("click Alpha/CopyButton");

        string dir = Path.Combine(Home, "(copy)Alpha_ALL");
        Assert.Equal(new[] { "(copy)Alpha.dravDoc", "(copy)Alpha.dravToc", "(copy)Alpha.json", "02.dravDoc_Img" }, Names(dir));
        Assert.Equal("page", File.ReadAllText(Path.Combine(dir, "(copy)Alpha", "01.dkb")));
        Assert.Equal(new[] { "(copy)Alpha", "Alpha" }, RowNames);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DeleteRemovesTheDocumentFromDiskAndList(bool fromEditor)
    {
        MakeDocument("Alpha", "Text");
        MakeDocument("Beta", "Other");
        // From the editor via item 4 or from the row's delete button, Alpha_ALL and its row must
        // go, leaving Beta untouched.
        if (fromEditor)
        {
            Run("click Alpha/EditButton");
            FileMenu(4);
            Run("wait 2");
        }
        else Run("click Alpha/DeleteButton");

        Assert.True(Scene.MainWindow.activeInHierarchy);
        Assert.False(Directory.Exists(Path.Combine(Home, "Alpha_ALL")));
        Assert.Equal(new[] { "Beta" }, RowNames);
        Assert.Equal("Other", File.ReadAllText(DocPath("Beta")));
    }
}
