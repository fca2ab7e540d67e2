using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Shark")]
[assembly: AssemblyDescription("The Art of Application Development")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyProduct("Shark")]
[assembly: AssemblyCopyright("Example Author")]
[assembly: AssemblyTrademark("Example Author")]

[assembly: ComVisible(false)]
[assembly: Guid("8f6c9bef-6c50-4ebc-a514-08f501abcd02")]
[assembly: CLSCompliant(true)]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0.0")]
