using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FileSplitJoin;

/// <summary>
/// Splits and joins through PeaZip's pea.exe (RFS and RFJ) and guards every part and the whole file
/// with SHA-256. Work happens in a staging folder that is deleted on any failure or cancellation, so
/// nothing partial is left behind. Every refusal is an IOException.
/// </summary>
sealed class SplitEngine(string? peaPath)
{
    const string Format = "FileSplitJoin/1";
    readonly string pea = peaPath ?? Path.Combine(AppContext.BaseDirectory, "pea.exe");

    /// <summary>
    /// Writes the set to the folder "&lt;file name&gt;.parts" in the destination and returns its manifest's
    /// path. The source is only read.
    /// </summary>
    internal async Task<string> SplitAsync(string source, string destinationFolder, long partSize, IProgress<(double Value, string Message)>? progress = null, CancellationToken ct = default)
    {
        string name = Path.GetFileName(source);
        string finished = Path.Combine(destinationFolder, name + ".parts");
        if (Directory.Exists(finished)) throw new IOException($"\"{finished}\" already exists. Choose another destination.");
        long length = new FileInfo(source).Length;
        // An empty file still gives one empty part.
        long count = length == 0 ? 1 : 1 + (length - 1) / partSize;
        if (count > 9998) throw new IOException($"{count:N0} parts is more than 9,998. Choose larger parts.");
        await Staged(destinationFolder, async staging =>
        {
            await RunPea(progress, 5, $"Splitting with PeaZip into {count:N0} parts…", ct, "RFS", Quote(Path.Combine(staging, name)), partSize.ToString(), "SHA256", "BATCH", Quote(source));
            var parts = new List<Part>();
            for (int index = 1; index <= count; index++)
            {
                string part = PartName(name, index), file = Path.Combine(staging, part);
                parts.Add(new Part(index, part, new FileInfo(file).Length, await Hash(file, ct)));
                progress?.Report((50 + 40.0 * index / count, $"Verified part {index:N0} of {count:N0}"));
            }
            if (parts.Sum(part => part.Length) != length) throw new IOException("PeaZip's parts do not add up to the original file.");
            var manifest = new Manifest(Format, name, length, await Hash(source, ct), parts, await Hash(Path.Combine(staging, name + ".check"), ct));
            await FrameworkCompat.WriteAllTextAsync(Path.Combine(staging, name + ".fsj.json"), JsonSerializer.Serialize(manifest), ct);
            Directory.Move(staging, finished);
            progress?.Report((100, "Split complete · All parts verified"));
        });
        return Path.Combine(finished, name + ".fsj.json");
    }

    /// <summary>
    /// Checks the manifest, every part and PeaZip's .check file before anything is written, then
    /// joins and checks the whole file before it takes the target's name.
    /// </summary>
    internal async Task JoinAsync(string manifestPath, string target, IProgress<(double Value, string Message)>? progress = null, CancellationToken ct = default)
    {
        if (File.Exists(target) || Directory.Exists(target)) throw new IOException($"\"{target}\" already exists. Choose a new file name.");
        Manifest? manifest;
        try { manifest = JsonSerializer.Deserialize<Manifest>(await FrameworkCompat.ReadAllTextAsync(manifestPath, ct)); }
        catch (JsonException e) { throw new IOException("The manifest cannot be read.", e); }
        // A file name with a folder in it could read or write outside the set's folders.
        if (manifest?.Format != Format || Path.GetFileName(manifest.FileName) != manifest.FileName) throw new IOException("This is not a File Split Join manifest.");
        string folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath))!;
        for (int i = 0; i < manifest.Parts.Count; i++)
        {
            Part part = manifest.Parts[i];
            if (part.Index != i + 1 || part.Name != PartName(manifest.FileName, part.Index)) throw new IOException($"Part {i + 1} of the manifest is out of order or wrongly named.");
            string file = Path.Combine(folder, part.Name);
            if (!File.Exists(file) || new FileInfo(file).Length != part.Length || await Hash(file, ct) != part.Sha256) throw new IOException($"Part \"{part.Name}\" is missing or damaged.");
            progress?.Report((40.0 * (i + 1) / manifest.Parts.Count, $"Verified part {i + 1:N0} of {manifest.Parts.Count:N0}"));
        }
        // PeaZip's RFJ skips a missing .check file and ends with exit code 0 on a mismatch, so the
        // engine checks it itself.
        string check = Path.Combine(folder, manifest.FileName + ".check");
        if (!File.Exists(check) || await Hash(check, ct) != manifest.CheckSha256) throw new IOException($"PeaZip's check file \"{manifest.FileName}.check\" is missing or damaged.");
        await Staged(Path.GetDirectoryName(Path.GetFullPath(target))!, async staging =>
        {
            string joined = Path.Combine(staging, manifest.FileName);
            await RunPea(progress, 45, "Joining with PeaZip…", ct, "RFJ", Quote(Path.Combine(folder, PartName(manifest.FileName, 1))), "BATCH", Quote(joined));
            progress?.Report((80, "Verifying the joined file…"));
            if (new FileInfo(joined).Length != manifest.Length || await Hash(joined, ct) != manifest.Sha256) throw new IOException("The joined file does not match the manifest.");
            File.Move(joined, target);
            progress?.Report((100, "Join complete · Joined file verified"));
        });
    }

    /// <summary>
    /// Three digits, then as many as it takes: .001, .002 … .999, .1000.
    /// </summary>
    static string PartName(string fileName, int index) => fileName + "." + index.ToString("000");
    static string Quote(string path) => "\"" + path + "\"";
    static Task<string> Hash(string path, CancellationToken ct) => Task.Run(() => { using var sha = SHA256.Create(); using var stream = File.OpenRead(path); return FrameworkCompat.Hex(sha.ComputeHash(stream)); }, ct);

    /// <summary>
    /// Runs the work in a new staging folder beside the output and deletes what is left of it
    /// afterwards, whether the work finished, failed or was cancelled.
    /// </summary>
    static async Task Staged(string folder, Func<string, Task> work)
    {
        string staging = Path.Combine(folder, ".fsj-" + FrameworkCompat.Hex(FrameworkCompat.GetRandomBytes(8)));
        Directory.CreateDirectory(staging);
        try { await work(staging); }
        finally { if (Directory.Exists(staging)) Directory.Delete(staging, true); }
    }

    /// <summary>
    /// On cancellation the process is killed and has ended before the caller deletes its files. A
    /// non-zero exit code is a failure.
    /// </summary>
    async Task RunPea(IProgress<(double Value, string Message)>? progress, double value, string message, CancellationToken ct, params string[] arguments)
    {
        ct.ThrowIfCancellationRequested();
        using var process = Process.Start(new ProcessStartInfo(pea, string.Join(" ", arguments)) { UseShellExecute = false, CreateNoWindow = true })!;
        try
        {
            progress?.Report((value, message));
            await FrameworkCompat.WaitForExitAsync(process, ct);
        }
        catch (OperationCanceledException)
        {
            // It may have ended on its own just before.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit();
            throw;
        }
        if (process.ExitCode != 0) throw new IOException($"PeaZip stopped with exit code {process.ExitCode}.");
    }
}
