/*
 * Holds references to a category panel and its page panels, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialPanelController : MonoBehaviour
{
    public CategoryPanelController categoryPanelController;
    public PagePanelController[] pagePanelController;
}
