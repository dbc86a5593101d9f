using System;
using System.IO;
using System.Text;

namespace FileSplitJoin;

/// <summary>
/// The product's name, tagline, website and default theme, from brand.ini beside the program when
/// it is there.
/// </summary>
sealed class BrandSettings
{
    public string Name { get; private set; } = "Free File Split Join";
    public string Tagline { get; private set; } = "Split big files into verified parts and join them again.";
    public string WebsiteUrl { get; private set; } = "https://example.com/file-split-join";
    public string DefaultTheme { get; private set; } = "dark";
    /// <summary>
    /// Reads [Brand] Name, Tagline, WebsiteUrl and [Appearance] DefaultTheme as UTF-8. A website
    /// that is not an absolute http or https address, or a theme other than dark or light, keeps
    /// the default.
    /// </summary>
    internal static BrandSettings Load(string folder)
    {
        var brand = new BrandSettings();
        string path = Path.Combine(folder, "brand.ini");
        if (!File.Exists(path)) return brand;
        string section = "";
        foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
        {
            string line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
            int equals = line.IndexOf('=');
            if (equals < 0) continue;
            string value = line.Substring(equals + 1).Trim();
            if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"")) value = value.Substring(1, value.Length - 2);
            switch (section + "." + line.Substring(0, equals).Trim())
            {
                case "Brand.Name": brand.Name = value; break;
                case "Brand.Tagline": brand.Tagline = value; break;
                case "Brand.WebsiteUrl": if (Uri.TryCreate(value, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) brand.WebsiteUrl = value; break;
                case "Appearance.DefaultTheme": if (value is "dark" or "light") brand.DefaultTheme = value; break;
            }
        }
        return brand;
    }
}
