/// <summary>
/// Window kinds; the names are what a saved window's "window_type" holds.
/// </summary>
public enum WindowType
{
    App,
    Portal,
    Browser
}

public enum InputState
{
    Mouse,
    Trackpad
}

public enum ZoomState
{
    ZoomIdle,
    ZoomIn,
    ZoomOut
}

public enum ControlWindowState
{
    Default,
    Hovered,
    Selected
}

/// <summary>
/// The header's control buttons, in their order in the hierarchy; each button is named after its value.
/// </summary>
public enum ActionButton
{
    Minimize,
    Navigation,
    FullScreen,
    Close
}

/// <summary>
/// The number is the cursor image shown over that border; 0 is the default cursor.
/// </summary>
public enum Border
{
    None,
    Left,
    Right,
    Top,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

/// <summary>
/// The skybox colour a theme swatch sets: "_GroundColor", "_HorizonColor" or "_SkyColor".
/// </summary>
public enum CategoryPicker
{
    Ground,
    Horizon,
    Sky
}

public enum AppInstallationStates
{
    Downloading,
    InitializingPortfolio,
    InitializingWindow,
    Ready
}
