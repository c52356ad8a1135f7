/*
 * The add-in assembly's version attributes: the cube connection names its file version in the
 * connection string's Application Name, and the About box shows the assembly version.
 */
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
