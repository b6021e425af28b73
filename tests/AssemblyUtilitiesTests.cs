/*
 * xUnit tests of AssemblyIsolatedLoader and of the assembly and member extension methods. The
 * loader tests scan assemblies that Compiled builds in temporary folders, check which references
 * UsedAssemblies reports and what the exclusion arguments drop, and check reflection-only resolves
 * while a loader exists. The rest check token matching, the Microsoft assembly checks and
 * GetUniqueName.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sharp.AssemblyUtilities;
using Xunit;

namespace Sharp.Tests
{
    public class AssemblyUtilitiesTests
    {
        /// <summary>
        /// Eight bytes that typeof(object).Assembly matches; this static array is shared, so the
        /// test clones it before changing a byte.
        /// </summary>
        private static readonly byte[] CLRToken = { 0xb7, 0x7a, 0x5c, 0x56, 0x19, 0x34, 0xe0, 0x89 };

        private static string[] ScanNames()
        {
            // ToArray runs the deferred Select inside the using block, before the loader is
            // disposed.
            using (var loader = new AssemblyIsolatedLoader(Compiled.ScannedAssembly.Value, true, false, true, new AssemblyName[0]))
            {
                return loader.UsedAssemblies.Select(a => a.Name).ToArray();
            }
        }

        [Fact]
        public void UsedAssembliesListsWhatAnAttributeAndAMethodCallReach()
        {
            // Main references only Attr and Calc directly, so AttrBase, CalcBase and InnerBase
            // show up only if the scan follows the attribute, the call and the typeof into them.
            string[] used = ScanNames();
            Assert.Contains("Attr", used);
            Assert.Contains("AttrBase", used);
            Assert.Contains("Calc", used);
            Assert.Contains("CalcBase", used);
            Assert.Contains("InnerBase", used);
            Assert.Contains("mscorlib", used);

            // The first loader's domain is unloaded; a new loader scans again.
            Assert.Equal(used.OrderBy(n => n), ScanNames().OrderBy(n => n));
        }

        [Fact]
        public void UsedAssembliesLeavesOutTheScanExcludedAndGACAssemblies()
        {
            // The third constructor argument is the only flag that differs between the two
            // loaders; with it true, System.Drawing is dropped even though only ShellIcons is in
            // the exclusion list.
            string path = typeof(Sharp.Utilities.FileSystemHelper).Assembly.Location;
            AssemblyName shellIcons = typeof(Welsatia.ShellIcons.ShellIcons).Assembly.GetName();
            using (var all = new AssemblyIsolatedLoader(path, true, false, true, new AssemblyName[0]))
            using (var some = new AssemblyIsolatedLoader(path, true, true, true, new[] { shellIcons }))
            {
                Assert.Contains("System.Drawing", all.UsedAssemblies.Select(a => a.Name));
                Assert.Contains("Welsatia.ShellIcons", all.UsedAssemblies.Select(a => a.Name));
                Assert.DoesNotContain("System.Drawing", some.UsedAssemblies.Select(a => a.Name));
                Assert.DoesNotContain("Welsatia.ShellIcons", some.UsedAssemblies.Select(a => a.Name));
            }
        }

        /// <summary>
        /// ToolsLibrary.dll and NotAnAssembly.dll, a text file, in the folder of the loader's
        /// assembly, where its resolve handler looks.
        /// </summary>
        private static readonly Lazy<string> ToolsFolder = new Lazy<string>(() =>
        {
            // The files are written into the loader assembly's own folder, and Lazy writes them at
            // most once per test process.
            string tools = Path.GetDirectoryName(typeof(AssemblyIsolatedLoader).Assembly.Location);
            File.WriteAllText(Path.Combine(tools, "NotAnAssembly.dll"), "not an assembly");
            Compiled.Library(tools, "ToolsLibrary", "namespace ToolsLibrary { public class Base {} }");
            return tools;
        });

        [Fact]
        public void AReflectionOnlyResolveGetsAReflectionOnlyAssemblyAfterAnotherFailed()
        {
            // NotAnAssembly.dll is compiled only so Broken can reference it, and is then deleted,
            // so resolving Broken's base type has to go through the loader's resolve handler.
            string compiled = Compiled.NewDirectory();
            Compiled.Library(compiled, "NotAnAssembly", "namespace NotAnAssembly { public class Base {} }");
            string broken = Compiled.Library(compiled, "Broken", "namespace Broken { public class B : NotAnAssembly.Base {} }", "NotAnAssembly");
            File.Delete(Path.Combine(compiled, "NotAnAssembly.dll"));
            // Compiled.Library combines each reference with the folder, and Path.Combine returns a
            // rooted second part unchanged, so this full path references ToolsLibrary in the tools
            // folder.
            string derived = Compiled.Library(compiled, "Derived", "namespace Derived { public class D : ToolsLibrary.Base {} }",
                Path.Combine(ToolsFolder.Value, "ToolsLibrary"));
            using (new AssemblyIsolatedLoader(Compiled.ScannedAssembly.Value, true, false, true, new AssemblyName[0]))
            {
                // The handler finds NotAnAssembly only as the text file, which fails to load.
                Assert.ThrowsAny<Exception>(() => Assembly.ReflectionOnlyLoadFrom(broken).GetType("Broken.B", true));
                // ToolsLibrary is not next to Derived.dll, so the base type's assembly comes from
                // the handler, and it must be reflection-only even right after the Broken resolve
                // failed.
                Assert.True(Assembly.ReflectionOnlyLoadFrom(derived).GetType("Derived.D", true).BaseType.Assembly.ReflectionOnly);
            }
        }

        [Fact]
        public void CheckTokenComparesLengthAndEveryByte()
        {
            Assembly signed = typeof(object).Assembly;
            Assert.True(signed.CheckToken(CLRToken));
            // Seven matching bytes fail on length alone; the copy with its last byte flipped fails
            // on content.
            Assert.False(signed.CheckToken(CLRToken.Take(7).ToArray()));
            byte[] lastDiffers = (byte[])CLRToken.Clone();
            lastDiffers[7] ^= 1;
            Assert.False(signed.CheckToken(lastDiffers));

            Assembly unsigned = typeof(AssemblyUtilitiesTests).Assembly;
            Assert.True(unsigned.CheckToken(new byte[0]));
            Assert.False(unsigned.CheckToken(CLRToken));
        }

        [Fact]
        public void IsMSAssemblyTakesEitherMicrosoftToken()
        {
            Assembly clr = typeof(object).Assembly;
            Assembly fx = typeof(System.Drawing.Bitmap).Assembly;
            Assert.True(clr.IsCLRAssembly());
            Assert.False(clr.IsFXAssembly());
            Assert.True(fx.IsFXAssembly());
            Assert.True(clr.IsMSAssembly());
            Assert.True(fx.IsMSAssembly());
            Assert.False(typeof(AssemblyUtilitiesTests).Assembly.IsMSAssembly());
        }

        private static void Generic<T>(T Value)
        {
        }

        [Fact]
        public void GetUniqueNameListsParameterTypes()
        {
            // Expected form: the declaring type's full name, a dot, the method name, then the
            // parameter types' full names in parentheses, separated by commas with no spaces; no
            // parameters gives ().
            Assert.Equal("System.String.Insert(System.Int32,System.String)", typeof(string).GetMethod("Insert").GetUniqueName());
            Assert.Equal("System.Object.GetHashCode()", typeof(object).GetMethod("GetHashCode").GetUniqueName());
            MethodInfo generic = typeof(AssemblyUtilitiesTests).GetMethod("Generic", BindingFlags.NonPublic | BindingFlags.Static);
            // The generic parameter shows as its bare name T, both inside the method's name and on
            // its own.
            Assert.Equal("Sharp.Tests.AssemblyUtilitiesTests.Generic(T)", generic.GetUniqueName());
            Assert.Equal("T", generic.GetGenericArguments()[0].GetUniqueName());
        }
    }
}
