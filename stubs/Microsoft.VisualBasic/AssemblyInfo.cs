// Stands in for Microsoft's Microsoft.VisualBasic.dll on Mono, with only the members the project calls.
using System.Reflection;

[assembly: AssemblyTitle("Microsoft.VisualBasic")]
[assembly: AssemblyVersion("10.0.0.0")]
