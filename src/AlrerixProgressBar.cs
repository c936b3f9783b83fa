/*
 * Shows a slider progress bar labelled either for image generation or for watch upload, hidden on
 * start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixProgressBar : MonoBehaviour
{

    public GameObject uiProgressObj;
    public Slider progressSlider;
    public TextMeshProUGUI textGeneratingImages;
    public TextMeshProUGUI textUploadingToWatch;

    // Use this for initialization
    void Start()
    {
        HideProgressBar();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Only one of the two labels is shown, chosen by the flag, and the slider restarts at 0.
    /// </summary>
    public void ShowProgressBar(bool bIsGenImagesProgress)
    {
        uiProgressObj.gameObject.active = true;
        textGeneratingImages.gameObject.active = false;
        textUploadingToWatch.gameObject.active = false;
        if (bIsGenImagesProgress)
        {
            textGeneratingImages.gameObject.active = true;
        }
        else
        {
            textUploadingToWatch.gameObject.active = true;
        }
        progressSlider.value = 0.0f;
    }

    /// <summary>
    /// The value is set as given; its valid range comes from the slider's min and max.
    /// </summary>
    public void SetProgress(float fProgress)
    {
        progressSlider.value = fProgress;
    }

    public void HideProgressBar()
    {
        uiProgressObj.gameObject.active = false;
    }
}
