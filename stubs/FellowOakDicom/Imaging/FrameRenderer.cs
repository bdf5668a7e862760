// Stand-in for fo-dicom, written for this project: only the members the project calls.
namespace FellowOakDicom.Imaging;

/// <summary>
/// Turns a frame into BGRA bytes in plain managed code: monochrome through rescale slope/intercept and the
/// linear window of DICOM PS3.3 C.11.2.1.2 (inverted for MONOCHROME1); RGB copied as it is.
/// </summary>
internal static class FrameRenderer
{
    public static byte[] RenderBgra(PixelFrames p, int frame, double center, double width)
    {
        ReadOnlySpan<byte> src = p.Frame(frame);
        int n = p.PixelsPerFrame;
        byte[] bgra = new byte[n * 4];

        if (p.IsRgb)
        {
            for (int i = 0; i < n; i++)
            {
                byte r = p.Planar ? src[i] : src[3 * i];
                byte g = p.Planar ? src[n + i] : src[3 * i + 1];
                byte b = p.Planar ? src[2 * n + i] : src[3 * i + 2];
                Set(bgra, i, b, g, r);
            }
            return bgra;
        }

        width = Math.Max(width, 1);
        double lower = center - 0.5 - (width - 1) / 2;
        double upper = center - 0.5 + (width - 1) / 2;
        bool invert = p.Photometric == "MONOCHROME1";
        for (int i = 0; i < n; i++)
        {
            double x = p.StoredValue(src, i) * p.Slope + p.Intercept;
            double y = x <= lower ? 0
                : x > upper ? 255
                : ((x - (center - 0.5)) / (width - 1) + 0.5) * 255;
            byte v = (byte)Math.Clamp(Math.Round(y), 0, 255);
            if (invert)
                v = (byte)(255 - v);
            Set(bgra, i, v, v, v);
        }
        return bgra;
    }

    /// <summary>
    /// The smallest and largest value over all frames: rescaled for monochrome, the samples for RGB.
    /// </summary>
    public static (double Min, double Max) ValueRange(PixelFrames p)
    {
        double min = double.MaxValue, max = double.MinValue;
        for (int f = 0; f < p.Frames; f++)
        {
            ReadOnlySpan<byte> src = p.Frame(f);
            if (p.IsRgb)
            {
                foreach (byte b in src)
                {
                    min = Math.Min(min, b);
                    max = Math.Max(max, b);
                }
                continue;
            }
            for (int i = 0; i < p.PixelsPerFrame; i++)
            {
                double x = p.StoredValue(src, i) * p.Slope + p.Intercept;
                min = Math.Min(min, x);
                max = Math.Max(max, x);
            }
        }
        return (min, max);
    }

    private static void Set(byte[] bgra, int i, byte b, byte g, byte r)
    {
        bgra[4 * i] = b;
        bgra[4 * i + 1] = g;
        bgra[4 * i + 2] = r;
        bgra[4 * i + 3] = 255;
    }
}
