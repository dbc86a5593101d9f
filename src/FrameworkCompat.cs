/*
 * Small helpers on .NET Framework 4.7.2 for hashing, random bytes, hex text, task-based file I/O,
 * reading a full buffer and waiting for a process.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace FileSplitJoin;

static class FrameworkCompat
{
    internal static bool IsFinite(double n) => !double.IsNaN(n) && !double.IsInfinity(n);
    /// <summary>
    /// BitConverter yields uppercase pairs joined by dashes, so {0xAB, 0x01} becomes "AB-01" and
    /// then "AB01".
    /// </summary>
    internal static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
    internal static byte[] Sha256Bytes(byte[] bytes) { using var sha = SHA256.Create(); return sha.ComputeHash(bytes); }
    internal static void Fill(byte[] bytes) { using var random = RandomNumberGenerator.Create(); random.GetBytes(bytes); }
    internal static byte[] GetRandomBytes(int size) { byte[] value = new byte[size]; Fill(value); return value; }
    /// <summary>
    /// These wrappers run the synchronous File call on the thread pool. The token is checked only
    /// before the call and, for writes, after it, never during it.
    /// </summary>
    internal static Task<byte[]> ReadAllBytesAsync(string path, CancellationToken ct = default) => Task.Run(() => { ct.ThrowIfCancellationRequested(); return File.ReadAllBytes(path); }, ct);
    internal static Task<string> ReadAllTextAsync(string path, CancellationToken ct = default) => Task.Run(() => { ct.ThrowIfCancellationRequested(); return File.ReadAllText(path); }, ct);
    internal static Task WriteAllBytesAsync(string path, byte[] data, CancellationToken ct = default) => Task.Run(() => { ct.ThrowIfCancellationRequested(); File.WriteAllBytes(path, data); ct.ThrowIfCancellationRequested(); }, ct);
    /// <summary>
    /// Text is written as UTF-8 without a byte-order mark.
    /// </summary>
    internal static Task WriteAllTextAsync(string path, string data, CancellationToken ct = default) => Task.Run(() => { ct.ThrowIfCancellationRequested(); File.WriteAllText(path, data, new System.Text.UTF8Encoding(false)); ct.ThrowIfCancellationRequested(); }, ct);
    /// <summary>
    /// Stream.Read may return fewer bytes than asked, so this loops until the buffer is full. A
    /// zero-byte read before then means the stream ended early and throws EndOfStreamException.
    /// </summary>
    internal static void ReadExactly(Stream stream, byte[] bytes)
    {
        int offset = 0;
        while (offset < bytes.Length)
        {
            int read = stream.Read(bytes, offset, bytes.Length - offset);
            if (read == 0) throw new EndOfStreamException();
            offset += read;
        }
    }
    internal static async Task WaitForExitAsync(System.Diagnostics.Process process, CancellationToken ct)
    {
        // Polls every 25 ms instead of blocking. Cancellation during the delay throws from
        // Task.Delay, and the final check catches a cancel that arrives just as the process exits.
        while (!process.WaitForExit(0)) { ct.ThrowIfCancellationRequested(); await Task.Delay(25, ct); }
        ct.ThrowIfCancellationRequested();
    }
}
