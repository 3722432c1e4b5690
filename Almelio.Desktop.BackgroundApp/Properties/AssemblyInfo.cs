using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Almelio Background App")]
[assembly: AssemblyProduct("Almelio")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Almelio.Tests")]
