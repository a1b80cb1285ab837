/*
 * Holds references for a window header and, on Start, fetches its HeaderUi and caps how many
 * characters the title fields show.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeaderEntity : MonoBehaviour
{
    public HeaderUi headerUi;
    public TMP_InputField title;
    public ControlWindow controlWindowUi;
    public Image headerImage;
    public TextMeshProUGUI browserTitle;
    public Image browserIcon;

    // Start is called before the first frame update
    public void Start()
    {
        headerUi = GetComponent<HeaderUi>();

        // browserTitle is optional; when it is set, it shows at most 29 characters.
        if(browserTitle != null) {
            browserTitle.maxVisibleCharacters = 29;
        }

        title.textComponent.maxVisibleCharacters = 120;
    }
}
