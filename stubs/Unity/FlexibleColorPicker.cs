// Stand-in for the colour picker package: a colour, its starting value and the event raised on a pick.
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color startingColor = Color.white;
    public Color color = Color.white;
    public UnityEvent<Color> onColorChange = new UnityEvent<Color>();

    /// <summary>Picks a colour as the Player does: sets it and raises onColorChange.</summary>
    public void Pick(Color picked)
    {
        color = picked;
        onColorChange.Invoke(picked);
    }
}
