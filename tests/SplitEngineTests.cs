/*
 * Runs SplitEngine with the pea.exe beside the test program on small files in temporary folders,
 * and checks the written set byte by byte against the source. Other tests check refusals: a split
 * with too many parts leaves no folder, and a changed format, a file name with a folder in it, or
 * unreadable JSON fails the join with an IOException and writes no target. One fixed JSON string
 * pins the manifest's names and order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace FileSplitJoin.Tests;

public class SplitEngineTests
{
    /// <summary>
    /// A new GUID per call keeps every test in its own folder.
    /// </summary>
    internal static string NewFolder() { string folder = Path.Combine(Path.GetTempPath(), "FileSplitJoin-Tests-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(folder); return folder; }
    static string Sha(byte[] bytes) => FrameworkCompat.Hex(FrameworkCompat.Sha256Bytes(bytes));

    [Fact]
    public async Task SelfTestPassesAllCases()
    {
        string folder = NewFolder(), report = Path.Combine(folder, "report.json");
        // The failure is recorded rather than thrown, so the report is read and the folder deleted
        // first. The report's text then becomes the assertion's message.
        Exception? failure = await Record.ExceptionAsync(() => SelfTest.Run(report));
        string text = File.ReadAllText(report);
        Directory.Delete(folder, true);
        Assert.True(failure == null, text);
        using var json = JsonDocument.Parse(text);
        Assert.True(json.RootElement.GetProperty("allPassed").GetBoolean());
        Assert.Equal(13, json.RootElement.GetProperty("tests").GetArrayLength());
    }

    [Fact]
    public async Task SplitWritesVerifiedSet()
    {
        string folder = NewFolder(), source = Path.Combine(folder, "data.bin");
        byte[] bytes = FrameworkCompat.GetRandomBytes(2500);
        File.WriteAllBytes(source, bytes);
        // 2500 bytes at 1000 per part gives 1 + 2499 / 1000 = 3 parts of 1000, 1000 and 500 bytes.
        string manifestPath = await new SplitEngine(null).SplitAsync(source, folder, 1000);
        string parts = Path.Combine(folder, "data.bin.parts");
        Assert.Equal(Path.Combine(parts, "data.bin.fsj.json"), manifestPath);
        // Only the finished folder may remain, with no staging folder left over.
        Assert.Equal(new[] { "data.bin.parts" }, Directory.GetDirectories(folder).Select(Path.GetFileName));
        var manifest = JsonSerializer.Deserialize<Manifest>(File.ReadAllText(manifestPath))!;
        Assert.Equal(("FileSplitJoin/1", "data.bin", 2500L, Sha(bytes)), (manifest.Format, manifest.FileName, manifest.Length, manifest.Sha256));
        Assert.Equal(new[] { 1, 2, 3 }, manifest.Parts.Select(p => p.Index));
        foreach (Part part in manifest.Parts)
        {
            // For part 3, Skip(2000).Take(1000) yields the last 500 bytes.
            byte[] expected = bytes.Skip((part.Index - 1) * 1000).Take(1000).ToArray();
            // The "00" prefix matches PartName only for indexes 1 to 9.
            Assert.Equal(($"data.bin.00{part.Index}", expected.LongLength, Sha(expected)), (part.Name, part.Length, part.Sha256));
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(parts, part.Name)));
        }
        Assert.Equal(Sha(File.ReadAllBytes(Path.Combine(parts, "data.bin.check"))), manifest.CheckSha256);
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task RefusesTooManyPartsAndForeignManifests()
    {
        string folder = NewFolder(), source = Path.Combine(folder, "data.bin");
        File.WriteAllBytes(source, new byte[9999]);
        var engine = new SplitEngine(null);
        // At 1 byte per part, 9999 bytes need 9999 parts, one over the limit. The refusal comes
        // before any staging folder is made.
        await Assert.ThrowsAsync<IOException>(() => engine.SplitAsync(source, folder, 1));
        Assert.Empty(Directory.GetDirectories(folder));
        string manifestPath = await engine.SplitAsync(source, folder, 5000);
        var manifest = JsonSerializer.Deserialize<Manifest>(File.ReadAllText(manifestPath))!;
        // Each copy changes one field. "../data.bin" fails because its file name part, data.bin,
        // differs from the whole.
        foreach (Manifest changed in new[] { manifest with { Format = "FileSplitJoin/2" }, manifest with { FileName = "../data.bin" } })
        {
            // The changed manifest sits beside the real, intact parts.
            string path = Path.Combine(folder, "data.bin.parts", "changed.fsj.json");
            File.WriteAllText(path, JsonSerializer.Serialize(changed));
            await Assert.ThrowsAsync<IOException>(() => engine.JoinAsync(path, Path.Combine(folder, "joined.bin")));
        }
        // The JsonException comes back wrapped as an IOException.
        File.WriteAllText(Path.Combine(folder, "broken.fsj.json"), "{broken");
        await Assert.ThrowsAsync<IOException>(() => engine.JoinAsync(Path.Combine(folder, "broken.fsj.json"), Path.Combine(folder, "joined.bin")));
        Assert.False(File.Exists(Path.Combine(folder, "joined.bin")));
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A manifest in the original FileSplitJoin/1 schema, as CompatibilitySelfTest pins it.
    /// </summary>
    [Fact]
    public void OriginalManifestSchemaRoundTrips()
    {
        // An empty part's hash is the same as the empty file's. Serializing after deserializing
        // must give back the exact text, so renaming or reordering Manifest's properties fails
        // this test.
        string hash = Sha(Array.Empty<byte>());
        string original = "{\"Format\":\"FileSplitJoin/1\",\"FileName\":\"empty.bin\",\"Length\":0,\"Sha256\":\"" + hash + "\",\"Parts\":[{\"Index\":1,\"Name\":\"empty.bin.001\",\"Length\":0,\"Sha256\":\"" + hash + "\"}],\"CheckSha256\":null}";
        Assert.Equal(original, JsonSerializer.Serialize(JsonSerializer.Deserialize<Manifest>(original)));
    }
}
