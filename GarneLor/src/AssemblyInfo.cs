using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// 通用信息
[assembly: AssemblyTitle(RevisionClass.AssemblyDesc)]
[assembly: AssemblyDescription(RevisionClass.FullVersionInfo)]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("AlroLio")]
[assembly: AssemblyProduct("AlroLio")]
[assembly: AssemblyCopyright("Copyright ©  2016")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyInformationalVersion(RevisionClass.FullVersionInfo)]

[assembly: Guid("01d1e75c-fdbd-4fe2-8bd6-b2424267f564")]
