using System;
using System.IO;
using System.Reflection;
using Sharp.AssemblyUtilities;

namespace Sharp.Examples
{
    /// <summary>
    /// Prints the assemblies that each assembly named on the command line uses, one full name a
    /// line, as AssemblyIsolatedLoader finds them.
    /// </summary>
    public static class ScanAssemblies
    {
        public static int Main(string[] args)
        {
            foreach (string path in args)
            {
                Console.WriteLine(path + ":");
                using (var loader = new AssemblyIsolatedLoader(Path.GetFullPath(path), true, false, true, new AssemblyName[0]))
                {
                    foreach (AssemblyName name in loader.UsedAssemblies)
                    {
                        Console.WriteLine(name.FullName);
                    }
                }
            }
            return 0;
        }
    }
}
