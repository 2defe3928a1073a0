using System.Reflection;

[assembly: AssemblyProduct("Yahhoo!Widget楽々ツール")]
[assembly: AssemblyVersion("1.0.0.0")]
