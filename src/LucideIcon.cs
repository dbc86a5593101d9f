/*
 * A WPF control that draws an icon from an embedded SVG resource. It turns the SVG's path, circle,
 * line and rect elements into frozen geometries and strokes them, scaled into its own bounds.
 * Parsed geometries go into a static cache shared by every instance, so each found icon name is
 * parsed once per process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace FileSplitJoin;

/// <summary>Vector-renders one project-local Lucide icon; no icon font.</summary>
public class LucideIcon : Control
{
    /// <summary>
    /// Defaults to "file"; AffectsRender makes a new name redraw the control.
    /// </summary>
    public static readonly DependencyProperty NameKeyProperty = DependencyProperty.Register(nameof(NameKey), typeof(string), typeof(LucideIcon), new FrameworkPropertyMetadata("file", FrameworkPropertyMetadataOptions.AffectsRender));
    public string NameKey { get => (string)GetValue(NameKeyProperty); set => SetValue(NameKeyProperty, value); }
    /// <summary>
    /// Keyed by the name after alias mapping. Because it is shared by all instances, the lock in
    /// Load guards it.
    /// </summary>
    static readonly Dictionary<string, List<Geometry>> Cache = new Dictionary<string, List<Geometry>>();
    public LucideIcon() { Width = 20; Height = 20; IsHitTestVisible = false; Focusable = false; }
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        // Icons use a 24-unit square viewbox. For example, 40x20 gives scale 20/24 ≈ 0.833 and an
        // x offset of (40-20)/2 = 10, which centers the square. A zero size draws nothing.
        double scale = Math.Min(ActualWidth, ActualHeight) / 24.0;
        if (scale <= 0) return;
        dc.PushTransform(new TranslateTransform((ActualWidth - 24 * scale) / 2, (ActualHeight - 24 * scale) / 2));
        dc.PushTransform(new ScaleTransform(scale, scale));
        // The 1.8 stroke width is in icon units, so it scales with the icon. With no Foreground,
        // the theme's Text brush is used.
        var stroke = new Pen(Foreground ?? Theme.Brush("Text"), 1.8) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
        foreach (Geometry geometry in Load(NameKey)) dc.DrawGeometry(null, stroke, geometry);
        // Two pops undo the translate and scale pushes in reverse order.
        dc.Pop(); dc.Pop();
    }
    static List<Geometry> Load(string name)
    {
        // Maps these two names to other resource names before the cache lookup.
        if (name == "history") name = "rotate-ccw-clock";
        if (name == "circle-help") name = "circle-question-mark";
        lock (Cache)
        {
            if (Cache.TryGetValue(name, out var value)) return value;
            var result = new List<Geometry>();
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FileSplitJoin.Assets.Lucide." + name + ".svg");
            // A missing resource returns an empty list that is not cached, so the control draws
            // nothing and the lookup repeats on the next render.
            if (stream is null) return result;
            var document = XDocument.Load(stream);
            foreach (var element in document.Root!.Elements())
            {
                Geometry? geometry = element.Name.LocalName switch
                {
                    "path" => Geometry.Parse(element.Attribute("d")!.Value),
                    "circle" => new EllipseGeometry(new Point(A("cx"), A("cy")), A("r"), A("r")),
                    "line" => new LineGeometry(new Point(A("x1"), A("y1")), new Point(A("x2"), A("y2"))),
                    "rect" => new RectangleGeometry(new Rect(A("x"), A("y"), A("width"), A("height")), A("rx"), A("ry", A("rx"))),
                    _ => null,
                };
                // Freezing makes the cached geometry read-only so every instance, on any thread,
                // can share it.
                if (geometry is not null)
                {
                    geometry.Freeze();
                    result.Add(geometry);
                }
                // Reads a numeric attribute in invariant culture. When the attribute is absent or
                // not a number, it falls back to 0, or for ry to the rx value.
                double A(string key, double fallback = 0) => double.TryParse(element.Attribute(key)?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : fallback;
            }
            Cache[name] = result;
            return result;
        }
    }
}
