/*
 * Shows and hides a small set of dialogs that share one canvas. Each Show method except the debug
 * one first hides every dialog, so only one is visible at a time. Hiding the canvas closes them
 * all. Cancelling the watch wait closes everything and then notifies whoever subscribed to
 * OnDialogCanceled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixDialogs : MonoBehaviour
{
    public delegate void WaitingForWatchCanceled();

    public GameObject dialogsCanvas;
    public GameObject watchInfoDialog;
    public GameObject waitingForWatchDialog;
    public GameObject debugWorkingInfoDialog;
    public TextMeshProUGUI debugWorkingInfoText;

    public WaitingForWatchCanceled OnDialogCanceled;


    void Start()
    {
        HideDialog();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ShowWatchInfoDialog()
    {
        HideAllDialogs();

        dialogsCanvas.active = true;
        watchInfoDialog.active = true;
    }

    public void ShowWaitingForWatchDialog()
    {
        HideAllDialogs();

        dialogsCanvas.active = true;
        waitingForWatchDialog.active = true;
    }

    /// <summary>
    /// Other dialogs are not hidden first, so the debug text can appear over an open dialog. The
    /// text is also sent to the Unity log.
    /// </summary>
    public void ShowDebugInfoDialog(string strText)
    {
        Debug.Log(strText);

        dialogsCanvas.active = true;
        debugWorkingInfoDialog.active = true;
        debugWorkingInfoText.text = strText;
    }

    public void HideDialog()
    {
        HideAllDialogs();
        dialogsCanvas.active = false;
    }

    public void CancelWaitingForWatch()
    {
        HideDialog();
        if (OnDialogCanceled != null)
            OnDialogCanceled.Invoke();
    }

    public void HideAllDialogs()
    {
        watchInfoDialog.active = false;
        waitingForWatchDialog.active = false;
        debugWorkingInfoDialog.active = false;
    }
}
