using UnityEngine.InputSystem;

/// <summary>
/// The input actions the camera reads: Player.MouseWheel is the mouse wheel's scroll.
/// </summary>
public class PlayerInputAction
{
    public PlayerActions Player = new PlayerActions();

    public void Enable()
    {
        Player.MouseWheel.Enable();
    }

    public void Disable()
    {
        Player.MouseWheel.Disable();
    }

    public class PlayerActions
    {
        public InputAction MouseWheel = new InputAction("MouseWheel", binding: "<Mouse>/scroll");
    }
}
