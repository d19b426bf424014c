using System.Reflection;
using System.Runtime.InteropServices;


[assembly: AssemblyTitle("DALRALIA-UAQ Utility")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Sample Automation")]
[assembly: AssemblyProduct("DALRALIA-UAQ Utility")]
[assembly: AssemblyCopyright("Copyright © Sample Automation 2019-2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]


[assembly: ComVisible(false)]


[assembly: Guid("1d9f1169-6f18-4acd-8750-2f9f57d7f064")]


[assembly: AssemblyVersion("4.0.16.0")]
