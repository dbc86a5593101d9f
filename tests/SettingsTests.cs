/*
 * Checks that BrandSettings.Load keeps its defaults when brand.ini is absent, strips quotes, keeps
 * non-ASCII text, and refuses a non-web address or an unknown theme. It also checks that
 * Theme.LoadPreference gives the fallback unless ui-settings.json names dark or light. Each test
 * uses its own folder from SplitEngineTests.NewFolder and deletes it at the end.
 */
using System.IO;
using System.Text;
using Xunit;

namespace FileSplitJoin.Tests;

public class SettingsTests
{
    [Fact]
    public void BrandIniKeepsSafeValuesOnly()
    {
        string folder = SplitEngineTests.NewFolder(), ini = Path.Combine(folder, "brand.ini");
        BrandSettings defaults = BrandSettings.Load(folder);
        Assert.Equal(("Free File Split Join", "dark"), (defaults.Name, defaults.DefaultTheme));
        Assert.StartsWith("https://", defaults.WebsiteUrl);
        // Load strips the quotes around Name.
        File.WriteAllText(ini, "[Brand]\nName=\"Beispiel 示例\"\nTagline=Keep it.\nWebsiteUrl=https://example.org/x\n[Appearance]\nDefaultTheme=light\n", new UTF8Encoding(false));
        BrandSettings loaded = BrandSettings.Load(folder);
        Assert.Equal(("Beispiel 示例", "Keep it.", "https://example.org/x", "light"), (loaded.Name, loaded.Tagline, loaded.WebsiteUrl, loaded.DefaultTheme));
        // A file address fails the http or https check, blue is neither theme, and with no Name
        // line the default name stays.
        File.WriteAllText(ini, "[Brand]\nWebsiteUrl=file:///etc/passwd\n[Appearance]\nDefaultTheme=blue\n");
        loaded = BrandSettings.Load(folder);
        Assert.Equal((defaults.Name, defaults.WebsiteUrl, "dark"), (loaded.Name, loaded.WebsiteUrl, loaded.DefaultTheme));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ThemePreferenceFallsBackUnlessDarkOrLight()
    {
        string folder = SplitEngineTests.NewFolder(), file = Path.Combine(folder, "ui-settings.json");
        Assert.Equal("light", Theme.LoadPreference(folder, "light"));
        File.WriteAllText(file, "{\"theme\":\"dark\"}");
        Assert.Equal("dark", Theme.LoadPreference(folder, "light"));
        // "{broken" fails to parse, and "[]" parses, but its array root has no theme property, so
        // both reach the catch.
        foreach (string text in new[] { "{\"theme\":\"blue\"}", "{broken", "[]" })
        {
            File.WriteAllText(file, text);
            Assert.Equal("light", Theme.LoadPreference(folder, "light"));
        }
        Directory.Delete(folder, true);
    }
}
