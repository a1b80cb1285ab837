using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Image fill;

    /// <summary>
    /// Fills the bar to the percentage, 0 to 100.
    /// </summary>
    public void SetProgress(float progress)
    {
        fill.fillAmount = progress / 100f;
    }
}
