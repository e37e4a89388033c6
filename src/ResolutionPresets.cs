/*
 * The ready-made screen modes offered on the resolution page, in list order. The first one is
 * selected by default. Ratio is the simple aspect ratio, or "-" where the size has none, and the
 * list then shows no ratio for it.
 */
namespace BELDERIA
{
    internal sealed class ResolutionPreset
    {
        internal readonly int Width, Height;
        internal readonly string Ratio;
        internal ResolutionPreset(int width, int height, string ratio) { Width = width; Height = height; Ratio = ratio; }
    }

    internal static class ResolutionPresets
    {
        internal static readonly ResolutionPreset[] Values =
        {
            new ResolutionPreset(1920, 1080, "16:9"), new ResolutionPreset(2560, 1440, "16:9"),
            new ResolutionPreset(3840, 2160, "16:9"), new ResolutionPreset(2560, 1080, "-"),
            new ResolutionPreset(1680, 1050, "16:10"), new ResolutionPreset(1600, 900, "16:9"),
            new ResolutionPreset(1440, 900, "16:10"), new ResolutionPreset(1366, 768, "-"),
            new ResolutionPreset(1280, 1024, "5:4"), new ResolutionPreset(1280, 720, "16:9"),
            new ResolutionPreset(1024, 768, "4:3"), new ResolutionPreset(800, 600, "4:3")
        };
    }
}
