namespace SpellBrigadeHealthBars.Core;

/// <summary>
/// When a bar may appear, and where. Unity-free.
/// </summary>
public static class BarRules
{
    /// <summary>The canvas the art is drawn for; heights are compared against it.</summary>
    public const float ReferenceHeight = 1080f;

    /// <summary>
    /// Only a living enemy with a known maximum gets a bar. The bar appears once
    /// the enemy is hurt, and a bar already shown stays up.
    /// </summary>
    public static bool ShouldShow(float current, float max, bool wasShown)
    {
        // The negated form means a NaN in either value also hides the bar.
        if (!(max > 0f && current > 0f))
        {
            return false;
        }
        // With max 100, current 100 shows nothing at first. At 99 the bar appears, and it stays up
        // after healing back to 100.
        return wasShown || current < max;
    }

    /// <summary>0..1 for the art's Filled Horizontal fill; current above max (overheal) stays at 1.</summary>
    public static float Fill(float current, float max)
    {
        // A zero, negative or NaN max gives 0, as does a NaN current.
        if (!(max > 0f) || float.IsNaN(current))
        {
            return 0f;
        }
        float f = current / max;
        // For example, 150/100 gives 1 and -5/100 gives 0.
        return f < 0f ? 0f : f > 1f ? 1f : f;
    }

    /// <summary>
    /// A position in front of the camera and inside the screen, edges inclusive.
    /// </summary>
    public static bool OnScreen(float x, float y, float z, float screenWidth, float screenHeight) =>
        z > 0f && x >= 0f && x <= screenWidth && y >= 0f && y <= screenHeight;

    /// <summary>The reference height over the screen height; 1 when the height is unknown.</summary>
    public static float CanvasScale(float screenHeight) =>
        screenHeight > 0f ? ReferenceHeight / screenHeight : 1f;
}
