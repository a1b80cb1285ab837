/*
 * Projects the cursor onto the plane z = zValue and returns the hit point, or Vector3.zero when
 * the ray misses the plane.
 */
using UnityEngine;

public class WindowHelper : MonoBehaviour
{
    public static Vector3 GetMouseWorldOnPlane(float zValue, Camera mainCamera)
    {
        Plane plane = new Plane(Vector3.forward, new Vector3(0, 0, zValue));
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

        if (plane.Raycast(ray, out float d))
        {
            return ray.GetPoint(d);
        }

        return Vector3.zero;
    }
}
