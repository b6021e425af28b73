/*
 * Walks an assembly through reflection and its IL to collect the other assemblies it uses. Scan
 * records every reference the assembly declares, then starts from each type it defines. Every
 * type, member, attribute, parameter, local and IL operand it reaches is fed back into the
 * overloaded Scan methods, and the dictionaries checked by CheckScanning stop any repeat visit. A
 * type from another assembly adds that assembly to the result and is not explored further, while
 * types of the inspected assembly have their members walked. UsedReferences reads that result, so
 * it holds something useful only after Scan has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using SDILReader;
using System.Runtime.CompilerServices;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;

namespace Sharp.AssemblyUtilities
{
    /// <summary>
    /// Only ReportUnneededForRun makes a constructor's declaring type also pull in its field types,
    /// and optionally its static constructors, through ScanEssentials.
    /// </summary>
    internal enum ScanMode
    {
        ReportUnneededForBuild, ReportUnneededForRun
   }

    internal class UsedReferencesScanner
    {
        private ScanMode usageScanMode;
        private string assemblyPath;
        private string assemblyFullName;
        /// <summary>
        /// Read only by ScanEssentials, so it has an effect only in ReportUnneededForRun mode.
        /// </summary>
        private bool scanChainedStaticConstructors;
        /// <summary>
        /// When true, the locals and IL of methods declared outside the inspected assembly are not
        /// read, and only their declaring type, parameters and return type are scanned.
        /// </summary>
        private bool readMethodBaseBodyInInspectedAssemblyOnly;
        private Assembly inspectedAssembly;

        public bool ScanChainedStaticConstructors
        {
            get { return scanChainedStaticConstructors; }
            private set { scanChainedStaticConstructors = value; }
        }
        public bool ReadMethodBaseBodyInInspectedAssemblyOnly
        {
            get { return readMethodBaseBodyInInspectedAssemblyOnly; }
            private set { readMethodBaseBodyInInspectedAssemblyOnly = value; }
        }
        public ScanMode UsageScanMode
        {
            get { return usageScanMode; }
            private set { usageScanMode = value; }
        }
        public string AssemblyPath
        {
            get { return assemblyPath; }
            private set { assemblyPath = value; }
        }
        public string AssemblyFullName
        {
            get { return assemblyFullName; }
            private set { assemblyFullName = value; }
        }
        public Assembly InspectedAssembly
        {
            get { return inspectedAssembly; }
            private set { inspectedAssembly = value; }
        }

        public AssemblyName[] UsedReferences
        {
            get
            {
                // Each assembly appears once, because entries are keyed by full name, and the
                // order is the dictionary's enumeration order.
                return ListOfScannedAssemblies.Values.ToArray();
            }
        }

        /// <summary>
        /// LoadFile runs in the chained constructor call before this body, so the resolve handler
        /// attached below serves dependency requests during the scan, not the initial load. This
        /// constructor scans IL only in the inspected assembly, uses build mode and does not follow
        /// static constructors.
        /// </summary>
        public UsedReferencesScanner(string AssemblyPath) : this(Assembly.LoadFile(AssemblyPath), false, true, ScanMode.ReportUnneededForBuild)
        {
            this.AssemblyPath = AssemblyPath;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
        }

        /// <summary>
        /// Keyed by assembly full name, and the values are the names UsedReferences returns.
        /// </summary>
        private Dictionary<string, AssemblyName> ListOfScannedAssemblies = new Dictionary<string, AssemblyName>();
        /// <summary>
        /// Visited sets keyed by GetUniqueName, one per member kind, with unused null values.
        /// CheckScanning chooses among them, and nested types and other kinds share
        /// ListOfScannedOthers.
        /// </summary>
        private Dictionary<string, string> ListOfScannedConstructors = new Dictionary<string, string>();
        private Dictionary<string, string> ListOfScannedEvents = new Dictionary<string, string>();
        private Dictionary<string, string> ListOfScannedFields = new Dictionary<string, string>();
        private Dictionary<string, string> ListOfScannedMethods = new Dictionary<string, string>();
        private Dictionary<string, string> ListOfScannedProperties = new Dictionary<string, string>();
        private Dictionary<string, string> ListOfScannedTypeInfos = new Dictionary<string, string>();
        private Dictionary<string, string> ListOfScannedOthers = new Dictionary<string, string>();
        /// <summary>
        /// Types already handled by ScanEssentials, kept apart from the type set so the same type
        /// can be walked once and essential-scanned once.
        /// </summary>
        private Dictionary<string, string> ListOfScannedEssentials = new Dictionary<string, string>();

        public UsedReferencesScanner(Assembly InspectedAssembly, bool ScanChainedStaticConstructors, bool ReadMethodBaseBodyInInspectedAssemblyOnly, ScanMode UsageScanMode)
        {
            this.InspectedAssembly = InspectedAssembly;
            this.ScanChainedStaticConstructors = ScanChainedStaticConstructors;
            this.ReadMethodBaseBodyInInspectedAssemblyOnly = ReadMethodBaseBodyInInspectedAssemblyOnly;
            this.UsageScanMode = UsageScanMode;
        }

        private Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            return Assembly.LoadFrom(Path.GetDirectoryName(AssemblyPath) + @"\" + args.Name.Split(',')[0].Trim() + ".dll");
        }

        public void Scan()
        {
            Scan(InspectedAssembly);
        }

        private void Scan(Assembly AssemblyInstance)
        {
            // Stored so that GetAssembly and MethodBodyShouldBeScanned can tell the inspected
            // assembly's own types from foreign ones.
            AssemblyFullName = AssemblyInstance.FullName;
            AssemblyName[] asms = AssemblyInstance.GetReferencedAssemblies();
            foreach (AssemblyName asm in asms)
            {
                // Every declared reference enters the result up front, whether or not any of its
                // types is reached later.
                ListOfScannedAssemblies.Add(asm.FullName, asm);
            }
            
            // Assembly-level attributes contribute their constructor and argument types.
            Scan(AssemblyInstance.GetCustomAttributesData());

            Type[] types = AssemblyInstance.GetTypes();
            foreach (Type type in types)
            {
                Scan(type);
            }
        }

        private void Scan(Type TypeInstance, bool ScanEssentialMembers = false)
        {
            // This runs on every visit, before the repeat check, so a recorded construction still
            // rescans its arguments, and their own repeat check stops there. Example: reaching a
            // Dictionary of String to Foo scans String and Foo.
            if (TypeInstance.IsGenericType)
            {
                Type[] genericArgumentsTypes = TypeInstance.GetGenericArguments();
                foreach (Type genericArgumentsType in genericArgumentsTypes)
                {
                    Scan(genericArgumentsType);
                }
            }
            // Also placed before the repeat check, so a type walked earlier still gets its
            // essentials scanned the first time one of its constructors is reached, with
            // ScanEssentials keeping its own set.
            if (ScanEssentialMembers && UsageScanMode == ScanMode.ReportUnneededForRun)
            {
                ScanEssentials(TypeInstance);
            }
            if (!CheckScanning(TypeInstance))
            {
                return;
            }
            LogMessage(TypeInstance.FullName);

            // Base types and interfaces are followed even for foreign types, so their chains can
            // bring in further assemblies.
            if (TypeInstance.BaseType != null)
            {
                Scan(TypeInstance.BaseType);
            }
            Type[] interfaces = TypeInstance.GetInterfaces();
            foreach (Type Interface in interfaces)
            {
                Scan(Interface);
            }
            
            // GetAssembly both tests and records. A foreign type's assembly is added to the result
            // and its members are skipped, which keeps deep walks inside the inspected assembly.
            if (GetAssembly(TypeInstance))
            {
                Scan(TypeInstance.GetCustomAttributesData());

                // DeclaredOnly leaves out inherited members, which are reached when the base type
                // is walked, and only if that base type belongs to the inspected assembly.
                MemberInfo[] members = TypeInstance.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (MemberInfo InfoInstance in members)
                {
                    Scan(InfoInstance);
                    Scan(InfoInstance.GetCustomAttributesData());
                }

                Type[] nestedTypes = TypeInstance.GetNestedTypes(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (Type nestedType in nestedTypes)
                {
                    Scan(nestedType);
                }
            }
        }

        private void Scan(MemberInfo MemberInfoInstance)
        {
            // Types, nested ones included, are routed to the type overload, which keeps its own
            // dedupe.
            if (MemberInfoInstance.MemberType == MemberTypes.TypeInfo || MemberInfoInstance.MemberType == MemberTypes.NestedType)
            {
                Scan((Type)MemberInfoInstance);
            }
            else
            {
                // Members other than types are checked by kind and unique name, so each overload
                // is walked once and recursive call chains end.
                if (!CheckScanning(MemberInfoInstance))
                {
                    return;
                }
                LogMessage(MemberInfoInstance.GetUniqueName());
                // Events and other kinds are only recorded and not explored.
                if (MemberInfoInstance.MemberType == MemberTypes.Field)
                {
                    Scan((FieldInfo)MemberInfoInstance);
                }
                else if (MemberInfoInstance.MemberType == MemberTypes.Property)
                {
                    Scan((PropertyInfo)MemberInfoInstance);
                }
                else if (MemberInfoInstance is MethodBase)
                {
                    Scan((MethodBase)MemberInfoInstance);
                }
            }
        }

        private void Scan(PropertyInfo PropertyInfoInstance)
        {
            Scan(PropertyInfoInstance.PropertyType);
        }

        private void Scan(MethodBase MethodBaseInstance)
        {
            // Visiting a method also walks its declaring type. The flag is true only for
            // constructors, which in run mode triggers ScanEssentials on that type.
            Scan(MethodBaseInstance.DeclaringType, MethodBaseInstance.MemberType == MemberTypes.Constructor);

            foreach (ParameterInfo parameter in MethodBaseInstance.GetParameters())
            {
                Scan(parameter.GetCustomAttributesData());
                Scan(parameter.ParameterType);
            }

            if (MethodBaseInstance is MethodInfo)
            {
                Scan(((MethodInfo)MethodBaseInstance).ReturnType);
            }

            MethodBody body = MethodBaseInstance.GetMethodBody();
            // Methods without a body, such as abstract or extern ones, stop at their signature.
            // Locals and IL are read only when MethodBodyShouldBeScanned allows it.
            if (body!=null && MethodBodyShouldBeScanned(MethodBaseInstance))
            {
                Scan(body);
            
                // IL reading failures are swallowed so one unreadable body cannot abort the whole
                // scan; a failure while scanning one operand skips only that operand.
                try
                {
                    MethodBodyReader reader = new MethodBodyReader(MethodBaseInstance);
                    foreach (ILInstruction i in reader.instructions)
                    {
                        try
                        {
                            if (i.Operand != null)
                            {
                                // A MemberInfo operand re-enters the member walk, and any other
                                // non-null operand contributes only the type of the operand object
                                // itself.
                                if (i.Operand is MemberInfo)
                                {
                                    Scan((MemberInfo)i.Operand);
                                }
                                else
                                {
                                    Scan(i.Operand.GetType()); //Because of some instructions
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }


        }

        private void Scan(MethodBody MethodBodyInstance)
        {
            foreach (LocalVariableInfo local in MethodBodyInstance.LocalVariables)
            {
                Scan(local);
            }
        }

        private void Scan(LocalVariableInfo LocalVariableInfoInstance)
        {
            Scan(LocalVariableInfoInstance.LocalType);
        }

        private void Scan(FieldInfo FieldInfoInstance)
        {
            Scan(FieldInfoInstance.FieldType);
        }

        private void Scan(TypeForwardedToAttribute[] TypeForwardedToAttributeArray)
        {
            foreach (TypeForwardedToAttribute instance in TypeForwardedToAttributeArray)
            {
                Scan(instance.Destination);
            }
        }

        private void Scan(IList<CustomAttributeData> CustomAttributeDataList)
        {
            foreach (CustomAttributeData instance in CustomAttributeDataList)
            {
                // The attribute constructor goes through the method walk, which also walks the
                // attribute type. Only the types of the arguments are scanned, not their values.
                Scan(instance.Constructor);
                Scan(instance.ConstructorArguments);
                Scan(instance.NamedArguments);
            }
        }

        private void Scan(IList<CustomAttributeTypedArgument> CustomAttributeTypedArgumentList)
        {
            foreach (CustomAttributeTypedArgument instance in CustomAttributeTypedArgumentList)
            {
                Scan(instance.ArgumentType);
            }
        }

        private void Scan(IList<CustomAttributeNamedArgument> CustomAttributeNamedArgumentList)
        {
            foreach (CustomAttributeNamedArgument instance in CustomAttributeNamedArgumentList)
            {
                // A named argument contributes the type of the value assigned to it.
                Scan(instance.TypedValue.ArgumentType);
            }
        }

        private void ScanEssentials(Type TypeInstance)
        {
            // GetUniqueName, unlike FullName, is never null, even for a type built on generic
            // parameters.
            if (ListOfScannedEssentials.ContainsKey(TypeInstance.GetUniqueName()))
            {
                return;
            }
            ListOfScannedEssentials.Add(TypeInstance.GetUniqueName(), null);

            MemberInfo[] members = TypeInstance.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MemberInfo InfoInstance in members)
            {
                // Only field types and, when ScanChainedStaticConstructors is set, static
                // constructors are followed here, and other members of the type are not.
                if (InfoInstance.MemberType == MemberTypes.Field)
                {
                    Scan((FieldInfo)InfoInstance);
                }
                else if (ScanChainedStaticConstructors && InfoInstance.MemberType == MemberTypes.Constructor && ((ConstructorInfo)InfoInstance).IsStatic)
                {
                    Scan((MethodBase)InfoInstance);
                }
            }
        }

        /// <summary>
        /// Returns true only for types of the inspected assembly, compared by full name. For any
        /// other type it records that type's assembly once, keyed by full name, and returns false.
        /// </summary>
        private bool GetAssembly(Type TypeInstance)
        {
            String Name = TypeInstance.Assembly.FullName;
            if (Name == AssemblyFullName)
            {
                return true;
            }
            if (!ListOfScannedAssemblies.ContainsKey(Name))
            {
                ListOfScannedAssemblies.Add(Name, TypeInstance.Assembly.GetName());
            }
            return false;
        }

        private bool MethodBodyShouldBeScanned(MethodBase MethodBaseInstance)
        {
            if (!ReadMethodBaseBodyInInspectedAssemblyOnly)
            {
                // With the flag off, every reachable body is read, including those declared in
                // referenced assemblies.
                return true;
            }
            return MethodBaseInstance.DeclaringType.Assembly.FullName == AssemblyFullName;
        }

        private void LogMessage(String Message)
        {
            Debug.WriteLine(Message);
        }

        /// <summary>
        /// Returns true and records the member the first time it is seen, and false after that.
        /// Example: overloads M(int) and M(string) on T give the keys "T.M(System.Int32)" and
        /// "T.M(System.String)", so both are walked, while a second visit to M(int) returns false.
        /// </summary>
        private bool CheckScanning(MemberInfo MemberInfoInstance)
        {
            Dictionary<String, String> list = null;
            if (MemberInfoInstance.MemberType == MemberTypes.Constructor)
                list = ListOfScannedConstructors;
            else if (MemberInfoInstance.MemberType == MemberTypes.Event)
                list = ListOfScannedEvents;
            else if (MemberInfoInstance.MemberType == MemberTypes.Field)
                list = ListOfScannedFields;
            else if (MemberInfoInstance.MemberType == MemberTypes.Method)
                list = ListOfScannedMethods;
            else if (MemberInfoInstance.MemberType == MemberTypes.Property)
                list = ListOfScannedProperties;
            else if (MemberInfoInstance.MemberType == MemberTypes.TypeInfo)
                list = ListOfScannedTypeInfos;
            else
                list = ListOfScannedOthers;

            if (list.ContainsKey(MemberInfoInstance.GetUniqueName()))
            {
                return false;
            }
            list.Add(MemberInfoInstance.GetUniqueName(), null);
            return true;
        }

    }
}
