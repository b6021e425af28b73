using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;

namespace Sharp.Tests
{
    /// <summary>
    /// Compiles small assemblies into temporary folders for the tests.
    /// </summary>
    internal static class Compiled
    {
        public static string NewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "sharp-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Compiles Source into Directory/Name.dll, referencing the named assemblies of Directory.
        /// </summary>
        public static string Library(string Directory, string Name, string Source, params string[] References)
        {
            var parameters = new CompilerParameters(References.Select(r => Path.Combine(Directory, r + ".dll")).ToArray(), Path.Combine(Directory, Name + ".dll"));
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, Source);
            if (results.Errors.HasErrors)
            {
                throw new InvalidOperationException(string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
            }
            return parameters.OutputAssembly;
        }

        /// <summary>
        /// Main.dll uses Attr.dll only through an attribute and Calc.dll only through a method
        /// call; AttrBase.dll and CalcBase.dll hold their base classes, so a scan reaches them
        /// only through that attribute and that call. InnerBase.dll holds the base class of a
        /// type nested in Calc.dll, reached only through a typeof of that nested type.
        /// </summary>
        public static readonly Lazy<string> ScannedAssembly = new Lazy<string>(() =>
        {
            string directory = NewDirectory();
            Library(directory, "AttrBase", "namespace AttrBase { public class BaseMarkAttribute : System.Attribute {} }");
            Library(directory, "Attr", "namespace Attr { public class MarkAttribute : AttrBase.BaseMarkAttribute {} }", "AttrBase");
            Library(directory, "CalcBase", "namespace CalcBase { public class Root {} }");
            Library(directory, "InnerBase", "namespace InnerBase { public class Root {} }");
            Library(directory, "Calc", "namespace Calc { public class Ops : CalcBase.Root { public static int Twice(int x) { return 2 * x; } } " +
                "public class Box { public class Inner : InnerBase.Root {} } }", "CalcBase", "InnerBase");
            return Library(directory, "Main", "namespace Main { [Attr.Mark] public class Marked {} public class Caller { public int Run() { return Calc.Ops.Twice(21); } " +
                "public System.Type Kind() { return typeof(Calc.Box.Inner); } } }", "Attr", "AttrBase", "Calc", "CalcBase", "InnerBase");
        });
    }
}
