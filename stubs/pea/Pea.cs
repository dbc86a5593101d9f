// Stand-in for PeaZip 11.4.0's pea.exe, where PeaZip is not installed. It does the real work of the
// two commands that SplitEngine runs, and nothing more:
//   pea RFS <output base> <size in bytes> SHA256 <mode> <input>
//     volumes <output base>.001, .002 … of at most that size, and <output base>.check: "rfs", the
//     algorithm byte 0x13, then each volume's SHA-256 in order.
//   pea RFJ <first volume, ending .001> <mode> <output>
//     joins .001, .002 … up to the first missing one into output.
// Exit code 0 on success, 1 on an I/O error, 2 on bad arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

static class Pea
{
    static int Main(string[] args)
    {
        try
        {
            if (args.Length == 6 && args[0] == "RFS" && args[3] == "SHA256" && long.TryParse(args[2], out long size) && size > 0) Split(args[1], size, args[5]);
            else if (args.Length == 4 && args[0] == "RFJ" && args[1].EndsWith(".001")) Join(args[1].Substring(0, args[1].Length - 4), args[3]);
            else { Console.Error.WriteLine("usage: pea RFS <output base> <size in bytes> SHA256 <mode> <input> | pea RFJ <volume.001> <mode> <output>"); return 2; }
            return 0;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { Console.Error.WriteLine(e.Message); return 1; }
    }
    static string Volume(string baseName, int index) => baseName + "." + index.ToString("000");
    static void Split(string output, long size, string input)
    {
        var hashes = new List<byte[]>();
        var buffer = new byte[1 << 20];
        using var source = File.OpenRead(input);
        // An empty input still gives one empty volume.
        do
        {
            using var volume = File.Create(Volume(output, hashes.Count + 1));
            using var sha = SHA256.Create();
            for (long left = size; left > 0;)
            {
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (read == 0) break;
                volume.Write(buffer, 0, read);
                sha.TransformBlock(buffer, 0, read, null, 0);
                left -= read;
            }
            sha.TransformFinalBlock(buffer, 0, 0);
            hashes.Add(sha.Hash);
        } while (source.Position < source.Length);
        using var check = File.Create(output + ".check");
        check.Write(new byte[] { (byte)'r', (byte)'f', (byte)'s', 0x13 }, 0, 4);
        foreach (byte[] hash in hashes) check.Write(hash, 0, hash.Length);
    }
    static void Join(string baseName, string output)
    {
        using var target = File.Create(output);
        // The first volume must be there; the rest end at the first missing one.
        for (int index = 1; index == 1 || File.Exists(Volume(baseName, index)); index++)
            using (var volume = File.OpenRead(Volume(baseName, index))) volume.CopyTo(target);
    }
}
