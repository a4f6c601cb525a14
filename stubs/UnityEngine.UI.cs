// A plain stand-in for Unity's UI package (UnityEngine.UI): the canvas scaler, images and the slider,
// holding what is set on them. Nothing is drawn.
namespace UnityEngine.UI;

public sealed class CanvasScaler : Behaviour
{
    public enum ScaleMode
    {
        ConstantPixelSize,
        ScaleWithScreenSize,
    }

    public ScaleMode uiScaleMode { get; set; }
    public Vector2 referenceResolution { get; set; }
    public float matchWidthOrHeight { get; set; }
}

public class Graphic : Behaviour
{
    public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => transform as RectTransform;
}

public sealed class Image : Graphic
{
    public enum Type
    {
        Simple,
        Sliced,
        Filled,
    }

    public enum FillMethod
    {
        Horizontal,
    }

    public Sprite sprite { get; set; }
    public Material material { get; set; }
    public Type type { get; set; }
    public FillMethod fillMethod { get; set; }
    public float fillAmount { get; set; } = 1f;
}

public class Selectable : Behaviour
{
    public enum Transition
    {
        None,
        ColorTint,
    }

    public bool interactable { get; set; } = true;
    public Transition transition { get; set; } = Transition.ColorTint;
}

public sealed class Slider : Selectable
{
    /// <summary>The value as a share of the slider's range, 0 to 1.</summary>
    public float normalizedValue { get; set; }
}
