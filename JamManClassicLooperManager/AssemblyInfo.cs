using System.Reflection;

[assembly: AssemblyTitle("JamMan \"Classic\" Looper Manager")]
[assembly: AssemblyVersion("1.0")]
