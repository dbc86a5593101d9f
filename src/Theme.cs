using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;

namespace FileSplitJoin;

/// <summary>
/// The dark and light palettes. Apply puts the current one's brushes into the application's
/// resources, where App.xaml's styles take them as dynamic resources.
/// </summary>
static class Theme
{
    // Colours are kept as text so that reading a preference needs nothing from WPF.
    static readonly Dictionary<string, Dictionary<string, string>> Palettes = new()
    {
        ["dark"] = new() { ["Background"] = "#1E1F22", ["Surface"] = "#2B2D31", ["Border"] = "#4E5157", ["Text"] = "#F2F3F5", ["Accent"] = "#4C8DF6", ["OnAccent"] = "#FFFFFF" },
        ["light"] = new() { ["Background"] = "#F7F7F8", ["Surface"] = "#FFFFFF", ["Border"] = "#C9CCD1", ["Text"] = "#1E1F22", ["Accent"] = "#2563EB", ["OnAccent"] = "#FFFFFF" },
    };
    static string current = "dark";
    /// <summary>
    /// Any name other than dark or light is refused with an ArgumentException.
    /// </summary>
    internal static void Apply(string name)
    {
        if (!Palettes.ContainsKey(name)) throw new ArgumentException($"Unknown theme \"{name}\". Use dark or light.");
        current = name;
        foreach (string key in Palettes[name].Keys) Application.Current.Resources[key] = Brush(key);
    }
    internal static Brush Brush(string key)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Palettes[current][key]));
        brush.Freeze();
        return brush;
    }
    /// <summary>
    /// A missing or malformed ui-settings.json, or one naming another theme, gives the fallback.
    /// </summary>
    internal static string LoadPreference(string folder, string fallback)
    {
        try
        {
            using var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "ui-settings.json")));
            string? name = json.RootElement.GetProperty("theme").GetString();
            return name != null && Palettes.ContainsKey(name) ? name : fallback;
        }
        catch { return fallback; }
    }
    internal static void SavePreference(string folder)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "ui-settings.json"), JsonSerializer.Serialize(new { theme = current }));
    }
}
