/*
 * Switches between a colour panel and a colour picker and maps button indexes to default colours
 * or button sprites. Any UI reference that is null is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour
{
    [SerializeField] private Color[] defaults;

    public Button[] colorButtons;
    public GameObject colorPicker;
    public GameObject colorPanel;
    public Image bgColorImage;

    public void OpenPicker()
    {
        if (colorPanel != null)
        {
            colorPanel.SetActive(false);
        }


        if (colorPicker != null)
        {
            colorPicker.SetActive(true);
        }
    }

    public void OpenPanel()
    {
        

        // Acts as a toggle. If the panel is not active in the hierarchy, it shows the panel and
        // hides the picker; otherwise it hides the panel.
        if(colorPanel != null && !colorPanel.activeInHierarchy)
        {
            if (colorPanel != null)
            {
                colorPanel.SetActive(true);
            }

            if (colorPicker != null)
            {
                colorPicker.SetActive(false);
            }
            
        }

        else if (colorPanel != null && colorPanel.activeInHierarchy)
        {
            colorPanel.SetActive(false);
        }
    }

    public Color GetColor(int index)
    {
        // There is no bounds check, so an index outside defaults throws.
        return defaults[index];
    }

    public void Close()
    {
        if (colorPanel != null)
        {
            colorPanel.SetActive(false);
        }

        if (colorPicker != null)
        {
            colorPicker.SetActive(false);
        }
    }

    public void SetBGIcon(int color)
    {
        
        if (bgColorImage != null)
        {
            // The color argument is an index into colorButtons, not a colour value. The sprite is
            // copied from that button's Image.
            bgColorImage.sprite = colorButtons[color].GetComponent<Image>().sprite;
            bgColorImage.preserveAspect = true;
        }
    }
}
