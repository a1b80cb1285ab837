/*
 * Highlights one category button by swapping its sprite, then after 100 ms has the matching page
 * panel, taken from the parent's TutorialPanelController, reselect its last chosen button.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class CategoryPanelController : MonoBehaviour
{
    public Sprite[] buttonStatus;
    public Button[] categoryButtons;
    private TutorialPanelController tutorialPanelController;

    private void Awake() {
        tutorialPanelController = transform.parent.GetComponent<TutorialPanelController>();
    }

    /// <summary>
    /// buttonStatus[0] is the normal sprite and buttonStatus[1] the selected one; buttonIndex must
    /// be valid for both categoryButtons and the page panel list.
    /// </summary>
    public void SetButtonStatus(int buttonIndex) {
        for (var i = 0; i < categoryButtons.Length; i++) {
            categoryButtons[i].image.sprite = buttonStatus[0];
        }
        categoryButtons[buttonIndex].image.sprite = buttonStatus[1];

        PagePanelStatus(buttonIndex);
    }

    public async void PagePanelStatus(int buttonIndex)
    {
        await Task.Delay(100);
        var panel = tutorialPanelController.pagePanelController[buttonIndex];
        panel.SetButtonStatus(panel.lastButtonIndex);
    }
}
