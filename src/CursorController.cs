using UnityEngine;

/// <summary>
/// Shows one of the cursor images: 0 is the default, 1 to 8 the borders (see Border) and 9 dragging.
/// </summary>
public class CursorController : MonoBehaviour
{
    public Texture2D[] cursorTextures;
    public bool isDefaultCursor = true;

    public void SetCursorImage(int index)
    {
        isDefaultCursor = index == 0;
        Cursor.SetCursor(cursorTextures[index], Vector2.zero, CursorMode.Auto);
    }
}
