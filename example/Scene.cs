// The host's part of the Unity scene: builds every window, dialog, list, prefab and field that the program's scripts
// read, wires the buttons, dropdowns and input fields to their handlers, and loads the scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Images;
using Assets.Scripts.TableOfContents;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the UI tree in code and wires the managers to it. After Build, the fields below hold the
/// main components, so a caller can reach them without searching.
/// </summary>
public class Scene
{
    /// <summary>
    /// The watch screen's width in pixels, shared by the render canvas, its text field, the render
    /// texture and the preview image.
    /// </summary>
    public const int WatchScreenWidth = 240;
    // The watch's screen, one page of the rendered document: the render texture and the render field are this high.
    public const int WatchScreenHeight = 240;
    /// <summary>
    /// The font size of the main text and the render text. BuildToolbar looks it up in FontSizes
    /// for the size dropdown, so it must stay one of those labels or the index becomes -1.
    /// </summary>
    public const float TextFontSize = 20f;

    /// <summary>
    /// The 21 colours of the colour panels (text, mark and background); 9 is white, the default background; 20 is
    /// the panel's last button ("no mark" in the mark panel).
    /// </summary>
    public static readonly Color[] Colors =
    {
        Hex(0x000000), Hex(0x404040), Hex(0x808080), Hex(0xC0C0C0), Hex(0x800000),
        Hex(0xFF0000), Hex(0xFF8000), Hex(0xFFFF00), Hex(0xFFFFC0), Hex(0xFFFFFF),
        Hex(0x008000), Hex(0x00FF00), Hex(0xC0FFC0), Hex(0x00FFFF), Hex(0x80C0FF),
        Hex(0x0000FF), Hex(0x000080), Hex(0x800080), Hex(0xFF00FF), Hex(0xFFC0E0),
        new Color(1f, 1f, 1f, 0f),
    };

    /// <summary>The font size dropdown's labels; each is the size tag's value.</summary>
    public static readonly string[] FontSizes = { "12", "14", "16", "18", "20", "24", "28", "32", "36", "48" };

    /// <summary>
    /// Set once, by Create. Each manager sits on its own object under Managers.
    /// </summary>
    public AlrerixOfficeManager Office;
    public AlrerixTextEditingManager TextEditing;
    public ImageTextEditor ImageTextEditor;
    public AlrerixTableOfContentsManager Toc;
    public AlrerixSpisTresciManager Spis;
    public AlrerixImageRenderer Renderer;
    public AlrerixDirectoriesManager Directories;
    public AlrerixFilesManager Files;
    public AlrerixWatchUploader Uploader;
    public AlrerixWatchBrowser Browser;
    public AlrerixWatchUpdater Updater;
    public AlrerixTextImageImporter Importer;
    public AlrerixImagesIntoFianlManager ImagesIntoFinal;
    public AlrerixTexImagePreviewManager Preview;
    public AlrerixDialogs Dialogs;
    public AlrerixProgressBar ProgressBar;
    public EditorMenu EditorMenu;
    public ColorChanger TextColors;
    public ColorChanger BackgroundColors;
    public ColorPicker ColorPicker;
    public HexColorField HexColorField;
    public ImageCropper ImageCropper;
    public PdfOptionsWindow PdfOptions;
    public PdfPagesChooseWindow PdfPages;
    public PdfOnePageChooseWindow PdfOnePage;
    public RenameFileDialog RenameDialog;
    public RenameFileDialog RenameEditorDialog;
    public TMP_InputField MainText;
    public TMP_InputField RenderText;
    public RenderTexture RenderTexture;
    public GameObject Canvas;
    public GameObject MainWindow;
    public GameObject EditWindow;

    /// <summary>
    /// Forgets the old scene, points the program's data at dataFolder, builds the scene and loads it (Awake and
    /// OnEnable; Start comes with the first frame).
    /// </summary>
    public static Scene Build(string dataFolder)
    {
        // A new scene unloads the old one (OnDisable, OnDestroy) and the program starts afresh.
        foreach (var old in new List<GameObject>(StandIn.SceneObjects))
            if (old != null && old.transform.parent == null) UnityEngine.Object.DestroyImmediate(old);
        // The resets come after the old objects are destroyed, so their OnDisable and OnDestroy
        // run against the old state. Static fields last for the whole process and would otherwise
        // carry over into the new scene.
        StandIn.Reset();
        AlrerixOfficeManager.tagInProgress = false;
        AlrerixOfficeManager.strMidText = null;
        AlrerixOfficeManager.iStart = 0;
        AlrerixImageRenderer.isRendered = false;
        EditorMenu.Instance = null;
        RightMouseBlocker.mouseOver = false;
        Application.persistentDataPath = dataFolder;
        var scene = new Scene();
        // Create builds and wires every object first; LoadScene then runs Awake and OnEnable with
        // all references already set.
        scene.Create();
        StandIn.LoadScene();
        return scene;
    }

    /// <summary>
    /// The scene object so named, or null; an active one before an inactive one. "A/B" names the child B of an
    /// object A (Transform.Find's path).
    /// </summary>
    public GameObject Find(string name)
    {
        // Only the first slash splits the name: "WatchPanel/WatchIcon" looks for objects named
        // WatchPanel and asks each for the child path WatchIcon. The rest may hold further
        // slashes, since Transform.Find takes paths.
        int slash = name.IndexOf('/');
        GameObject inactive = null;
        foreach (var go in StandIn.SceneObjects)
        {
            GameObject found = go;
            if (slash >= 0)
            {
                if (go.name != name.Substring(0, slash)) continue;
                var child = go.transform.Find(name.Substring(slash + 1));
                if (child == null) continue;
                found = child.gameObject;
            }
            else if (go.name != name) continue;
            // The first active match returns at once. The first inactive match is kept and
            // returned only when no active one exists; no match gives null.
            if (found.activeInHierarchy) return found;
            if (inactive == null) inactive = found;
        }
        return inactive;
    }

    // ---- building blocks ----

