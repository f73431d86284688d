namespace IxvoTia;

/// <summary>
/// Pixel dimensions of an image.
/// </summary>
public sealed record ImagePixelSize(int width, int height);
