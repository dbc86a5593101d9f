/*
 * Renders a named Lucide icon in the dark theme, centered on a rounded, accent-colored 256x256
 * badge. It saves the result as a PNG beside path, then wraps the same PNG bytes in a single-image
 * .ico file at path.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FileSplitJoin;

static class IconExporter
{
    internal static void Export(string path, string name)
    {
        Theme.Apply("dark");
        var icon = new LucideIcon { NameKey = name, Width = 148, Height = 148, Foreground = Theme.Brush("OnAccent"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        var badge = new Border { Width = 256, Height = 256, Background = Theme.Brush("Accent"), CornerRadius = new CornerRadius(55), Child = icon };
        // The badge is not in any window, so it must be measured, arranged and laid out by hand
        // before RenderTargetBitmap can draw it.
        badge.Measure(new Size(256, 256)); badge.Arrange(new Rect(0, 0, 256, 256)); badge.UpdateLayout();
        var bitmap = new RenderTargetBitmap(256, 256, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(badge);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var pngStream = new MemoryStream();
        encoder.Save(pngStream);
        byte[] png = pngStream.ToArray();
        File.WriteAllBytes(Path.ChangeExtension(path, ".png"), png);

        using var stream = File.Create(path);
        using var writer = new BinaryWriter(stream);
        // ICO header: reserved 0, type 1 for icon, one image. Then comes a 16-byte entry: width
        // and height bytes of 0 mean 256, then 1 plane, 32 bits per pixel, the PNG size, and
        // offset 22, which is the 6-byte header plus this entry.
        writer.Write((ushort)0); writer.Write((ushort)1); writer.Write((ushort)1);
        writer.Write((byte)0); writer.Write((byte)0); writer.Write((byte)0); writer.Write((byte)0);
        writer.Write((ushort)1); writer.Write((ushort)32); writer.Write(png.Length); writer.Write(22); writer.Write(png);
    }
}
