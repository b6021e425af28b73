/*
 * Runs inside the separate application domain that AssemblyIsolatedLoader creates, and is reached
 * there through a proxy across the domain boundary. The path-based GetUsedAssemblies builds a
 * UsedReferencesScanner for the file, runs its full scan and filters what it reports. The obsolete
 * overload instead loads one assembly for reflection only and returns the references it declares.
 * ApplicationBase must be set before that overload is called, because the overload builds its file
 * path from it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Sharp.AssemblyUtilities
{
    [Serializable]
    class AssemblyLoader : MarshalByRefObject
    {
        /// <summary>
        /// A null lease keeps the proxy held by the creating domain usable for as long as that
        /// domain holds it, instead of letting it expire between calls.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            // Returning null designates an infinite non-expiring lease.
            return null;
        }

        string applicationBase;
        internal string ApplicationBase
        {
            get { return applicationBase; }
            set { applicationBase = value; }
        }

        /// <summary>
        /// Leaves out the names in ScanExcludedAssemblies, compared by full name, and, with
        /// ExcludeGACAssemblies, the assemblies that load from the GAC.
        /// </summary>
        internal AssemblyName[] GetUsedAssemblies(String path, bool ExcludeGACAssemblies, AssemblyName[] ScanExcludedAssemblies)
        {
            UsedReferencesScanner scanner = new UsedReferencesScanner(path);
            scanner.Scan();
            // Example: if the scanner reports A and B and ScanExcludedAssemblies holds B's exact
            // full name, only A is returned, while a B with a different version would stay.
            // IsGACAssembly is called only when ExcludeGACAssemblies is true.
            return scanner.UsedReferences.Where(Name => !ScanExcludedAssemblies.Any(Excluded => Excluded.FullName == Name.FullName) && !(ExcludeGACAssemblies && IsGACAssembly(Name))).ToArray();
        }

        /// <summary>
        /// False for an assembly that cannot be loaded at all.
        /// </summary>
        private static bool IsGACAssembly(AssemblyName Name)
        {
            try
            {
                // The assembly is loaded for reflection only, by full name, just to read
                // GlobalAssemblyCache.
                return Assembly.ReflectionOnlyLoad(Name.FullName).GlobalAssemblyCache;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [Obsolete("obsolete", false)]
        internal AssemblyName[] GetUsedAssemblies(AssemblyName Name, bool ExcludeFrameworkAssemblies, bool ExcludeGACAssemblies )
        {

            Assembly assembly = null;
            // A .dll next to ApplicationBase wins, and only when none exists is the assembly
            // resolved by its full name.
            var Path = System.IO.Path.Combine(ApplicationBase, Name.Name + ".dll");
            if (System.IO.File.Exists(Path))
            {
                assembly = Assembly.ReflectionOnlyLoadFrom(Path);
            }
            else
            {
                assembly = Assembly.ReflectionOnlyLoad(Name.FullName);
            }
            // Either exclusion returns an empty array, not null, so a caller can iterate the
            // result without a check.
            if (ExcludeGACAssemblies && assembly.GlobalAssemblyCache)
            {
                return new AssemblyName[0];
            }
            else if (ExcludeFrameworkAssemblies && Microsoft.Build.Tasks.Deployment.ManifestUtilities.AssemblyIdentity.FromAssemblyName(assembly.FullName).IsFrameworkAssembly)
            {
                return new AssemblyName[0];
                
            }

            return assembly.GetReferencedAssemblies();
        }
    }
}
