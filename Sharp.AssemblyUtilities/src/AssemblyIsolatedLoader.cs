using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;

namespace Sharp.AssemblyUtilities
{
    /// <summary>
    /// Runs the scan in a separate AppDomain so the loaded assemblies can be released by unloading
    /// that domain in Dispose.
    /// </summary>
    [Serializable]
    public class AssemblyIsolatedLoader : IDisposable
    {
        private AssemblyLoader Loader;

        private string stringDomainName;
        private AssemblyName[] AssemblyNamesUsed = null;
        private bool IsDisposed = false;
        private bool treatMultiVersionAssembliesAsOneAssembly;
        private bool excludeFrameworkAssemblies;
        private bool excludeGACAssemblies;
        private string assemblyPath;
        private string applicationBase;
        private AssemblyName[] scanExcludedAssemblies;
        private AppDomain domain;
        
        public AssemblyIsolatedLoader(string AssemblyPath, bool ExcludeFrameworkAssemblies, bool ExcludeGACAssemblies, bool TreatMultiVersionAssembliesAsOneAssembly, AssemblyName[] ScanExcludedAssemblies)
        {
            this.AssemblyPath = AssemblyPath;
            // The domain's friendly name is the assembly path.
            this.stringDomainName = AssemblyPath;
            this.ExcludeFrameworkAssemblies = ExcludeFrameworkAssemblies;
            this.ExcludeGACAssemblies = ExcludeGACAssemblies;
            this.scanExcludedAssemblies = ScanExcludedAssemblies;
            this.ApplicationBase = Path.GetDirectoryName(AssemblyPath);
            this.TreatMultiVersionAssembliesAsOneAssembly = TreatMultiVersionAssembliesAsOneAssembly;
            Initialize();
        }

        /// <summary>
        /// Handles resolve events for both domains: first by display name, then by simple name from
        /// this tool's own directory. When neither finds it, it answers null, so the next handler
        /// (the scanner's, which probes the inspected file's directory) gets its turn. A request
        /// from a reflection-only assembly is answered with a reflection-only load.
        /// </summary>
        private Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            //This will recursively raise AssemblyResolve event again, so:
            WireUnwireEventsHandlers(false);

            bool reflectionOnly = args.RequestingAssembly != null && args.RequestingAssembly.ReflectionOnly;
            Assembly assembly = null;
            try
            {
                // Assembly.Load can raise AssemblyResolve again; with the handlers unwired, a
                // missing assembly throws here instead of recursing.
                assembly = reflectionOnly ? Assembly.ReflectionOnlyLoad(args.Name) : Assembly.Load(args.Name);
                if (assembly != null)
                {
                    WireUnwireEventsHandlers(true);
                    return assembly;
                }
            }
            catch
            {
            }

            //If it fails loading it, try to load it from the directory of this application:
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + args.Name.Split(',')[0].Trim() + ".dll";
            try
            {
                assembly = File.Exists(path) ? (reflectionOnly ? Assembly.ReflectionOnlyLoadFrom(path) : Assembly.LoadFrom(path)) : null;
            }
            finally
            {
                // Wired again even when that file fails to load, so later resolves are still handled.
                WireUnwireEventsHandlers(true);
            }

            return assembly;

        }

        public bool TreatMultiVersionAssembliesAsOneAssembly
        {
            get { return treatMultiVersionAssembliesAsOneAssembly; }
            private set { treatMultiVersionAssembliesAsOneAssembly = value; }
        }
        public bool ExcludeFrameworkAssemblies
        {
            get { return excludeFrameworkAssemblies; }
            private set { excludeFrameworkAssemblies = value; }
        }
        public bool ExcludeGACAssemblies
        {
            get { return excludeGACAssemblies; }
            private set { excludeGACAssemblies = value; }
        }
        public string AssemblyPath
        {
            get { return assemblyPath; }
            private set { assemblyPath = value; }
        }
        public string ApplicationBase
        {
            get { return applicationBase; }
            private set { applicationBase = value; }
        }
        public AppDomain AppDomain
        {
            get { return domain; }
            private set { domain = value; }
        }
        /// <summary>
        /// Computed on the first read in the other domain and cached; later reads do not rescan.
        /// The scan-excluded assemblies and, with ExcludeGACAssemblies, those from the GAC are
        /// left out.
        /// </summary>
        public AssemblyName[] UsedAssemblies
        {
            get
            {
                if (this.AssemblyNamesUsed == null)
                {
                    this.AssemblyNamesUsed = Loader.GetUsedAssemblies(AssemblyPath, ExcludeGACAssemblies, scanExcludedAssemblies);
                }
                return AssemblyNamesUsed;
            }
        }

        private void Initialize()
        {
            // The new domain's base is this tool's directory, so AssemblyLoader can be created
            // there from this assembly; the inspected file's directory is passed separately.
            AppDomain = AppDomain.CreateDomain(stringDomainName, AppDomain.CurrentDomain.Evidence, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AppDomain.CurrentDomain.RelativeSearchPath, AppDomain.CurrentDomain.ShadowCopyFiles);
            WireUnwireEventsHandlers(true);
            // Returns a proxy; the scanner runs in the new domain and only the AssemblyName array
            // crosses back.
            Loader = (AssemblyLoader)AppDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(AssemblyLoader).FullName);
            Loader.ApplicationBase = this.ApplicationBase;
        }

        private void WireUnwireEventsHandlers(bool Wire)
        {
            if (Wire)
            {
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
            }
            else
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
            }
        }

        // Program-level mutex
        private static volatile Object Mutex = new Object();

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // Synchronize Unload method to ensure that only one thread will try to unload AppDomain and dispose of the loader:
                 bool gotLock = false;
                 try
                 {
                        // The lock is static, so unloads from all instances are serialized.
                        Monitor.Enter(Mutex, ref gotLock);
                        if (AppDomain != null)
                        {
                            WireUnwireEventsHandlers(false);
                            // Handlers are removed first so the unloaded domain leaves no
                            // delegates on the current domain.
                            AppDomain.Unload(AppDomain);
                        }
                        this.IsDisposed = true;
                 }
                 finally
                 {
                     
                     // Ensure that the lock will be released
                     if (gotLock == true)
                        Monitor.Exit(Mutex);
                 }
                
            }
        }
    }
}
