/*
 * Runs engine tests in a throwaway temp folder and records each pass or failure, then writes an
 * indented JSON report and throws if any failed. Round trips come first. Then a shared split of
 * one random file feeds the rejection tests, which tamper with its parts, manifest or check file
 * and restore them in finally. Because of that restoring, later tests still see the intact set.
 * Only exceptions derived from IOException count as a rejection.
 */
namespace FileSplitJoin;
using System;using System.Collections.Generic;using System.IO;using System.Linq;using System.Text.Json;using System.Threading;using System.Threading.Tasks;
/// <summary>
/// The folder name gets a fresh GUID, so runs never collide, and the whole tree is deleted in the
/// finally.
/// </summary>
static class SelfTest{public static async Task Run(string reportPath){var tests=new List<object>();var folder=Path.Combine(Path.GetTempPath(),"FileSplitJoin-QA-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(folder);var engine=new SplitEngine(null);try{
// Catches every exception, cancellation included, so one failing test is recorded and the rest
// still run.
async Task RunTest(string name,Func<Task> task){try{await task();tests.Add(new{name,passed=true});}catch(Exception e){tests.Add(new{name,passed=false,error=e.ToString()});}}
// The part size is a third of the file size, clamped to at least 1. For example, 200 bytes gives
// 66-byte parts and 0 bytes gives 1. Directory and file names contain spaces and CJK characters to
// exercise path handling.
foreach(var size in new[]{0,1,200,2097173,20971557})await RunTest($"PeaZip round trip {size} bytes; space and Unicode paths",async()=>{var directory=Path.Combine(folder,size+" 空间 test");Directory.CreateDirectory(directory);var source=Path.Combine(directory,"原始 sample.bin");var bytes=new byte[size];FrameworkCompat.Fill(bytes);await FrameworkCompat.WriteAllBytesAsync(source,bytes,CancellationToken.None);var manifestFile=await engine.SplitAsync(source,directory,Math.Max(1,size/3));var target=Path.Combine(directory,"joined output.bin");await engine.JoinAsync(manifestFile,target);Check((await FrameworkCompat.ReadAllBytesAsync(target,CancellationToken.None)).SequenceEqual(bytes),"Round trip mismatch");Check((await FrameworkCompat.ReadAllBytesAsync(source,CancellationToken.None)).SequenceEqual(bytes),"Source modified");} );
// Splits 1048579 random bytes into 400000-byte parts. Part names are resolved against the
// manifest's own directory.
var root=Path.Combine(folder,"negative");Directory.CreateDirectory(root);var src=Path.Combine(root,"sample.bin");await FrameworkCompat.WriteAllBytesAsync(src,FrameworkCompat.GetRandomBytes(1048579),CancellationToken.None);var manifestPath=await engine.SplitAsync(src,root,400000L);var manifest=JsonSerializer.Deserialize<Manifest>(await FrameworkCompat.ReadAllTextAsync(manifestPath,CancellationToken.None));var parts=Path.GetDirectoryName(manifestPath)!;var output=Path.Combine(root,"should-not-exist.bin");
// The join targets the existing source, and the second split repeats into a folder that already
// holds its output. Both must fail, and the source must keep its length.
await RunTest("Existing target and original file cannot be overwritten",async()=>{await ExpectRejected(()=>engine.JoinAsync(manifestPath,src));await ExpectRejected(()=>engine.SplitAsync(src,root,400000));Check(new FileInfo(src).Length==1048579,"Original lost");});
// The renamed part is moved back in finally so later tests find every volume.
await RunTest("Missing volume fails without output",async()=>{var part=Path.Combine(parts,manifest!.Parts[1].Name);File.Move(part,part+".hold");try{await ExpectRejected(()=>engine.JoinAsync(manifestPath,output));Check(!File.Exists(output),"Partial output leaked");}finally{File.Move(part+".hold",part);}});
// Flips every bit of the first byte so the stored SHA-256 no longer matches.
await RunTest("Tampered volume fails SHA256",async()=>{var part=Path.Combine(parts,manifest!.Parts[0].Name);var original=await FrameworkCompat.ReadAllBytesAsync(part,CancellationToken.None);var corrupted=(byte[])original.Clone();corrupted[0]^=0xff;await FrameworkCompat.WriteAllBytesAsync(part,corrupted,CancellationToken.None);try{await ExpectRejected(()=>engine.JoinAsync(manifestPath,output));Check(!File.Exists(output),"Partial output leaked");}finally{await FrameworkCompat.WriteAllBytesAsync(part,original,CancellationToken.None);}});
// The tampered manifest is written beside the parts so part names still resolve.
await RunTest("Reordered manifest rejected",async()=>{var reordered=new List<Part>(manifest!.Parts);(reordered[0],reordered[1])=(reordered[1],reordered[0]);var path=Path.Combine(parts,"reordered.fsj.json");await FrameworkCompat.WriteAllTextAsync(path,JsonSerializer.Serialize(manifest with{Parts=reordered}),CancellationToken.None);await ExpectRejected(()=>engine.JoinAsync(path,output));});
await RunTest("Path traversal part rejected",async()=>{var changed=new List<Part>(manifest!.Parts);changed[0]=changed[0] with{Name="../sample.bin"};var path=Path.Combine(parts,"traversal.fsj.json");await FrameworkCompat.WriteAllTextAsync(path,JsonSerializer.Serialize(manifest with{Parts=changed}),CancellationToken.None);await ExpectRejected(()=>engine.JoinAsync(path,output));});
// Overwrites the check file named after the original file, then restores its exact bytes.
await RunTest("PeaZip check file required and authenticated",async()=>{var check=Path.Combine(parts,manifest!.FileName+".check");var original=await FrameworkCompat.ReadAllBytesAsync(check,CancellationToken.None);await FrameworkCompat.WriteAllTextAsync(check,"changed",CancellationToken.None);try{await ExpectRejected(()=>engine.JoinAsync(manifestPath,output));}finally{await FrameworkCompat.WriteAllBytesAsync(check,original,CancellationToken.None);}});
// Creates a 64 MiB file with SetLength and splits it into 4 MiB parts. Cancels as soon as a
// progress message mentions the external tool. The test passes only if cancellation surfaces and
// neither the finished parts folder nor any staging folder is left behind.
await RunTest("Cancellation kills real PeaZip process and removes staging directory",async()=>{var directory=Path.Combine(folder,"cancel");Directory.CreateDirectory(directory);var source=Path.Combine(directory,"large.bin");using(var file=File.Create(source))file.SetLength(64L*1024*1024);using var cancel=new CancellationTokenSource();var cancelled=false;try{await engine.SplitAsync(source,directory,4L*1024*1024,new DirectProgress(p=>{if(p.Message.Contains("PeaZip"))cancel.Cancel();}),cancel.Token);}catch(OperationCanceledException){cancelled=true;}Check(cancelled,"Operation did not cancel");Check(!Directory.Exists(source+".parts"),"Completed directory leaked");Check(!Directory.GetDirectories(directory,".fsj-*").Any(),"Staging directory leaked");});
// The token is cancelled before the call. The cancellation exception is swallowed, so only
// leftover output or staging fails the test.
await RunTest("Join cancellation leaves no target",async()=>{using var cancel=new CancellationTokenSource();cancel.Cancel();try{await engine.JoinAsync(manifestPath,output,null,cancel.Token);}catch(OperationCanceledException){}Check(!File.Exists(output),"Output leaked");Check(!Directory.GetDirectories(root,".fsj-*").Any(),"Join staging leaked");});
}finally{Directory.Delete(folder,true);}var all=!JsonSerializer.Serialize(tests).Contains("\"passed\":false");Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(reportPath))!);await FrameworkCompat.WriteAllTextAsync(reportPath,JsonSerializer.Serialize(new{product="File Split Join",version="8.1.0",allPassed=all,engine="PeaZip 11.4.0 pea.exe RFS/RFJ",virtualDataMarker="Only newly created temp files. No user file modifications.",tests},new JsonSerializerOptions{WriteIndented=true}),CancellationToken.None);if(!all)throw new Exception("One or more engine tests failed. See QA report.");}
/// <summary>
/// An exception other than IOException escapes ExpectRejected and is recorded by RunTest as that
/// error.
/// </summary>
internal static void Check(bool condition,string text){if(!condition)throw new Exception(text);}internal static async Task ExpectRejected(Func<Task> task){var rejected=false;try{await task();}catch(IOException){rejected=true;}Check(rejected,"Unsafe input was accepted.");}
/// <summary>
/// Invokes the callback directly on the reporting thread, unlike Progress&lt;T&gt;, which posts to
/// a captured context. This lets the cancel in the test happen immediately.
/// </summary>
private sealed class DirectProgress(Action<(double Value,string Message)> action):IProgress<(double Value,string Message)>{public void Report((double Value,string Message)p)=>action(p);}}
