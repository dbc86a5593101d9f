/*
 * Runs a fixed series of compatibility checks in a throwaway temp folder and writes their outcomes
 * as an indented JSON report. Each check is a lambda passed to the local Check function, which
 * awaits it and appends an anonymous name/passed/error record to the shared tests list. Require
 * turns a false condition into an exception, and Check records that exception instead of letting
 * it escape. Checks run one after another, so later checks still run when an earlier one fails.
 * The temp folder is removed before the report is written, and Run throws only after the report
 * file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace FileSplitJoin;

static class CompatibilitySelfTest
{
    internal static async Task Run(string reportPath)
    {
        // A fresh GUID in N format (32 hex digits, no dashes) keeps each run's folder apart from
        // any earlier or concurrent run.
        string folder = Path.Combine(Path.GetTempPath(), "FreeFileSplitJoin-Compatibility-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var tests = new List<object>();
        try
        {
            // Requires a 64-bit process on .NET Framework 4 (core library named mscorlib), running
            // without the Administrator role, in an assembly built for exactly v4.7.2.
            await Check("Ordinary user x64 .NET Framework 4.7.2 target", () =>
            {
                Require(Environment.Is64BitProcess, "Expected x64");
                Require(Environment.Version.Major == 4 && typeof(object).Assembly.GetName().Name == "mscorlib", "Not Windows Framework");
                Require(!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator), "Expected non-elevated caller");
                // If the assembly carries no TargetFrameworkAttribute, the cast result is null and
                // reading FrameworkName throws, which Check records as a failure.
                string target = ((TargetFrameworkAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(TargetFrameworkAttribute))).FrameworkName;
                Require(target == ".NETFramework,Version=v4.7.2", "Target changed");
                return Task.CompletedTask;
            });
            await Check("Global and Local markers permit multiple Synchronize handles", () =>
            {
                // Holding two global marker handles at once shows that a second open succeeds
                // while the first is held. Both named mutexes must then exist, or OpenExisting
                // throws, and opening them with only Synchronize rights must be allowed.
                using (RunningMarker.OpenGlobal()) using (RunningMarker.OpenGlobal())
                {
                    using (System.Threading.Mutex.OpenExisting(RunningMarker.GlobalName, System.Security.AccessControl.MutexRights.Synchronize))
                    using (System.Threading.Mutex.OpenExisting(@"Local\FreeFileSplitJoin.8.Running", System.Security.AccessControl.MutexRights.Synchronize)) { }
                }
                return Task.CompletedTask;
            });
            await Check("Both themes remember original lower-case JSON schema", () =>
            {
                string settings = Path.Combine(folder, "theme");
                // No settings file exists yet, so the fallback argument comes back unchanged.
                Require(Theme.LoadPreference(settings, "dark") == "dark", "Fallback");
                // SavePreference takes no theme argument, so Apply must come first to set what
                // gets written.
                Theme.Apply("light"); Theme.SavePreference(settings);
                // Each reload passes the opposite theme as fallback, so a match proves the value
                // was read from the file.
                Require(Theme.LoadPreference(settings, "dark") == "light", "Light not retained");
                // The key must be the lower-case "theme"; GetProperty throws if it is missing.
                using (JsonDocument json = JsonDocument.Parse(File.ReadAllText(Path.Combine(settings, "ui-settings.json")))) Require(json.RootElement.GetProperty("theme").GetString() == "light", "Schema");
                Theme.Apply("dark"); Theme.SavePreference(settings);
                Require(Theme.LoadPreference(settings, "light") == "dark", "Dark not retained");
                // Unparsable JSON must make LoadPreference return the fallback rather than throw.
                File.WriteAllText(Path.Combine(settings, "ui-settings.json"), "{broken");
                Require(Theme.LoadPreference(settings, "light") == "light", "Malformed fallback");
                return Task.CompletedTask;
            });
            await Check("brand.ini retains Unicode identity URL and theme; unsafe URL rejected", () =>
            {
                string brandFolder = Path.Combine(folder, "brand");
                Directory.CreateDirectory(brandFolder);
                BrandSettings defaults = BrandSettings.Load(brandFolder);
                Require(defaults.Name == "Free File Split Join" && defaults.DefaultTheme == "dark", "Defaults changed");
                // Written as UTF-8 without a BOM. The Name value is quoted and contains non-ASCII
                // characters, and the check expects the quotes stripped and the characters intact.
                File.WriteAllText(Path.Combine(brandFolder, "brand.ini"), "[Brand]\nName=\"Example 示例\"\nTagline=Keep my choices.\nWebsiteUrl=https://example.org/product\n[Appearance]\nDefaultTheme=light\n", new UTF8Encoding(false));
                BrandSettings loaded = BrandSettings.Load(brandFolder);
                Require(loaded.Name == "Example 示例" && loaded.Tagline == "Keep my choices." && loaded.WebsiteUrl == "https://example.org/product" && loaded.DefaultTheme == "light", "Brand changed");
                // A javascript: URL and an unknown theme must each be replaced by the default, not
                // kept.
                File.WriteAllText(Path.Combine(brandFolder, "brand.ini"), "[Brand]\nWebsiteUrl=javascript:alert(1)\n[Appearance]\nDefaultTheme=invalid\n");
                loaded = BrandSettings.Load(brandFolder);
                Require(loaded.WebsiteUrl == defaults.WebsiteUrl && loaded.DefaultTheme == "dark", "Brand validation");
                return Task.CompletedTask;
            });
            await Check("Original FileSplitJoin/1 property casing and empty-file manifest schema", () =>
            {
                // SHA-256 of zero bytes, as uppercase hex, is used for both the file and its
                // single part.
                string hash = FrameworkCompat.Hex(FrameworkCompat.Sha256Bytes(Array.Empty<byte>()));
                string original = "{\"Format\":\"FileSplitJoin/1\",\"FileName\":\"empty.bin\",\"Length\":0,\"Sha256\":\"" + hash + "\",\"Parts\":[{\"Index\":1,\"Name\":\"empty.bin.001\",\"Length\":0,\"Sha256\":\"" + hash + "\"}],\"CheckSha256\":null}";
                var manifest = JsonSerializer.Deserialize<Manifest>(original)!;
                Require(manifest.Format == "FileSplitJoin/1" && manifest.Parts.Count == 1 && manifest.CheckSha256 == null, "Legacy schema read");
                // Serializing back must reproduce the input string exactly, so any change in
                // property names, casing, order, number formatting or the explicit null
                // CheckSha256 fails here.
                Require(JsonSerializer.Serialize(manifest) == original, "Serialized property order/type/casing changed");
                return Task.CompletedTask;
            });
        }
        finally { Directory.Delete(folder, true); }
        // Anonymous records serialize with their lower-case member names, so a failed record
        // contains "passed":false, and its absence means every check passed.
        bool passed = !JsonSerializer.Serialize(tests).Contains("\"passed\":false");
        // Administrator is computed again here so the report shows elevation even when the first
        // check stopped before testing it.
        File.WriteAllText(reportPath, JsonSerializer.Serialize(new { Product = "Free File Split Join", Version = "8.1.0", Passed = passed, Target = "net472 x64", Runtime = Environment.Version.ToString(), Framework = typeof(object).Assembly.Location, Administrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator), Tests = tests }, new JsonSerializerOptions { WriteIndented = true }));
        // Throws only after the report is written, so a failing run still leaves its report at
        // reportPath.
        if (!passed) throw new Exception("Compatibility QA failed");

        // Catches every exception so one failing check cannot stop the rest. e.ToString() keeps
        // the type, message and stack trace in the report.
        async Task Check(string name, Func<Task> action)
        {
            try
            {
                await action();
                tests.Add(new { name, passed = true });
            }
            catch (Exception e)
            {
                tests.Add(new { name, passed = false, error = e.ToString() });
            }
        }
    }
    /// <summary>
    /// Throws a plain Exception carrying the message when the condition is false, which Check turns
    /// into a failed record.
    /// </summary>
    internal static void Require(bool ok, string message) { if (!ok) throw new Exception(message); }
}
