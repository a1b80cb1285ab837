/*
 * Reports whether any corner of a RectTransform lands on screen. Corners behind the camera are
 * skipped, and the first corner with viewport x and y both between 0 and 1 returns true.
 */
using UnityEngine;

public static class UIVisibilityUtility
{
    public static bool IsVisibleToCamera(RectTransform rect, Camera cam)
    {
        Vector3[] corners = new Vector3[4];
        rect.GetWorldCorners(corners);

        foreach (var corner in corners)
        {
            Vector3 viewport = cam.WorldToViewportPoint(corner);
            if (viewport.z < 0)
            {
                continue;
            }
            
            if (viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1)
            {
                return true;
            }
        }

        return false;
    }
}
