/*
 * Hosts the split and join screens in a custom-chrome window that also reads command-line flags
 * for theme, sample input and screenshot export. The split handler turns the entered number into a
 * part size in bytes and hands it to SplitEngine. It then reads the manifest that SplitEngine
 * returns and pre-fills the join fields from it. The join handler passes the manifest and output
 * paths to the same engine. The operation field doubles as the busy flag: one run at a time,
 * cancellable by button or by closing the window.
 */
using System;using System.Diagnostics;using System.IO;using System.Text.Json;using System.Threading;using System.Threading.Tasks;using System.Windows;using System.Windows.Input;using System.Windows.Media;using Microsoft.Win32;using Application=System.Windows.Application;using MessageBox=System.Windows.MessageBox;
namespace FileSplitJoin;public partial class MainWindow:Window{private readonly BrandSettings brand=BrandSettings.Load(AppContext.BaseDirectory);private readonly string data=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"FileSplitJoin");private CancellationTokenSource? operation;private readonly string[] args;
 /// <summary>
 /// The saved or branded theme is applied before InitializeComponent. A --theme flag can still
 /// override it later in WindowLoaded.
 /// </summary>
 public MainWindow(string[] cli){args=cli;Theme.Apply(Theme.LoadPreference(data,brand.DefaultTheme));InitializeComponent();new WindowWorkArea(this);CaptionText.Text=BrandNameText.Text=Title=brand.Name;BrandTaglineText.Text=brand.Tagline;InitializeProduct();}

 /// <summary>
 /// Returns the argument after the first occurrence of key. It returns null when the key is absent
 /// or is the last argument, so a bare flag counts as absent.
 /// </summary>
 string? Arg(string key){int i=Array.IndexOf(args,key);return i>=0&&i+1<args.Length?args[i+1]:null;}
 /// <summary>
 /// In screenshot mode the app exits after export (code 0). On failure it writes the exception to
 /// "&lt;path&gt;.error.txt" and exits with code 1 instead of showing a dialog.
 /// </summary>
 async void WindowLoaded(object sender,RoutedEventArgs e){try{string?theme=Arg("--theme");if(theme!=null)Theme.Apply(theme);await OnLoadedProduct();string?screenshot=Arg("--export-screenshot");if(screenshot!=null){await WindowScreenshotExporter.ExportAsync(this,screenshot);Application.Current.Shutdown();}}catch(Exception ex){string?screenshot=Arg("--export-screenshot");if(screenshot!=null){File.WriteAllText(screenshot+".error.txt",ex.ToString());Application.Current.Shutdown(1);}else Error(ex);}}

 /// <summary>
 /// A double-click toggles maximize, and a single left press drags the window.
 /// </summary>
 void TitleDrag(object sender,MouseButtonEventArgs e){if(e.ClickCount==2)MaximizeClick(sender,e);else if(e.LeftButton==MouseButtonState.Pressed)DragMove();}
 /// <summary>
 /// The theme buttons apply the choice immediately and save it to the data folder for the next
 /// launch.
 /// </summary>
 void MinimizeClick(object sender,RoutedEventArgs e)=>WindowState=WindowState.Minimized;void MaximizeClick(object sender,RoutedEventArgs e)=>WindowState=WindowState==WindowState.Maximized?WindowState.Normal:WindowState.Maximized;void CloseClick(object sender,RoutedEventArgs e)=>Close();void DarkClick(object sender,RoutedEventArgs e){Theme.Apply("dark");Theme.SavePreference(data);}void LightClick(object sender,RoutedEventArgs e){Theme.Apply("light");Theme.SavePreference(data);}void WebsiteClick(object sender,RoutedEventArgs e){try{Process.Start(new ProcessStartInfo(brand.WebsiteUrl){UseShellExecute=true});}catch(Exception ex){Error(ex);}}
 void Error(Exception ex){StatusText.Text=ex.Message;MessageBox.Show(this,ex.Message,brand.Name,MessageBoxButton.OK,MessageBoxImage.Information);}

 void InitializeProduct(){EngineInfo.Text="PeaZip 11.4.0 provides the real raw file split/join engine. Every part and the complete original are additionally verified using SHA-256.\n\nThis app joins its own manifest sets. Raw third-party parts without a manifest are not accepted. No compression or encryption is applied. Up to 9,998 parts per set.";}
 /// <summary>
 /// For --sample, the destination is a "Parts" folder beside the sample and the value defaults to
 /// 25.
 /// </summary>
 Task OnLoadedProduct(){string? sample=Arg("--sample");if(sample!=null){SourcePath.Text=sample;DestinationPath.Text=Path.Combine(Path.GetDirectoryName(sample)!,"Parts");PartValue.Text="25";UpdateSource();}return Task.CompletedTask;}
 void ShowPanel(string p){SplitPanel.Visibility=p=="split"?Visibility.Visible:Visibility.Collapsed;JoinPanel.Visibility=p=="join"?Visibility.Visible:Visibility.Collapsed;SettingsPanel.Visibility=p=="settings"?Visibility.Visible:Visibility.Collapsed;}void SplitNavClick(object s,RoutedEventArgs e)=>ShowPanel("split");void JoinNavClick(object s,RoutedEventArgs e)=>ShowPanel("join");void SettingsNavClick(object s,RoutedEventArgs e)=>ShowPanel("settings");
 /// <summary>
 /// A missing file leaves SourceInfo unchanged. Example: 52,428,800 bytes shows "52,428,800 bytes ·
 /// 50 MiB".
 /// </summary>
 void UpdateSource(){if(File.Exists(SourcePath.Text)){long bytes=new FileInfo(SourcePath.Text).Length;SourceInfo.Text=$"{bytes:N0} bytes · {bytes/1048576.0:0.##} MiB · Original preserved";}}
 void BrowseSourceClick(object s,RoutedEventArgs e){var d=new OpenFileDialog{Title="Choose a file to split"};if(d.ShowDialog(this)==true){SourcePath.Text=d.FileName;UpdateSource();}}
 void BrowseDestinationClick(object s,RoutedEventArgs e){var d=new FolderPicker{Title="Choose an existing destination folder"};if(d.ShowDialog(this)==true)DestinationPath.Text=d.FolderName;}
 /// <summary>
 /// An unreadable or non-manifest file is ignored silently, including a null result. ManifestPath
 /// keeps the chosen name, but JoinPath is not changed.
 /// </summary>
 void BrowseManifestClick(object s,RoutedEventArgs e){var d=new OpenFileDialog{Title="Choose a File Split Join manifest",Filter="Split manifests|*.fsj.json|JSON files|*.json"};if(d.ShowDialog(this)==true){ManifestPath.Text=d.FileName;try{var m=JsonSerializer.Deserialize<Manifest>(File.ReadAllText(d.FileName));JoinPath.Text=Path.Combine(Path.GetDirectoryName(d.FileName)!,"Joined-"+m!.FileName);}catch{}}}
 void BrowseJoinClick(object s,RoutedEventArgs e){var d=new SaveFileDialog{Title="Choose a new joined filename",FileName=Path.GetFileName(JoinPath.Text),OverwritePrompt=true};if(d.ShowDialog(this)==true)JoinPath.Text=d.FileName;}

 /// <summary>
 /// All path and size inputs are locked during a run so the values in use cannot change underneath
 /// it.
 /// </summary>
 void Busy(bool active){SplitButton.IsEnabled=JoinButton.IsEnabled=!active;CancelSplitButton.IsEnabled=CancelJoinButton.IsEnabled=active;SourcePath.IsEnabled=DestinationPath.IsEnabled=PartValue.IsEnabled=SplitMode.IsEnabled=ManifestPath.IsEnabled=JoinPath.IsEnabled=!active;}
 /// <summary>
 /// Size mode (index 0) treats value as MiB. checked makes a huge value throw OverflowException,
 /// which lands in the generic catch. Count mode uses ceiling division: 100 bytes in 3 parts gives
 /// 1+99/3 = 34, so parts of 34, 34 and 32 bytes. An empty file gets size 1. A missing source
 /// throws from FileInfo.Length before any state changes. finally clears operation so later clicks
 /// work again.
 /// </summary>
 async void SplitClick(object s,RoutedEventArgs e){if(operation!=null)return;try{UpdateSource();if(!long.TryParse(PartValue.Text,out long value)||value<=0)throw new ArgumentException("Enter a positive whole number for the part size or count.");long length=new FileInfo(SourcePath.Text).Length;long size;if(SplitMode.SelectedIndex==0)size=checked(value*1048576);else{if(value>9998||length>0&&value>length)throw new ArgumentException("Choose 1–9,998 parts, no more than the number of file bytes.");size=length==0?1:1+(length-1)/value;}operation=new CancellationTokenSource();Busy(true);var progress=new Progress<(double value,string text)>(p=>{SplitProgress.Value=p.value;SplitProgressText.Text=StatusText.Text=p.text;});var manifest=await new SplitEngine(null).SplitAsync(SourcePath.Text,DestinationPath.Text,size,progress,operation.Token);ManifestPath.Text=manifest;var m=JsonSerializer.Deserialize<Manifest>(File.ReadAllText(manifest));JoinPath.Text=Path.Combine(DestinationPath.Text,"Joined-"+m!.FileName);StatusText.Text="Split complete · All parts verified";}catch(OperationCanceledException){StatusText.Text="Cancelled · Incomplete files removed";SplitProgress.Value=0;SplitProgressText.Text=StatusText.Text;}catch(Exception ex){SplitProgress.Value=0;SplitProgressText.Text="No completed parts saved";Error(ex);}finally{operation?.Dispose();operation=null;Busy(false);}}
 /// <summary>
 /// Same guard, progress and cleanup pattern as split, but the join path comes straight from the
 /// text box.
 /// </summary>
 async void JoinClick(object s,RoutedEventArgs e){if(operation!=null)return;try{operation=new CancellationTokenSource();Busy(true);var progress=new Progress<(double value,string text)>(p=>{JoinProgress.Value=p.value;JoinProgressText.Text=StatusText.Text=p.text;});await new SplitEngine(null).JoinAsync(ManifestPath.Text,JoinPath.Text,progress,operation.Token);}catch(OperationCanceledException){StatusText.Text="Cancelled · Incomplete output removed";JoinProgress.Value=0;JoinProgressText.Text=StatusText.Text;}catch(Exception ex){JoinProgress.Value=0;JoinProgressText.Text="Join stopped · No completed output saved";Error(ex);}finally{operation?.Dispose();operation=null;Busy(false);}}
 void CancelClick(object s,RoutedEventArgs e)=>operation?.Cancel();
 /// <summary>
 /// While a run is active, closing only requests cancellation and keeps the window open. Once
 /// finally clears operation, a second close succeeds.
 /// </summary>
 void WindowClosing(object sender,System.ComponentModel.CancelEventArgs e){if(operation!=null){operation.Cancel();e.Cancel=true;StatusText.Text="Cancelling safely… Close again when finished.";}}
}
