using System.Reflection;
using System.Runtime.CompilerServices;

// サービスのファイルバージョン (GetServiceVersion が返す。App.config の ServerVersion と同じ)
[assembly: AssemblyFileVersion("3.11.0.0")]

// テストはサービスと同じ FuncData (VsddWcfService.CreateFuncData) で処理を実行する
[assembly: InternalsVisibleTo("Tests")]