    static Color Hex(int rgb) => new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f);

    /// <summary>A UI object centred (x, y) from its parent's centre, w by h.</summary>
    static GameObject Ui(string name, GameObject parent, float x = 0f, float y = 0f, float w = 100f, float h = 30f, bool active = true)
    {
        var go = new GameObject(name);
        // The cast expects every new object's transform to be a RectTransform. SetParent with
        // false keeps the local values, so the size and anchored position below are relative to
        // the parent.
        var rt = (RectTransform)go.transform;
        if (parent != null) rt.SetParent(parent.transform, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A UI object filling its parent.</summary>
    static GameObject Fill(string name, GameObject parent)
    {
        var go = Ui(name, parent, 0f, 0f, 0f, 0f);
        var rt = (RectTransform)go.transform;
        // With the anchors at the parent's corners and zero size delta and position, the rectangle
        // stretches to whatever size the parent has.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        return go;
    }

    static TextMeshProUGUI Tmp(string name, GameObject parent, string text, float x = 0f, float y = 0f, float w = 200f, float h = 30f, float size = 18f)
    {
        // Font size is 18 unless given.
        var t = Ui(name, parent, x, y, w, h).AddComponent<TextMeshProUGUI>();
        t.fontSize = size;
        t.text = text;
        return t;
    }

    static Text Label(string name, GameObject parent, string text, float x = 0f, float y = 0f, float w = 200f, float h = 30f)
    {
        var t = Ui(name, parent, x, y, w, h).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Image Img(GameObject go, Color color, Sprite sprite = null)
    {
        var image = go.AddComponent<Image>();
        image.color = color;
        image.sprite = sprite;
        return image;
    }

    static Button Btn(string name, GameObject parent, string label, UnityAction onClick, float x = 0f, float y = 0f, float w = 120f, float h = 30f)
    {
        var go = Ui(name, parent, x, y, w, h);
        // Every button gets a white Image as its target graphic. The Label child exists only when
        // a label is given, so a swatch button has none and Show prints its colour instead. A null
        // onClick leaves the listener for later, as with the background colour button.
        var image = Img(go, Color.white);
        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        if (label != null) Label("Label", go, label, 0f, 0f, w, h);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static InputField Field(string name, GameObject parent, float x = 0f, float y = 0f, float w = 300f, float h = 30f, UnityAction<string> onValueChanged = null)
    {
        var go = Ui(name, parent, x, y, w, h);
        // A legacy InputField with a white Image and a child named Text as its text component. The
        // optional listener hears every value change.
        var field = go.AddComponent<InputField>();
        field.targetGraphic = Img(go, Color.white);
        field.textComponent = Label("Text", go, "", 0f, 0f, w, h);
        if (onValueChanged != null) field.onValueChanged.AddListener(onValueChanged);
        return field;
    }

    /// <summary>A TMP input field as Unity makes one: Text Area holding Placeholder and Text (the text component).</summary>
    static TMP_InputField TmpInput(string name, GameObject parent, float x, float y, float w, float h, float fontSize, bool fill = false)
    {
        // With fill set, the position and size arguments are ignored and the field stretches over
        // its parent. Show and BuildTextArea find "TextArea/Placeholder" by path, so the child
        // names must stay as they are.
        var go = fill ? Fill(name, parent) : Ui(name, parent, x, y, w, h);
        var field = go.AddComponent<TMP_InputField>();
        field.targetGraphic = Img(go, Color.white);
        var area = Fill("TextArea", go);
        Fill("Placeholder", area).AddComponent<TextMeshProUGUI>().fontSize = fontSize;
        var text = Fill("Text", area).AddComponent<TextMeshProUGUI>();
        text.fontSize = fontSize;
        field.textComponent = text;
        return field;
    }

    static Dropdown Drop(string name, GameObject parent, IEnumerable<string> options, UnityAction<int> onValueChanged, float x, float y, float w = 140f)
    {
        var go = Ui(name, parent, x, y, w, 30f);
        var dropdown = go.AddComponent<Dropdown>();
        dropdown.targetGraphic = Img(go, Color.white);
        dropdown.captionText = Label("Label", go, "", 0f, 0f, w, 30f);
        // Options keep their order, so the handler receives an option's index; in the menus,
        // option 0 is the title. RefreshShownValue puts option 0 into the caption, and the
        // listener is added last.
        foreach (var option in options) dropdown.options.Add(new Dropdown.OptionData(option));
        dropdown.RefreshShownValue();
        dropdown.onValueChanged.AddListener(onValueChanged);
        return dropdown;
    }

    static Slider Slide(string name, GameObject parent, float x, float y, float w = 300f)
    {
        var go = Ui(name, parent, x, y, w, 20f);
        var slider = go.AddComponent<Slider>();
        slider.targetGraphic = Img(go, Color.white);
        return slider;
    }

    /// <summary>A dialog or window: a panel with a title.</summary>
    static GameObject Window(string name, GameObject parent, string title, float w, float h, bool active = false, float x = 0f, float y = 0f)
    {
        var go = Ui(name, parent, x, y, w, h);
        Img(go, new Color(0.95f, 0.95f, 0.95f, 1f));
        // The title sits 25 units below the top edge: for a window 180 high, y is 90 - 25 = 65.
        if (title != null) Tmp("Title", go, title, 0f, h / 2f - 25f, w - 20f, 30f);
        if (!active) go.SetActive(false);
        return go;
    }

    static Sprite MakeSprite(string name, Color color)
    {
        // A 4 by 4 texture filled with one colour. Apply commits the SetPixels change before the
        // sprite is made, with its pivot at the centre.
        var texture = new Texture2D(4, 4);
        var pixels = new Color[16];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture.SetPixels(pixels);
        texture.Apply();
        var sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static GameObject Prefab(GameObject go)
    {
        // Returns the same object, so the call can wrap the Ui call that creates it.
        StandIn.MarkPrefab(go);
        return go;
    }

    /// <summary>A scroll list: ScrollView > Viewport > Content, the content anchored to the top.</summary>
    static GameObject List(string name, GameObject parent, float x, float y, float w, float h, out GameObject content)
    {
        var view = Ui(name, parent, x, y, w, h);
        Img(view, new Color(0.9f, 0.9f, 0.9f, 1f));
        var viewport = Fill("Viewport", view);
        // The content is anchored across the top with a top pivot and zero size, so its top edge
        // stays at the viewport's top. The caller receives the view, and the content comes back
        // through the out parameter.
        content = Ui("Content", viewport, 0f, 0f, 0f, 0f);
        var rt = (RectTransform)content.transform;
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        return view;
    }

    static void SetPrivate(object target, string field, object value)
    {
        // Searches only the target's runtime type, public or not, so a private field of a base
        // class is not found. A missing name makes GetField return null, and SetValue then throws
        // a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    // ---- the scene ----

    void Create()
    {
        var camera = new GameObject("Main Camera");
        // Tagged MainCamera; the editor menu receives its Camera in BuildEditWindow.
        camera.tag = "MainCamera";
        var mainCamera = camera.AddComponent<Camera>();

        // The managers, each on its own object, as the scene holds them.
        var managers = new GameObject("Managers");
        // The managers come before any window, because buttons bind their handlers to these
        // instances as the windows are built.
        Office = Ui("OfficeManager", managers).AddComponent<AlrerixOfficeManager>();
        TextEditing = Ui("TextEditingManager", managers).AddComponent<AlrerixTextEditingManager>();
        ImageTextEditor = Ui("ImageTextEditor", managers).AddComponent<ImageTextEditor>();
        Toc = Ui("TableOfContentsManager", managers).AddComponent<AlrerixTableOfContentsManager>();
        Spis = Ui("SpisTresciManager", managers).AddComponent<AlrerixSpisTresciManager>();
        Renderer = Ui("ImageRenderer", managers).AddComponent<AlrerixImageRenderer>();
        Directories = Ui("DirectoriesManager", managers).AddComponent<AlrerixDirectoriesManager>();
        Files = Ui("FilesManager", managers).AddComponent<AlrerixFilesManager>();
        Uploader = Ui("WatchUploader", managers).AddComponent<AlrerixWatchUploader>();
        Browser = Ui("WatchBrowser", managers).AddComponent<AlrerixWatchBrowser>();
        Updater = Ui("WatchUpdater", managers).AddComponent<AlrerixWatchUpdater>();
        Importer = Ui("ImageImporter", managers).AddComponent<AlrerixTextImageImporter>();
        ImagesIntoFinal = Ui("ImagesIntoFinalManager", managers).AddComponent<AlrerixImagesIntoFianlManager>();
        Preview = Ui("ImagePreviewManager", managers).AddComponent<AlrerixTexImagePreviewManager>();
        ImageCropper = Ui("ImageCropper", managers).AddComponent<ImageCropper>();

        // The canvas is 1920 by 1080 with its world position at its centre, so children's
        // coordinates are offsets from the screen centre; y 515 lies near the top edge at 540.
        Canvas = Ui("Canvas", null, 0f, 0f, 1920f, 1080f);
        Canvas.transform.position = new Vector3(960f, 540f, 0f);

        // Order matters. BuildEditWindow creates EditorMenu, which BuildTextArea and
        // BuildImageEditing use. WireManagers needs every object, so it runs last. Dialogs and
        // ProgressBar only exist after BuildOverlays, so earlier code reaches Dialogs only through
        // lambdas.
        BuildMainWindow();
        BuildEditWindow(mainCamera);
        BuildRenderCanvas();
        BuildOverlays();
        WireManagers();
    }

    void BuildMainWindow()
    {
        MainWindow = Fill("MainWindow", Canvas);
        Img(MainWindow, Color.white);
        // The office manager receives this text for the version number.
        Office.versionNumberTmpro = Tmp("VersionText", MainWindow, "", -880f, 515f, 120f, 30f);
        Btn("CreateDirectoryButton", MainWindow, "New folder", Office.CreateDirectory, -700f, 460f, 160f);
        Btn("CreateFileButton", MainWindow, "New document", Office.CreateFile, -520f, 460f, 160f);
        Btn("ImportPdfButton", MainWindow, "Import PDF", Office.ImportPDF, -340f, 460f, 160f);
        Btn("OpenExplorerButton", MainWindow, "Show files", Uploader.OpenProgramExplorer, -160f, 460f, 160f);

        List("DirectoriesList", MainWindow, -760f, -40f, 340f, 900f, out GameObject dirContent);
        Directories.scrollListParentContent = dirContent;
        Directories.dirScrollPrefab = MakeDirRowPrefab();

        var filesList = List("FilesList", MainWindow, -160f, -40f, 780f, 900f, out GameObject fileContent);
        Files.scrollListParentContent = fileContent;
        Files.fileScrollPrefab = MakeFileRowPrefab();
        // The watch browser gets the whole files list view, not its content.
        Browser.computerFilesBrowser = filesList;

        // The watch: its state, settings and documents.
        var watch = Ui("WatchPanel", MainWindow, 620f, -40f, 600f, 900f);
        Uploader.watchIcon = Img(Ui("WatchIcon", watch, -250f, 420f, 60f, 60f), Color.white);
        Uploader.connectedLabel = Tmp("ConnectWatchLabel", watch, "Connect the watch", 0f, 420f, 360f).gameObject;
        // A lambda is used because Dialogs is still null here. It is read when the button is
        // clicked, after BuildOverlays has set it, whereas a method group would need the instance
        // now.
        Btn("WatchInfoButton", watch, "?", () => Dialogs.ShowWatchInfoDialog(), 260f, 420f, 40f);
        var saveToWatch = Btn("SaveToWatchButton", watch, "Send ticked documents to the watch", Uploader.UploadFilesToWatch, 0f, 370f, 360f);
        // The uploader keeps the button's object, not the Button component.
        Uploader.saveToWatchBtn = saveToWatch.gameObject;
        Uploader.selectDocumentsText = Tmp("SelectDocumentsText", watch, "Tick the documents to send first", 0f, 335f, 360f);

        // The uploader holds this group as one object: the watch and pen settings, the save
        // button, the software version and the update and documents buttons.
        var icons = Ui("WatchConnectedIcons", watch, 0f, 220f, 600f, 200f);
        Uploader.WatchConnectedIcons = icons;
        Tmp("WatchPasswordTitle", icons, "Watch password", -200f, 75f, 180f);
        Uploader.watchPasswordInputField = Field("WatchPasswordInputField", icons, 20f, 75f, 200f);
        Tmp("PenAddressTitle", icons, "Pen address", -200f, 40f, 180f);
        Uploader.penAddressInputField = Field("PenAddressInputField", icons, 20f, 40f, 200f);
        Tmp("PenPasswordTitle", icons, "Pen password", -200f, 5f, 180f);
        // The pen password is a TMP field, while the other two are legacy InputFields, each stored
        // on the uploader under its own name.
        Uploader.penPasswordInputField = TmpInput("PenPasswordInputField", icons, 20f, 5f, 200f, 30f, 18f);
        Btn("SavePasswordButton", icons, "Save settings", Uploader.SavePassword, 220f, 40f, 150f);
        Tmp("SoftVersionTitle", icons, "Watch software", -200f, -35f, 180f);
        Uploader.softVersionLabel = Label("SoftVersionLabel", icons, "", 20f, -35f, 200f);
        Btn("CheckWatchUpdateButton", icons, "Update the watch", Updater.CheckWatchUpdate, 220f, -35f, 150f);
        Btn("WatchFilesButton", icons, "Watch documents", Browser.OpenDirectoryExplorer, 220f, -75f, 150f);

        var watchFiles = Ui("WatchFiles", watch, 0f, -230f, 600f, 420f);
        Uploader.watchFiles = watchFiles;
        var watchScroll = List("WatchFilesScrollView", watchFiles, 0f, 0f, 580f, 400f, out GameObject watchContent);
        Browser.watchFilesScrollView = watchScroll;
        Browser.scrollListParentContent = watchContent;
        Browser.fileScrollPrefab = MakeWatchRowPrefab();

        // The dialogs of the main window.
        var dirDialog = Window("DirectoryCreateDialog", MainWindow, "New folder name", 500f, 180f);
        Office.directoryCreateDialog = dirDialog;
        // Each dialog's field reports every change to an office manager handler, and OK and Cancel
        // call its chosen and canceled handlers.
        Office.directoryInputField = Field("DirectoryNameInputField", dirDialog, 0f, 10f, 440f, 30f, Office.NewDirectoryNameEdited);
        Btn("DirectoryOkButton", dirDialog, "OK", Office.DirectoryNameChoosed, -80f, -55f);
        Btn("DirectoryCancelButton", dirDialog, "Cancel", Office.DirectoryNameCanceled, 80f, -55f);

        var fileDialog = Window("FileCreateDialog", MainWindow, "New document name", 500f, 180f);
        Office.fileCreateDialog = fileDialog;
        Office.fileCreateInputField = Field("FileNameInputField", fileDialog, 0f, 10f, 440f, 30f, Office.NewFileNameEdited);
        Btn("FileOkButton", fileDialog, "OK", Office.FileNameChoosed, -80f, -55f);
        Btn("FileCancelButton", fileDialog, "Cancel", Office.FileNameCanceled, 80f, -55f);

        var pdfDialog = Window("FileCreateForPdfDialog", MainWindow, "Name of the document for the PDF", 500f, 180f);
        Office.fileCreateForPDFDialog = pdfDialog;
        // This field is not stored on the office manager; it reaches it only through
        // NewFileNameEdited, which it shares with the new-document dialog, as it shares
        // FileNameCanceled.
        Field("PdfFileNameInputField", pdfDialog, 0f, 10f, 440f, 30f, Office.NewFileNameEdited);
        Btn("PdfFileOkButton", pdfDialog, "OK", Office.FileNameForPDFChoosed, -80f, -55f);
        Btn("PdfFileCancelButton", pdfDialog, "Cancel", Office.FileNameCanceled, 80f, -55f);

        var renameDialog = Window("FileRenameDialog", MainWindow, "New name of the document", 500f, 180f);
        Office.fileRenameDialog = renameDialog;
        // The RenameFileDialog on the dialog holds its field as folderNameInput, and OK calls
        // FileNameRenamed.
        RenameDialog = renameDialog.AddComponent<RenameFileDialog>();
        RenameDialog.folderNameInput = Field("RenameFileInputField", renameDialog, 0f, 10f, 440f, 30f, Office.NewFileNameEdited);
        Btn("RenameOkButton", renameDialog, "OK", Office.FileNameRenamed, -80f, -55f);
        Btn("RenameCancelButton", renameDialog, "Cancel", Office.FileNameCanceled, 80f, -55f);
    }

    DirInfoScrollItem MakeDirRowPrefab()
    {
        // Made without a parent and marked as a prefab. The directories manager keeps it as its
        // row template for dirContent.
        var row = Prefab(Ui("DirInfoScrollItem", null, 0f, 0f, 320f, 40f));
        var item = row.AddComponent<DirInfoScrollItem>();
        // The background image is also the button's target graphic. Show marks a row "(selected)"
        // when this image's colour equals the item's selectedColor.
        item.backgroundImage = Img(row, Color.white);
        var button = row.AddComponent<Button>();
        button.targetGraphic = item.backgroundImage;
        button.onClick.AddListener(item.DirButtonClicked);
        item.dirName = Tmp("DirName", row, "", -20f, 0f, 240f, 30f);
        item.removeButton = Btn("RemoveButton", row, "x", item.RemoveButtonClicked, 135f, 0f, 30f).gameObject;
        return item;
    }

    FileInfoScrollItem MakeFileRowPrefab()
    {
        var row = Prefab(Ui("FileInfoScrollItem", null, 0f, 0f, 760f, 40f));
        Img(row, Color.white);
        var item = row.AddComponent<FileInfoScrollItem>();
        var tick = Btn("TickButton", row, null, item.TickButtonClicked, -355f, 0f, 30f);
        // The tick mark is a "v" label inside the tick button, hidden at first. Show reads the
        // item's bIsTicked, not the mark.
        item.tickMark = Label("TickMark", tick.gameObject, "v", 0f, 0f, 30f, 30f).gameObject;
        item.tickMark.SetActive(false);
        item.fileName = Tmp("FileName", row, "", -200f, 0f, 260f);
        item.creationDate = Tmp("CreationDate", row, "", 20f, 0f, 170f);
        item.fileSize = Tmp("FileSize", row, "", 135f, 0f, 60f);
        Btn("EditButton", row, "Edit", item.EditButtonClicked, 200f, 0f, 60f);
        Btn("RenameButton", row, "Rename", item.RenameButtonClicked, 265f, 0f, 60f);
        Btn("CopyButton", row, "Copy", item.CopyButtonClicked, 320f, 0f, 45f);
        Btn("DeleteButton", row, "x", item.DeleteButtonClicked, 362f, 0f, 30f);
        return item;
    }

    FileInfoScrollItem MakeWatchRowPrefab()
    {
        // The same item type as the document rows, but a watch row has only a name, date, size and
        // delete button: no tick, edit, rename or copy.
        var row = Prefab(Ui("WatchFileInfoScrollItem", null, 0f, 0f, 560f, 40f));
        Img(row, Color.white);
        var item = row.AddComponent<FileInfoScrollItem>();
        item.fileName = Tmp("FileName", row, "", -150f, 0f, 240f);
        item.creationDate = Tmp("CreationDate", row, "", 75f, 0f, 170f);
        item.fileSize = Tmp("FileSize", row, "", 195f, 0f, 60f);
        Btn("DeleteButton", row, "x", item.DeleteButtonClicked, 260f, 0f, 30f);
        return item;
    }

    void BuildEditWindow(Camera mainCamera)
    {
        // Hidden until a document is opened (ShowWindow).
        EditWindow = Fill("EditWindow", Canvas);
        Img(EditWindow, new Color(0.85f, 0.85f, 0.85f, 1f));
        EditWindow.SetActive(false);

        // The menu bar: the editor menu's dropdowns, the views, saving and leaving.
        var menuBar = Ui("MenuBar", EditWindow, 0f, 515f, 1920f, 50f);
        EditorMenu = menuBar.AddComponent<EditorMenu>();
        var menu = EditorMenu;
        menu.officeManager = Office;
        menu.textManager = TextEditing;
        menu.imageImporterManager = Importer;
        menu.imagePreviewManager = Preview;
        menu.mainCamera = mainCamera;
        // Each handler receives an option index, with 0 the title. EditSwitch gets 1 for Cut, 2
        // for Copy, 3 for Paste and 4 for Erase, the same numbers the right mouse button menu
        // passes. The view dropdown has no title, so its 0 is Editor view.
        menu.fileDropdown = Drop("FileDropdown", menuBar, new[] { "File", "Back to documents", "Save", "Change name", "Delete" }, menu.FileSwitch, -880f, 0f);
        menu.editDropdown = Drop("EditDropdown", menuBar, new[] { "Edit", "Cut", "Copy", "Paste", "Erase" }, menu.EditSwitch, -735f, 0f);
        Drop("ViewDropdown", menuBar, new[] { "Editor view", "Watch view" }, menu.ViewSwitch, -590f, 0f);
        menu.insertDropdown = Drop("InsertDropdown", menuBar, new[] { "Insert", "Image", "Image from clipboard", "PDF", "PDF negative" }, menu.InsertSwitch, -445f, 0f);
        menu.helpDropdown = Drop("HelpDropdown", menuBar, new[] { "Help", "FAQ" }, menu.HelpSwitch, -300f, 0f);
        // The office manager receives this text for the open document's name.
        Office.fileNameTextMesh = Tmp("FileNameText", menuBar, "", 0f, 0f, 400f);
        var editorViewButton = Btn("EditorViewButton", menuBar, "Editor", menu.EditView, 300f, 0f, 90f);
        // The editor menu keeps the images of the two view buttons.
        menu.editorImage = editorViewButton.image;
        var watchViewButton = Btn("WatchViewButton", menuBar, "Watch", menu.WatchView, 395f, 0f, 90f);
        menu.watchImage = watchViewButton.image;
        // The save, save-to-watch and close buttons are stored with their images on the importer.
        // The save-to-watch button is also stored on the uploader, so both hold the same Button.
        var save = Btn("SaveButton", menuBar, "Save", Office.SaveEditingText, 560f, 0f, 100f);
        Importer.saveDocumentBtn = save;
        Importer.saveDocumentBtnImg = save.image;
        var saveToWatch = Btn("SaveToWatchEditButton", menuBar, "Save to watch", Office.SaveToWatch, 690f, 0f, 150f);
        Importer.saveToWatchBtn = saveToWatch;
        Importer.saveToWatchBtnImg = saveToWatch.image;
        Uploader.saveToWatchEditModeBtn = saveToWatch;
        Uploader.saveToWatchEditModeBtnImg = saveToWatch.image;
        var quit = Btn("QuitButton", menuBar, "Close", Office.ShowQuitPopup, 830f, 0f, 100f);
        Importer.quitBtn = quit;
        Importer.quitBtnImg = quit.image;

        BuildToolbar();
        BuildTextArea();
        BuildImageEditing();
        BuildEditDialogs();
    }

    void BuildToolbar()
    {
        var text = TextEditing;
        var toolbar = Ui("Toolbar", EditWindow, 0f, 465f, 1920f, 44f);
        Btn("BoldButton", toolbar, "B", text.BoldSelection, -900f, 0f, 40f);
        Btn("ItalicButton", toolbar, "I", text.ItalicSelection, -855f, 0f, 40f);
        Btn("UnderlineButton", toolbar, "U", text.UnderlineSelection, -810f, 0f, 40f);
        // Enum.GetNames orders the names by the enum's values, and that order gives the option
        // indices ChangeFont receives.
        Drop("FontDropdown", toolbar, Enum.GetNames(typeof(Fonts)), text.ChangeFont, -700f, 0f, 170f);
        text.dropdownFont = Drop("FontSizeDropdown", toolbar, FontSizes, text.FontSizeChanged, -560f, 0f, 100f);
        // SetValueWithoutNotify shows the default size without calling FontSizeChanged. With
        // TextFontSize 20 the index is 4, the position of "20" in FontSizes.
        text.dropdownFont.SetValueWithoutNotify(Array.IndexOf(FontSizes, ((int)TextFontSize).ToString()));
        // The text and mark buttons both call PickColor and are told apart by the string. Only the
        // text button's image is stored, as blackFontColor.
        var textColor = Btn("TextColorButton", toolbar, "A", () => TextEditing.PickColor("Text"), -480f, 0f, 40f);
        text.blackFontColor = textColor.image;
        Btn("MarkColorButton", toolbar, "Mark", () => TextEditing.PickColor("Mark"), -425f, 0f, 60f);
        // No listener yet: BackgroundColors.OpenPanel is added below, once that changer exists.
        var background = Btn("BackgroundColorButton", toolbar, "Background", null, -330f, 0f, 110f);
        Btn("AlignLeftButton", toolbar, "Left", text.JustifyLeft, -230f, 0f, 70f);
        Btn("AlignCenterButton", toolbar, "Center", text.JustifyCenter, -155f, 0f, 70f);
        Btn("AlignRightButton", toolbar, "Right", text.JustifyRight, -80f, 0f, 70f);
        Btn("AlignJustifiedButton", toolbar, "Justify", text.JustifyJustified, -5f, 0f, 70f);
        Btn("MarginButton", toolbar, "Indent", () => TextEditing.Margin(20), 70f, 0f, 70f);
        Btn("NoMarginButton", toolbar, "No indent", () => TextEditing.Margin(0), 150f, 0f, 80f);
        Btn("AddToContentsButton", toolbar, "Add to contents", () => Toc.RequestAddingToTableOfContents(false), 270f, 0f, 150f);
        Btn("InsertImage240Button", toolbar, "Image 240", Importer.ImportImageFromComputer240, 400f, 0f, 100f);

        // The colours: the text and mark panel with the colour picker, and the background panel.
        TextColors = Ui("TextColorChanger", EditWindow, -480f, 300f, 420f, 280f).AddComponent<ColorChanger>();
        // The text colour changer holds the colour panel on its left and the picker window on its
        // right, both hidden at first. The panel's buttons get no listener here.
        var panel = Window("ColorPanel", TextColors.gameObject, null, 230f, 280f, false, -95f, 0f);
        TextColors.colorPanel = panel;
        TextColors.colorButtons = ColorButtons(panel, "Color", null);
        var picker = Window("ColorPicker", TextColors.gameObject, "Any colour", 180f, 280f, false, 115f, 0f);
        ColorPicker = picker.AddComponent<ColorPicker>();
        // The picker's window tilts as the pointer moves over the screen.
        picker.AddComponent<TiltWindow>();
        TextColors.colorPicker = picker;
        // The hex field sits on a button inside the picker and is tied to the picker, as the
        // swatch's ColorImage is below.
        var hex = Btn("HexColorField", picker, "Use this colour", null, 0f, -100f, 160f);
        HexColorField = hex.gameObject.AddComponent<HexColorField>();
        HexColorField.colorPicker = ColorPicker;
        var swatch = Ui("PickedColor", picker, 0f, 20f, 120f, 120f);
        Img(swatch, Color.white);
        swatch.AddComponent<ColorImage>().picker = ColorPicker;
        // defaults is set by reflection. Clone gives each changer its own array, so changing one
        // leaves Scene.Colors and the other changer untouched.
        SetPrivate(TextColors, "defaults", Colors.Clone());
        text.colorChanger = TextColors;
        text.colorPicker = picker;
        text.colorPickerHex = HexColorField;

        BackgroundColors = Ui("BackgroundColorChanger", EditWindow, -330f, 300f, 230f, 280f).AddComponent<ColorChanger>();
        var bgPanel = Window("BackgroundColorPanel", BackgroundColors.gameObject, null, 230f, 280f);
        BackgroundColors.colorPanel = bgPanel;
        // handler(i) makes a separate action for each button, so button i calls SetBackgroundColor
        // with its own index.
        BackgroundColors.colorButtons = ColorButtons(bgPanel, "BackgroundColor", i => () => TextEditing.SetBackgroundColor(i));
        BackgroundColors.bgColorImage = background.image;
        SetPrivate(BackgroundColors, "defaults", Colors.Clone());
        background.onClick.AddListener(BackgroundColors.OpenPanel);
        text.bgColorChanger = BackgroundColors;
        text.backgroundColorImage = background.image;
        // The white and black background sprites are the ones made for colours 9 and 0, so they
        // match those Colors entries.
        text.backgroundWhiteSprite = BackgroundColors.colorButtons[9].image.sprite;
        text.backgroundBlackSprite = BackgroundColors.colorButtons[0].image.sprite;
    }

    static Button[] ColorButtons(GameObject panel, string prefix, Func<int, UnityAction> handler)
    {
        var buttons = new Button[Colors.Length];
        for (int i = 0; i < Colors.Length; i++)
        {
            // Five buttons to a row, 45 apart. Button 7 sits at x = -90 + 2 × 45 = 0 and y = 90 -
            // 1 × 45 = 45; button 20 starts a fifth row alone at x -90, y -90.
            float x = -90f + (i % 5) * 45f;
            float y = 90f - (i / 5) * 45f;
            // Only button 20 gets a label, "none". Every button's sprite and image colour are both
            // set to its Colors entry.
            buttons[i] = Btn(prefix + i, panel, i == 20 ? "none" : null, handler == null ? null : handler(i), x, y, 40f, 40f);
            buttons[i].image.sprite = MakeSprite(prefix + i, Colors[i]);
            buttons[i].image.color = Colors[i];
        }
        return buttons;
    }

    void BuildTextArea()
    {
        // The text being edited; the editor menu makes its view 800 (editor) or 240 (watch) wide.
        var area = Ui("EditArea", EditWindow, -100f, -60f, 1000f, 900f);
        var editView = Ui("EditView", area, 0f, 0f, 800f, 880f);
        EditorMenu.editView = editView;
        // The main field fills EditView, so its width follows whatever width the editor menu gives
        // the view.
        MainText = TmpInput("MainTextInputField", editView, 0f, 0f, 0f, 0f, TextFontSize, true);
        MainText.gameObject.AddComponent<RightMouseBlocker>();
        // Found by the path TmpInput builds.
        var placeholder = MainText.transform.Find("TextArea/Placeholder").GetComponent<TextMeshProUGUI>();
        placeholder.text = "Write the document here";
        // At x 410 the scrollbar sits just past the right edge of the 800-wide view, at 400.
        MainText.verticalScrollbar = Ui("Scrollbar", MainText.gameObject, 410f, 0f, 20f, 880f).AddComponent<Scrollbar>();
        // The text editing manager hears every change, select, deselect and end of edit. onSelect
        // also notifies the Spis manager, after the first listener.
        MainText.onValueChanged.AddListener(TextEditing.OnMainTextEditChanged);
        MainText.onSelect.AddListener(TextEditing.OnTextMainSelected);
        MainText.onSelect.AddListener(s => Spis.OnTextEditSelected());
        MainText.onDeselect.AddListener(TextEditing.OnTextMainDeSelected);
        MainText.onEndEdit.AddListener(s => TextEditing.OnEditEnd());
        TextEditing.mainTextInputField = MainText;
        Toc.MainInputField = MainText;
        // The contents manager receives both the placeholder's and the text component's
        // rectangles.
        Toc.MainTextPlaceholder = placeholder.rectTransform;
        Toc.MainTextConent = (RectTransform)MainText.textComponent.transform;

        // The rendered pages as the watch shows them (edit menu: device preview).
        var devicePreview = Ui("DevicePreview", area, 0f, 0f, 260f, 880f, false);
        // The device preview starts hidden in the same area as the edit view. The preview image is
        // one watch screen, 240 by 240.
        EditorMenu.devicePreview = devicePreview;
        List("PreviewScrollView", devicePreview, 0f, 0f, 260f, 880f, out GameObject previewContent);
        Preview.scrollViewContentRect = (RectTransform)previewContent.transform;
        Preview.previewImage = Ui("PreviewImage", previewContent, 0f, 0f, WatchScreenWidth, WatchScreenHeight).AddComponent<RawImage>();
        Preview.imageRenderer = Renderer;

        // The table of contents beside the text: the controls (child 0) and the quick add button.
        var tocPanel = Ui("TableOfContentsPanel", EditWindow, 520f, -60f, 200f, 880f);
        Toc.TableOfContentsDisplayPanel = tocPanel;
        EditorMenu.tableOfContentsPanel = tocPanel;
        // Created before the quick add button so that it takes child index 0.
        Ui("TocControls", tocPanel, 0f, 0f, 200f, 880f);
        Btn("TocQuickAdd", tocPanel, "+", () => Toc.RequestAddingToTableOfContents(true), -90f, 400f, 30f);
        Toc.TocControlPrefab = MakeTocControlPrefab();

        // One item per image in the text.
        var imageBar = Ui("ImageBar", EditWindow, 800f, -60f, 260f, 880f);
        ImageTextEditor.ImageBarParent = imageBar.transform;
        ImageTextEditor.ImageBarItemPrefab = MakeImageBarItemPrefab();

        // The old contents list and its add dialog.
        var spisList = List("SpisList", EditWindow, 800f, 300f, 260f, 200f, out GameObject spisContent);
        // Hidden at first. Its content and add dialog go to the Spis manager.
        spisList.SetActive(false);
        Spis.scrollListParentContent = spisContent;
        var spisDialog = Window("SpisAddDialog", EditWindow, "Contents entry name", 500f, 160f);
        Spis.spisAddDialog = spisDialog;
        Spis.spidAddDialogInputField = Field("SpisNameInputField", spisDialog, 0f, 10f, 440f, 30f, Spis.OnSpisItemNameChanged);
        Btn("SpisCancelButton", spisDialog, "Cancel", Spis.AddingToSpisCanceled, 0f, -50f);
        // A blank 64 by 64 texture, handed to the Spis manager.
        Spis.spisMarkTexture = new Texture2D(64, 64);
    }

    GameObject MakeTocControlPrefab()
    {
        var control = Prefab(Ui("TocControl", null, 0f, 0f, 180f, 30f));
        // Both buttons call handlers on this prefab's ToCControlData.
        var data = control.AddComponent<ToCControlData>();
        Img(Ui("TocCotrolBackgroundImage", control, 0f, 0f, 180f, 30f), new Color(1f, 0.9f, 0.9f, 1f));
        Tmp("Caption", control, "", -20f, 0f, 130f, 30f, 14f);
        Btn("EditButton", control, "e", data.EditButtonClicked, 60f, 0f, 25f, 25f);
        Btn("DeleteButton", control, "x", data.DeleteButtonClicked, 85f, 0f, 25f, 25f);
        return control;
    }

    GameObject MakeImageBarItemPrefab()
    {
        var item = Prefab(Ui("ImageBarItem", null, 0f, 0f, 240f, 40f));
        Img(item, Color.white);
        // Move and Delete call the item's ImageBarItemController.
        var controller = item.AddComponent<ImageBarItemController>();
        Btn("MoveImageButton", item, "Move", controller.MoveImage, -50f, 0f, 90f);
        Btn("DeleteImageButton", item, "Delete", controller.DeleteImage, 50f, 0f, 90f);
        return item;
    }

    GameObject MakeEditImageButtonsPrefab()
    {
        var go = Prefab(Ui("EditImageButtons", null, 0f, 0f, 90f, 40f));
        var buttons = go.AddComponent<AlrerixEditImageButtons>();
        // Four flat-colour sprites, one for each button state. The edit button starts with the
        // move sprite and the delete button with the delete sprite.
        buttons.deleteItemImg = MakeSprite("DeleteImage", Color.red);
        buttons.moveItemImg = MakeSprite("MoveImage", Color.green);
        buttons.cancelMoveItemImg = MakeSprite("CancelMove", Color.gray);
        buttons.approveItemPosImg = MakeSprite("ApprovePosition", Color.yellow);
        buttons.editImageButton = Btn("EditImageButton", go, "Move", buttons.OnApproveButtonClicked, -22f, 0f, 40f, 40f);
        buttons.editImageButton.image.sprite = buttons.moveItemImg;
        buttons.deleteImageButton = Btn("DeleteImageButton", go, "x", buttons.OnCancelDeleteButtonCliecked, 22f, 0f, 40f, 40f);
        buttons.deleteImageButton.image.sprite = buttons.deleteItemImg;
        return go;
    }

    void BuildImageEditing()
    {
        var importer = Importer;
        // Choosing the part of a picture: the picture, the selection on it and the zoom.
        var selecting = Ui("ImagePartSelecting", EditWindow, -100f, -60f, 1000f, 900f);
        importer.imagePartSelectingParent = selecting;
        selecting.AddComponent<ImageModesDisabler>().editorMenu = EditorMenu;
        var black = Fill("BlackBackground", selecting);
        Img(black, new Color(0f, 0f, 0f, 0.8f));
        importer.blackBackground = black;
        var scroll = Ui("ImageScrollView", selecting, 0f, 20f, 960f, 800f);
        importer.scrollView = scroll;
        var viewport = Fill("Viewport", scroll);
        var content = Ui("LoadedImageContent", viewport, 0f, 0f, 100f, 100f);
        importer.loadedImageContent = (RectTransform)content.transform;
        // The loaded image and the selection rectangle share one content rect, so the selection is
        // placed in the image's coordinates and moves with it.
        importer.imageSelectionRangePreviewRectParent = (RectTransform)content.transform;
        importer.loadedImageFromPC = Fill("LoadedImage", content).AddComponent<RawImage>();
        var range = Ui("SelectionRange", content, 0f, 0f, 0f, 0f);
        Img(range, new Color(1f, 1f, 0f, 0.3f));
        importer.imageSelectionRangePreviewRect = (RectTransform)range.transform;
        importer.loadedImageZoomSlider = Slide("ZoomSlider", selecting, 0f, -420f, 600f);
        importer.textInfoImageNormal = Tmp("ImageInfoNormal", selecting, "Choose the part of the picture for the document", 0f, 430f, 900f).gameObject;
        importer.textInfoImage240 = Tmp("ImageInfo240", selecting, "Choose a part 240 wide", 0f, 400f, 900f).gameObject;
        importer.textInfoImageClipboard = Tmp("ImageInfoClipboard", selecting, "The picture from the clipboard", 0f, 370f, 900f).gameObject;
        // The chosen part's preview sits in the right column, with the image bar and the contents
        // list.
        importer.choosedPartImagePreview = Ui("ChoosedPartPreview", EditWindow, 800f, 300f, 240f, 100f).AddComponent<RawImage>();

        // The crop and scale toolbars share one place, and both start hidden.
        var crop = Ui("TopToolbarCrop", EditWindow, 0f, 420f, 600f, 40f, false);
        importer.topTolbarCrop = crop;
        Btn("CropButton", crop, "Crop", importer.CroppSelected, -130f, 0f);
        Btn("CancelCropButton", crop, "Cancel", importer.CancelImageSelecting, 0f, 0f);
        var scale = Ui("TopToolbarScale", EditWindow, 0f, 420f, 600f, 40f, false);
        importer.topTolbarScale = scale;
        Btn("AcceptImageButton", scale, "Put into the text", importer.ImageSelectedRangeAccepted, -130f, 0f, 160f);
        Btn("CancelImageButton", scale, "Cancel", importer.CancelImageSelecting, 30f, 0f);
        // The info icon starts hidden. ToggleInfo belongs to the importer, which also holds both
        // info popups.
        importer.infoIcon = Btn("InfoIcon", EditWindow, "i", importer.ToggleInfo, 330f, 420f, 30f).gameObject;
        importer.infoIcon.SetActive(false);
        var infoCrop = Window("InfoPopupCrop", EditWindow, null, 400f, 120f, false, 330f, 340f);
        Tmp("InfoText", infoCrop, "Choose the part of the picture, then press Crop.", 0f, 0f, 380f, 100f);
        importer.infoPopupCrop = infoCrop;
        var infoScale = Window("InfoPopupScale", EditWindow, null, 400f, 120f, false, 330f, 340f);
        Tmp("InfoText", infoScale, "Zoom the picture with the slider, then put it into the text.", 0f, 0f, 380f, 100f);
        importer.infoPopupScale = infoScale;
        importer.imageCropper = ImageCropper;
        importer.ImageTextEditor = ImageTextEditor;
        importer.imagesIntoFinalManager = ImagesIntoFinal;

        // The PDF windows.
        var options = Window("PdfOptionsWindow", EditWindow, "Import the PDF", 420f, 250f);
        PdfOptions = options.AddComponent<PdfOptionsWindow>();
        PdfOptions.AlrerixTextImageImporter = importer;
        // The buttons call PdfOptionsWindow, which reaches the importer through its
        // AlrerixTextImageImporter field. Cancel only hides the window.
        Btn("PdfImagesButton", options, "Pages as pictures", PdfOptions.ImagesButtonClicked, 0f, 55f, 240f);
        Btn("PdfTextButton", options, "Pages as text", PdfOptions.TextButtonClicked, 0f, 15f, 240f);
        Btn("PdfOnePageButton", options, "One page to crop", PdfOptions.OnePageButtonClicked, 0f, -25f, 240f);
        Btn("PdfOptionsCancelButton", options, "Cancel", () => options.SetActive(false), 0f, -80f);
        importer.PdfChooseImportWindow = options;

        var pages = Window("PdfPagesChooseWindow", EditWindow, "Pages to import (e.g. 1 - 3, 5)", 420f, 180f);
        PdfPages = pages.AddComponent<PdfPagesChooseWindow>();
        // A legacy InputField read by PdfPagesChooseWindow; the title shows the expected form of
        // the pages.
        PdfPages.pagesInputField = Field("PdfPagesInputField", pages, 0f, 10f, 360f);
        Btn("PdfPagesOkButton", pages, "OK", PdfPages.OkClicked, -80f, -55f);
        Btn("PdfPagesCancelButton", pages, "Cancel", PdfPages.CancelClicked, 80f, -55f);
        importer.PdfAddImageWindowEdit = pages;

        var onePage = Window("PdfOnePageChooseWindow", EditWindow, "Page to import", 420f, 180f);
        PdfOnePage = onePage.AddComponent<PdfOnePageChooseWindow>();
        PdfOnePage.pageInputField = Field("PdfPageInputField", onePage, 0f, 10f, 360f);
        Btn("PdfPageOkButton", onePage, "OK", PdfOnePage.OkClicked, -80f, -55f);
        Btn("PdfPageCancelButton", onePage, "Cancel", PdfOnePage.CancelClicked, 80f, -55f);
        importer.PdfChooseOnePageWindow = onePage;

        // Placing the parts into the text.
        ImagesIntoFinal.editorMenu = EditorMenu;
        ImagesIntoFinal.imagePreviewManager = Preview;
        ImagesIntoFinal.imageImporter = importer;
        ImagesIntoFinal.ImageTextEditor = ImageTextEditor;
        // The images-into-final manager receives the edit-image buttons prefab and the bar that
        // holds them.
        ImagesIntoFinal.editImageButtonsPrefab = MakeEditImageButtonsPrefab();
        ImagesIntoFinal.editImageButtonsParent = Ui("ImageButtonsBar", EditWindow, 800f, 150f, 260f, 100f).transform;
    }

    void BuildEditDialogs()
    {
        var toc = Toc;
        var add = Window("AddToTableOfContentsWindow", EditWindow, "Contents entry", 500f, 180f);
        toc.AddToTableOfContentsWindow = add;
        // The caption fields are not stored; the contents manager receives only the windows.
        Field("TocCaptionInputField", add, 0f, 10f, 440f);
        Btn("TocAddOkButton", add, "OK", toc.AcceptAddToTableOfContents, -80f, -55f);
        Btn("TocAddCancelButton", add, "Cancel", toc.CancelAddingToTableOfContents, 80f, -55f);

        var max = Window("MaximumTocEntriesReachedWindow", EditWindow, "The contents are full", 500f, 150f);
        toc.MaximumTocEntriesReachedWindow = max;
        // OK only hides the window.
        Btn("TocMaximumOkButton", max, "OK", () => max.SetActive(false), 0f, -40f);

        var edit = Window("EditTableOfContentsWindow", EditWindow, "Change the contents entry", 500f, 180f);
        toc.EditTableOfContentsWindow = edit;
        Field("TocEditCaptionInputField", edit, 0f, 10f, 440f);
        Btn("TocEditOkButton", edit, "OK", toc.AcceptEditTableOfContents, -80f, -55f);
        Btn("TocEditCancelButton", edit, "Cancel", toc.CancelEditingTableOfContents, 80f, -55f);

        var quitPopup = Window("QuitPopup", EditWindow, "Save the changes?", 500f, 150f);
        Office.quitPopup = quitPopup;
        Btn("QuitSaveButton", quitPopup, "Save", Office.QuitAndSave, -150f, -40f);
        Btn("QuitNoSaveButton", quitPopup, "Don't save", Office.Quit, 0f, -40f);
        // Cancel only hides the popup. Save and Don't save go to the office manager.
        Btn("QuitCancelButton", quitPopup, "Cancel", () => quitPopup.SetActive(false), 150f, -40f);

        var rename = Window("FileRenameEditorDialog", EditWindow, "New name of the document", 500f, 180f);
        Office.fileRenameEditorDialog = rename;
        // The office manager and the editor menu both hold this dialog, which uses the editor
        // variants of the rename and cancel handlers.
        EditorMenu.changeNamePopup = rename;
        RenameEditorDialog = rename.AddComponent<RenameFileDialog>();
        RenameEditorDialog.folderNameInput = Field("RenameEditorFileNameInputField", rename, 0f, 10f, 440f, 30f, Office.NewFileNameEdited);
        Btn("RenameEditorOkButton", rename, "OK", Office.FileNameRenamedEditor, -80f, -55f);
        Btn("RenameEditorCancelButton", rename, "Cancel", Office.FileNameCanceledEditor, 80f, -55f);

        // The right mouse button's menu over the text.
        var rightMenu = Window("RightMouseButtonMenu", EditWindow, null, 140f, 170f);
        EditorMenu.rightMouseButtonMenu = rightMenu;
        string[] edits = { "Cut", "Copy", "Paste", "Erase" };
        for (int i = 0; i < edits.Length; i++)
        {
            // position is a fresh variable on each pass, while a lambda capturing i would see its
            // final value, 4, on every button. Cut gets 1, Copy 2, Paste 3 and Erase 4, matching
            // the edit dropdown, at y 60, 25, -10 and -45.
            int position = i + 1;
            Btn(edits[i] + "MenuButton", rightMenu, edits[i], () => { EditorMenu.EditSwitch(position); EditorMenu.HideMenu(); }, 0f, 60f - i * 35f);
        }
        // Close only hides the menu.
        Btn("CloseMenuButton", rightMenu, "Close", EditorMenu.HideMenu, 0f, -75f);
    }

    void BuildRenderCanvas()
    {
        // The document as the watch shows it, one page at a time, rendered into the render texture.
        var renderCanvas = Ui("RenderCanvas", null, 0f, 0f, WatchScreenWidth, WatchScreenHeight);
        // A separate root at world x -1000, left of the 0 to 1920 span the canvas covers, so the
        // page being rendered stays off the screen.
        renderCanvas.transform.position = new Vector3(-1000f, 540f, 0f);
        RenderText = TmpInput("RenderTextInputField", renderCanvas, 0f, 0f, WatchScreenWidth, WatchScreenHeight, TextFontSize);
        ((TextMeshProUGUI)RenderText.textComponent).overflowMode = TextOverflowModes.Page;
        // Page overflow lays the text out one page at a time, each page the watch screen's height.
        RenderText.onValueChanged.AddListener(TextEditing.OnPreviewTextEditChanged);
        RenderText.onSelect.AddListener(TextEditing.OnTextPreviewSelected);
        RenderText.onDeselect.AddListener(TextEditing.OnTextPreviewDeSelected);
        TextEditing.renderTextInputField = RenderText;
        Toc.RenderedInputField = RenderText;
        // The renderer reads the TMP text component directly and receives a render texture of 240
        // by 240 with a 24-bit depth buffer.
        Renderer.textMeshProText = (TextMeshProUGUI)RenderText.textComponent;
        RenderTexture = new RenderTexture(WatchScreenWidth, WatchScreenHeight, 24);
        RenderTexture.name = "WatchScreen";
        Renderer.renderTexture = RenderTexture;
    }

    void BuildOverlays()
    {
        var dialogsRoot = new GameObject("Dialogs");
        Dialogs = dialogsRoot.AddComponent<AlrerixDialogs>();
        // The dialogs canvas sits at 960, 540 under a plain root object. Window makes each dialog
        // on it hidden at first.
        var dialogsCanvas = Ui("DialogsCanvas", dialogsRoot, 960f, 540f, 1920f, 1080f);
        Dialogs.dialogsCanvas = dialogsCanvas;
        var info = Window("WatchInfoDialog", dialogsCanvas, "The watch", 500f, 200f);
        Tmp("InfoText", info, "Connect the watch with its cable; it shows up as a drive holding config.dkb.", 0f, 0f, 460f, 80f);
        // The OK buttons of the info dialog and the debug dialog both call HideDialog.
        Btn("WatchInfoOkButton", info, "OK", Dialogs.HideDialog, 0f, -70f);
        Dialogs.watchInfoDialog = info;
        var waiting = Window("WaitingForWatchDialog", dialogsCanvas, "Waiting for the watch...", 500f, 150f);
        Btn("WaitingCancelButton", waiting, "Cancel", Dialogs.CancelWaitingForWatch, 0f, -40f);
        Dialogs.waitingForWatchDialog = waiting;
        var debug = Window("DebugInfoDialog", dialogsCanvas, "Information", 500f, 200f);
        Dialogs.debugWorkingInfoText = Tmp("DebugInfoText", debug, "", 0f, 0f, 460f, 80f);
        Btn("DebugInfoOkButton", debug, "OK", Dialogs.HideDialog, 0f, -70f);
        Dialogs.debugWorkingInfoDialog = debug;

        var progressRoot = new GameObject("ProgressBar");
        ProgressBar = progressRoot.AddComponent<AlrerixProgressBar>();
        // Unlike the dialogs, the progress window is made active. The progress bar holds the
        // object itself.
        var progress = Window("ProgressBarWindow", progressRoot, null, 500f, 120f, true);
        progress.transform.position = new Vector3(960f, 540f, 0f);
        ProgressBar.uiProgressObj = progress;
        ProgressBar.progressSlider = Slide("ProgressSlider", progress, 0f, -20f, 440f);
        ProgressBar.textGeneratingImages = Tmp("GeneratingImagesText", progress, "Making the watch pages...", 0f, 25f, 440f);
        // Both texts sit at the same place, y 25.
        ProgressBar.textUploadingToWatch = Tmp("UploadingToWatchText", progress, "Sending to the watch...", 0f, 25f, 440f);

        // A hidden root holding a text and an AnimScale spinner; the renderer holds it as its
        // please-wait canvas.
        var wait = Ui("PleaseWaitCanvas", null, 0f, 0f, 1920f, 1080f, false);
        wait.transform.position = new Vector3(960f, 540f, 0f);
        Tmp("PleaseWaitText", wait, "Please wait...", 0f, 0f, 300f);
        Ui("Spinner", wait, 0f, -60f, 60f, 60f).AddComponent<AnimScale>();
        Renderer.pleaseWaitCanvas = wait;

        var updater = Updater;
        // The updater canvas starts active at the screen centre. Its new-version panel and its
        // progress panel share one position.
        var canvas = Window("WatchUpdaterCanvas", null, "Watch update", 700f, 500f, true);
        canvas.transform.position = new Vector3(960f, 540f, 0f);
        updater.mainWatchUpdaterCanvas = canvas;
        updater.watchVersionText = Tmp("WatchVersionText", canvas, "", 0f, 200f, 600f);
        var newVersion = Ui("NewVersionInfo", canvas, 0f, -20f, 680f, 400f);
        updater.newVersionInfoGameobject = newVersion;
        Tmp("NewVersionText", newVersion, "A new watch version is ready:", 0f, 170f, 600f);
        updater.watchUpdaterChangelog = TmpInput("ChangelogInputField", newVersion, 0f, 20f, 600f, 260f, 16f);
        Btn("UpdateWatchButton", newVersion, "Update", updater.StartUpdateWatch, -80f, -170f);
        Btn("CancelUpdateButton", newVersion, "Not now", updater.CancelWatchUpdating, 80f, -170f);
        var progressPanel = Ui("WatchUpdaterProgress", canvas, 0f, -20f, 680f, 400f);
        updater.watchUpdaterProgress = progressPanel;
        updater.watchUpdatingProgress = Slide("UpdatingProgressSlider", progressPanel, 0f, 100f, 600f);
        updater.watchCurrentlyUpdatingInfo = Tmp("CurrentlyUpdatingInfo", progressPanel, "", 0f, 50f, 600f);
        updater.watchUpdateSuccessInfo = Tmp("UpdateSuccessInfo", progressPanel, "The watch is up to date.", 0f, 20f, 600f);
        updater.watchUpdateErrorInfo = Tmp("UpdateErrorInfo", progressPanel, "The update failed.", 0f, -10f, 600f);
        updater.detachWatchInfo = Tmp("DetachWatchInfo", progressPanel, "Disconnect the watch now.", 0f, -40f, 600f);
        updater.watchUpdateErrorInfoDebug = Tmp("UpdateErrorInfoDebug", progressPanel, "", 0f, -70f, 600f, 30f, 12f);
        // The progress panel's Cancel and the new-version panel's Not now both call
        // CancelWatchUpdating.
        updater.cancelWatchUpdateButton = Btn("CancelWatchUpdateButton", progressPanel, "Cancel", updater.CancelWatchUpdating, 0f, -150f).gameObject;
    }

    void WireManagers()
    {
        // Runs after every builder, so every object assigned here already exists. The renderer
        // receives Importer under two field names.
        var office = Office;
        office.textEditManager = TextEditing;
        office.ImageTextEditor = ImageTextEditor;
        office.tocManager = Toc;
        office.dravImageRenderer = Renderer;
        office.directoriesManager = Directories;
        office.alrerixWatchUploader = Uploader;
        office.alrerixImageMnagaer = Importer;
        office.filesManager = Files;
        office.editWindowParent = EditWindow;
        office.mainWindowParent = MainWindow;
        office.watchBrowser = Browser;

        // The other managers are given the office manager to call back into it.
        TextEditing.spisTresciManager = Spis;
        TextEditing.officeManager = office;
        TextEditing.ImageTextEditor = ImageTextEditor;

        ImageTextEditor.TextEditingManager = TextEditing;
        ImageTextEditor.ImageImporter = Importer;
        ImageTextEditor.ImagesIntoFinalManager = ImagesIntoFinal;

        Spis.dravOfficeManager = office;
        Directories.dravOfficeManager = office;
        Files.dravOfficeManager = office;

        Renderer.dravProgressBar = ProgressBar;
        Renderer.dravManager = office;
        Renderer.imageImporter = Importer;
        Renderer.alrerixImageImporter = Importer;
        Renderer.imageFinalManager = ImagesIntoFinal;

        Uploader.alrerixProgressBar = ProgressBar;
        Uploader.alrerixDialogs = Dialogs;
        Uploader.officeManager = office;
        Browser.watchUploader = Uploader;
        Browser.dravOfficeManager = office;
        Updater.watchUploader = Uploader;
    }
}
