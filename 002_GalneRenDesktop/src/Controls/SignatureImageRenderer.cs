using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace GalneRen.Desktop.Controls;

/// <summary>
/// Renders captured pen strokes to a PNG as the pads show them: black round-capped ink on white,
/// at <c>scale</c> times 96 dpi.
/// </summary>
public static class SignatureImageRenderer
{
    public static byte[] RenderPng(IReadOnlyList<IReadOnlyList<Point>> strokes, double width, double height, double thickness, double scale)
    {
        using RenderTargetBitmap bitmap = new(
            new PixelSize((int)Math.Ceiling(width * scale), (int)Math.Ceiling(height * scale)),
            new Vector(96 * scale, 96 * scale));
        // The drawing context must be disposed before Save so the strokes are in the bitmap.
        using (DrawingContext ctx = bitmap.CreateDrawingContext())
        {
            ctx.FillRectangle(Brushes.White, new Rect(0, 0, width, height));
            Pen pen = new(Brushes.Black, thickness, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
            foreach (IReadOnlyList<Point> stroke in strokes)
            {
                if (stroke.Count == 1)
                {
                    // A single point is a dot as wide as the ink, as on the pad.
                    ctx.DrawEllipse(Brushes.Black, null, stroke[0], thickness / 2, thickness / 2);
                    continue;
                }

                for (int i = 1; i < stroke.Count; i++)
                {
                    ctx.DrawLine(pen, stroke[i - 1], stroke[i]);
                }
            }
        }

        using MemoryStream stream = new();
        bitmap.Save(stream);
        return stream.ToArray();
    }
}
