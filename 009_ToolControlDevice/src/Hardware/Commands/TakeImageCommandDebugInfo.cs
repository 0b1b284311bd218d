using System.Linq;

namespace ToolControlDevice.Hardware.Commands;

/// <summary>
/// Debug options sent with a TakeImage request: the image mode byte, followed in colour tag mode by
/// the zoom id colour bins to use instead of the stored ones (one byte each, as the camera stores
/// them).
/// </summary>
public class TakeImageCommandDebugInfo
{
    public enum ImageModes : byte
    {
        ColorTagDebug = 1
    }

    private readonly int[] mZoomIdColorBins;

    public TakeImageCommandDebugInfo(ImageModes debugMode)
    {
        DebugMode = debugMode;
    }

    /// <summary>
    /// Colour tag mode with the given zoom id colour bins.
    /// </summary>
    public TakeImageCommandDebugInfo(int[] zoomIdColorBins) : this(ImageModes.ColorTagDebug)
    {
        mZoomIdColorBins = zoomIdColorBins;
    }

    public ImageModes DebugMode { get; }

    public bool IsColorTagMode() => DebugMode == ImageModes.ColorTagDebug;

    public byte[] GetCommandPayload()
    {
        var bins = mZoomIdColorBins ?? new int[0];
        return new[] { (byte)DebugMode }.Concat(bins.Select(b => (byte)b)).ToArray();
    }
}
