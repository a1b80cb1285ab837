/*
 * Serializable set of a window's ids, URL, title, position and scale arrays, and content
 * resolution, kept as plain public fields.
 */
using System;


[System.Serializable]
public class WindowSettings
{
    public string portalWorkspaceId;

    public string workspaceId;

    public string appId;

    public string guid;

    public string propertyId;

    public string url;

    public string title;

    public float[] position;

    public float[] portalWorkspacePosition;

    public float[] scale;

    public int[] contentResolution;
}
