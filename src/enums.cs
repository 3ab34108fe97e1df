namespace enums
{
    /// <summary>
    /// Where a quad is pinned on screen (Anchor) or which point its position names (Origin); see
    /// CQuadBatch.Rebuild.
    /// </summary>
    public enum _ORIGIN
    {
        TopLeft,
        TopCenter,
        TopRight,
        Center,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>
    /// The channel a Baseitem transform animates.
    /// </summary>
    public enum _TRANSFORM
    {
        Position,
        Rotation,
        Scale,
        Fade,
        Colour,
        UVAnimation,
        UVScroll
    }
}
