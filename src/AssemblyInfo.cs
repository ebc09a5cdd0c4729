#region Using directives
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using System.Security;
using System.Windows;
#endregion

[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCopyright("Copyright © WellaRia Corporation 2007")]
[assembly: AssemblyCompany("WellaRia Corporation")]
[assembly: AssemblyProduct("jClip")]
[assembly: AssemblyTitle("jClip 1")]
[assembly: AssemblyDescription("This mutant widget works with iTunes!")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("2.0.0.0")]

[assembly: CLSCompliant(true)]
[assembly: AssemblyTrademark("")]
[assembly: CompilationRelaxations(CompilationRelaxations.NoStringInterning)]
[assembly: AssemblyDelaySign(false)]
[assembly: AssemblyKeyFile("jClip.snk")]
[assembly: AllowPartiallyTrustedCallers]
[assembly: ThemeInfo(ResourceDictionaryLocation.SourceAssembly, ResourceDictionaryLocation.SourceAssembly)]
