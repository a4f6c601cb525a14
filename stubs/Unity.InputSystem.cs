// A plain stand-in for Unity's Input System (Unity.InputSystem): a keyboard whose keys the host sets
// each frame.
namespace UnityEngine.InputSystem;

public sealed class Keyboard
{
    /// <summary>The keyboard in use, or null when there is none; set by the host.</summary>
    public static Keyboard current { get; set; }

    public KeyControl leftCtrlKey { get; } = new();
    public KeyControl rightCtrlKey { get; } = new();
    public KeyControl bKey { get; } = new();
}

/// <summary>One key: held, and pressed down in this frame.</summary>
public sealed class KeyControl
{
    public bool isPressed { get; set; }
    public bool wasPressedThisFrame { get; set; }
}
