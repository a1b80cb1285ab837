/*
 * Only holds references that link the home bar to the game manager and to its settings, theme,
 * portal and manager panels.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HomebarController : MonoBehaviour
{
    public SensitivityController sensitivityController;
    public GameManager gameManager;
    public ThemesController themesController;
    public ButtonPortalEntity buttonPortalEntity;
    public HZController hzController;
}
