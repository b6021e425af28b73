namespace Sharp.UnusedReferences
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using EnvDTE;
    using Sharp.AssemblyUtilities;
    using VSLangProj;
    using System.IO;

    /// <summary>
    /// Defines additions for System.Collections.Generic.List"T"
    /// 
    /// </summary>
    internal static class Extensions
    {

        /// <summary>  Gets extensions for compilation assembly path storage. </summary>
        public static String GetAssemblyPath(this Project ProjectInstance, Configuration ConfigurationInstance)
        {
            // use the VSLangProj.ProjectConfigurationPropertiesClass is configuration supports it
            // because VSLangProj.ProjectConfigurationPropertiesClass is a more accurate information
            // source about where the assembly is physically stored on the disk
            if (ConfigurationInstance is VSLangProj.ProjectConfigurationProperties)
            {
                // use VSLangProj.ProjectConfigurationPropertiesClass here; its OutputPath is the
                // output folder, relative to the project's folder unless rooted
                return Path.Combine(Path.GetDirectoryName(ProjectInstance.FullName), ((VSLangProj.ProjectConfigurationProperties)ConfigurationInstance).OutputPath, GetOutputFileName(ProjectInstance, ConfigurationInstance));
            }
            // if VSLangProj.ProjectConfigurationPropertiesClass is not available next
            // try to determine the path of the assembly as accurate as possible
            // which must be either a combination of the outputdir and the outputfilename
            // but it may also be an independend filepath in case of a Web Project
            // - therefore we check if the outputpath is independed of the project path
            // - if it is, the outputpath is returned
            // - if not, the outputpath and the outputfilename is combined to return the filepath
            Property outputPathProperty = ItemByName(ConfigurationInstance.Properties, "OutputPath");
            // No OutputPath property means no path can be found, so empty is returned rather than
            // a guess.
            if (outputPathProperty == null)
            {
                // if the OutputPath property is null, we cannot get the path
                // this may be the case if no project is set up, yet on a dynamic language project
                return string.Empty;
            }
            // The file name is read before the path checks, so each later branch can append it.
            String strAssemblyFileName = GetOutputFileName(ProjectInstance, ConfigurationInstance);
            if (string.IsNullOrEmpty(strAssemblyFileName))
            {
                // if the outputfilename is empty, the assembly file cannot exist
                // this is - for example - the case if the project is not yet built
                return string.Empty;
            }
            // test if the path is rooted, that means it refers to an absolute file path
            String strAssemblyPath = Convert.ToString(outputPathProperty.Value);
            // Absolute output directories are combined directly with the file name, for example
            // C:\out and App.dll give C:\out\App.dll.
            if (Path.IsPathRooted(strAssemblyPath))
            {
                // if the OutputPath property is an absolute file path, combining makes no sense
                return Path.Combine(strAssemblyPath, strAssemblyFileName);
            }
            // File path not rooted, here we have to build it
            // try to find if the path contains the current project path and remove it
            // result: leaving only the current project dependent path to build the file path with AssemblyFileName
            if (strAssemblyPath.StartsWith(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString()))
            {
                // we skip the path combination, cause otherwise we get a project path instead of an assembly file path
                return Path.Combine(strAssemblyPath, strAssemblyFileName);
            }
            // Only paths that contain "..\" are resolved against the project file; other relative
            // paths take the plain join below.
            if (strAssemblyPath.IndexOf("..\\") != -1)
            {
                // to get an exact assembly path regarding the OutputPath property,
                // which can also be a relative path like ..\..\bin\Debug or similar
                // first we need to create the absolute path using the project's root folder
                // second append the assemblyfile at the end to get a working assembly file path
                // without this, the platform sometimes gets it wrong
                return Path.Combine(Helper.ConvertToAbsolute(ProjectInstance.FullName, strAssemblyPath), strAssemblyFileName);
            }
            // finally return a path for dynamic language projects (OutputPath = bin and no actual project-file set up)
            return string.Format(@"{0}\{1}\{2}", Path.GetDirectoryName(ProjectInstance.FullName), strAssemblyPath.TrimEnd('\\', '/'), strAssemblyFileName);
        }

         /// <summary>  Gets the property with the given name, or null if there is none. </summary>
       public static EnvDTE.Property ItemByName(this EnvDTE.Properties PropertiesInstance, String Name)
        {
            // Names are compared with ordinal case-sensitive equality, and the first match wins.
            foreach (Property property in PropertiesInstance)
            {
                if (property.Name == Name)
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>  Gets extensions for output file name storage. </summary>
        public static string GetOutputFileName(this EnvDTE.Project ProjectInstance, EnvDTE.Configuration ConfigurationInstance)
        {
            // try if the project has a property called OutputFileName
            Property outputFileNameProperty = ItemByName(ProjectInstance.Properties, "OutputFileName");
            // Projects lacking OutputFileName build the name from ItemName and ConfigurationType
            // instead.
            if (outputFileNameProperty == null)
            {
                // if OutputFileName is not available, try using ItemName
                Property itemNameProperty = ItemByName(ProjectInstance.Properties, "ItemName");
                if (itemNameProperty == null)
                {
                    return String.Empty;
                }
                Property outputTypeProperty = ItemByName(ConfigurationInstance.Properties, "ConfigurationType");
                if (outputTypeProperty == null)
                {
                    return string.Empty;
                }
                // create the filename based on the item name and the output type (exe=.exe, library=.dll, staticlibrary=.lib)
                // if the outputtype does not match, return an empty string
                switch (Convert.ToInt16(outputTypeProperty.Value))
                {
                    case 1: return String.Format(@"{0}.exe", itemNameProperty.Value);
                    case 2: return String.Format(@"{0}.dll", itemNameProperty.Value);
                    case 4: return String.Format(@"{0}.lib", itemNameProperty.Value);
                    default:
                        // if the type cannot be resolved, we cannot get the filename
                        return string.Empty;
                }
            }
            // return the output file name directly
            return Convert.ToString(outputFileNameProperty.Value);
        }

        /// <summary>  Gets extensions for referenced assemblies as Assemblies storage. </summary>
        public static AssemblyName[] GetReferencedAssemblies(this EnvDTE.Project ProjectInstance, EnvDTE.Configuration ConfigurationInstance, AssemblyName[] ScanExcludedAssemblies)
        {
            // get the path to the output assembly
            String strAssemblyPath = GetAssemblyPath(ProjectInstance, ConfigurationInstance);
            // create an environment which is isolated from ourself to prevent a system exception 
            // note: if the loader locks on AppDomain and its Assembly list, the platform gets 
            //       unstable and does not even allow a drag&drop operation anymore since it is blocked
            //       thus we're using a LongLiving=true isolation to load and query the assembly within
            //       a different Application Domain
            using (var isolatedLoader = new AssemblyIsolatedLoader(strAssemblyPath, true, false, true, ScanExcludedAssemblies))
            {
                // return the used assemblies
                return isolatedLoader.UsedAssemblies;
            }
        }

        /// <summary>  Gets extensions for referenced assemblies as Assemblies storage. </summary>
        public static AssemblyName[] GetReferencedAssemblies(this EnvDTE.Project ProjectInstance, AssemblyName[] ScanExcludedAssemblies)
        {
            // create a list for Assemblies
            var assemblyNameAssembliesList = new System.Collections.Generic.List<AssemblyName>();
            // list to add the assemblies
            foreach (EnvDTE.Configuration configuration in ProjectInstance.ConfigurationManager)
            {
                // Results are merged across every build configuration, so a reference used only in
                // Release still counts as used.
                foreach (AssemblyName assmNameItem in GetReferencedAssemblies(ProjectInstance, configuration, ScanExcludedAssemblies))
                {
                    // avoid adding the assemblies twice
                    if (!assemblyNameAssembliesList.ContainsEx(assmNameItem))
                    {
                        assemblyNameAssembliesList.Add(assmNameItem);
                    }
                }
            }
            return assemblyNameAssembliesList.ToArray();
        }

        /// <summary>  Gets extensions for referenced assemblies as Strings storage. </summary>
        public static string[] GetReferencedAssembliesAsStrings(this EnvDTE.Project ProjectInstance, EnvDTE.Configuration ConfigurationInstance, AssemblyName[] ScanExcludedAssemblies)
        {
            // create a list for the assemblies as strings
            var assemblyNameList = new System.Collections.Generic.List<String>();
            // get the referenced assemblies as AssemblyName objects
            foreach (AssemblyName assemblyName in GetReferencedAssemblies(ProjectInstance, ConfigurationInstance, ScanExcludedAssemblies))
            {
                // add the name only to the list
                assemblyNameList.Add(assemblyName.Name);
            }
            return assemblyNameList.ToArray();
        }

        /// <summary>  Gets extensions for referenced assemblies as Strings storage. </summary>
        public static string[] GetReferencedAssembliesAsStrings(this EnvDTE.Project ProjectInstance, AssemblyName[] ScanExcludedAssemblies)
        {
            // create a list for the assemblies as strings
            var assemblyNameList = new System.Collections.Generic.List<String>();
            // get the referenced assemblies as AssemblyName objects
            foreach (EnvDTE.Configuration configuration in ProjectInstance.ConfigurationManager)
            {
                // Merging by simple name makes one used name cover every version and culture of
                // that assembly.
                foreach (string strAssemblyNameItem in GetReferencedAssembliesAsStrings(ProjectInstance, configuration, ScanExcludedAssemblies))
                {
                    // avoid adding the same string twice
                    if (!assemblyNameList.Contains(strAssemblyNameItem))
                    {
                        assemblyNameList.Add(strAssemblyNameItem);
                    }
                }
            }
            return assemblyNameList.ToArray();
        }

        /// <summary> Gets a list of the assemblies and their names. </summary>
        /// <param name="list">System.Collections.Generic.List"T"</param>
        /// <param name="Name">The name of the assembly to query </param>
        /// <returns>True on success, False otherwise.</returns>
        public static bool ContainsEx(this System.Collections.Generic.List<AssemblyName> list, AssemblyName Name)
        {
            // loop through all items and check if the namespace matches
            foreach (AssemblyName item in list)
            {
                // FullName includes version, culture and public key token, so two versions of the
                // same assembly count as different.
                if (item.FullName == Name.FullName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary> Tells whether the list holds the reference node's name.</summary>
        /// <param name="list">System.Collections.Generic.List"T"</param>
        /// <param name="Rf">The reference node.</param>
        /// <returns>True on success, False otherwise.</returns>
        public static bool ContainsEx(this System.Collections.Generic.List<AssemblyName> list, IVsHierarchyWrapper Rf)
        {
            // loop through all items and check if the namespace matches
            foreach (AssemblyName item in list)
            {
                // Only the simple name is compared with the hierarchy node name, so the reference
                // node must carry the bare assembly name for a match.
                if (item.Name == Rf.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary> Tells whether the list holds the reference node's name.</summary>
        /// <param name="list">System.Collections.Generic.List"T"</param>
        /// <param name="Rf">The reference node.</param>
        /// <returns>True on success, False otherwise.</returns>
        public static bool ContainsEx(this System.Collections.Generic.List<string> list, IVsHierarchyWrapper Rf)
        {
            // loop through all items and check if the namespace matches
            foreach (string item in list)
            {
                // Ordinal case-sensitive equality; a name that differs only in letter case does
                // not match.
                if (item == Rf.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>  Adds a Range of extended Assemblys to the System.Collections.Generic.List"T". </summary>
        public static void AddRangeEx(this System.Collections.Generic.List<AssemblyName> list, System.Collections.Generic.IEnumerable<AssemblyName> collection)
        {
            // loop through all items and --if not already added-- add the item
            foreach (AssemblyName item in collection)
            {
                // check if the namespace is already in the list
                // if not, add the value
                if (!ContainsEx(list, item))
                {
                    // Duplicates are found by FullName, so only exact identity matches are
                    // skipped.
                    list.Add(item);
                }
            }
        }

        /// <summary>  Adds a Range of extended Strings System.Collections.Generic.List"T". </summary>
        public static void AddRangeEx(this System.Collections.Generic.List<string> list, System.Collections.Generic.IEnumerable<String> collection)
        {
            // loop through all items and add the item if it is not already added
            foreach (string item in collection)
            {
                // check whether the item is already in the list or not
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
        }



    }
}
