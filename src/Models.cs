/*
 * Immutable records describing a split file, its ordered parts and their hashes.
 */
using System.Collections.Generic;
namespace FileSplitJoin;
public sealed record Part(int Index,string Name,long Length,string Sha256);
public sealed record Manifest(string Format,string FileName,long Length,string Sha256,List<Part> Parts,string CheckSha256);
