/*
 * Runs TypeView.Main in-process against a small library compiled once from source, and checks the
 * report it prints. The checks cover the header, the hierarchy with implemented interfaces, member
 * ordering, indexer and field lines, listing every type when only a file is given, the -a flag,
 * and the messages for an unknown type or no arguments. Run captures standard output for each call
 * and restores it afterwards.
 */
using System;
using System.IO;
using Sharp.UnusedReferences;
using Xunit;

namespace Sharp.Tests
{
    public class TypeViewTests
    {
        /// <summary>
        /// Lazy, so the library is compiled only on first use and shared by every test; Value is
        /// the path of the built assembly. Square gives the report a base class, an interface, an
        /// indexer, a field and two methods whose names sort on either side of the inherited
        /// Equals.
        /// </summary>
        private static readonly Lazy<string> Shapes = new Lazy<string>(() => Compiled.Library(Compiled.NewDirectory(), "Shapes",
            "namespace Shapes { public interface INamed { string Name { get; } } public class Shape {} " +
            "public class Square : Shape, INamed { public int Side; public string Name { get { return \"square\"; } } " +
            "public int this[int Corner] { get { return Corner; } } public int Zeta() { return 0; } public int Alpha() { return 0; } } }"));

        /// <summary>
        /// Runs the program's entry with Args and returns what it printed.
        /// </summary>
        private static string Run(params string[] Args)
        {
            // Console output is process-wide, so the previous writer is kept and put back in
            // finally, even when Main throws or the exit-code assertion fails.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, TypeView.Main(Args));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Line endings are normalized so that expected strings written with \n match on any
            // platform.
            return output.ToString().Replace("\r\n", "\n");
        }

        [Fact]
        public void PrintsHierarchyAndMembersInNameOrder()
        {
            string output = Run("Shapes.Square", Shapes.Value);

            Assert.StartsWith("public class  Shapes.Square\n\nAssembly: Shapes.Square, Shapes,", output);
            Assert.Contains("Hierarchy:\n\n  System.Object\n    + Shapes.Shape\n      + Shapes.Square : Shapes.INamed\n", output);
            // Methods, inherited ones included, are listed by name rather than by declaration:
            // Alpha, then Equals, then Zeta.
            Assert.True(output.IndexOf("Alpha()") < output.IndexOf("Equals("));
            Assert.True(output.IndexOf("Equals(") < output.IndexOf("Zeta()"));
            Assert.Contains("  public readonly   System.Int32  Item[System.Int32 Corner]\n", output);
            // The indexer is reported as Item with its parameter list and sorts before the Name
            // property.
            Assert.True(output.IndexOf("Item[") < output.IndexOf("  System.String  Name\n"));
            Assert.Contains("Fields:\n\n  public   System.Int32  Side\n", output);
        }

        [Fact]
        public void AFilePathListsEveryTypeBeforeEach()
        {
            string output = Run(Shapes.Value);

            // Given only a file path, the report first lists the type names and then reports each
            // type in full.
            Assert.StartsWith("Types contained in " + Shapes.Value + ":\n", output);
            int list = output.IndexOf("  Shapes.Square\n");
            Assert.True(list > 0 && list < output.IndexOf("Hierarchy:"));
            Assert.Contains("public abstract interface  Shapes.INamed", output);
        }

        [Fact]
        public void TheAssemblyMayFollowTheAFlag()
        {
            Assert.Contains("+ Shapes.Shape\n", Run("Shapes.Shape", "-a", Shapes.Value));
            // A type missing from the named assembly is reported with both names, and Main still
            // returns 0, as Run asserts.
            Assert.Contains("Cannot load a type by the name 'Shapes.Circle'\n from assembly '" + Shapes.Value + "'", Run("Shapes.Circle", "-a", Shapes.Value));
        }

        [Fact]
        public void ATypeNameAloneIsLookedUpOrReported()
        {
            // Without an assembly, an unknown type gets a one-line message, while a core type such
            // as System.Version is still found; no arguments prints the usage text.
            Assert.Equal("Cannot load a type by the name 'Foo.Bar'\n", Run("Foo.Bar"));
            Assert.Contains("System.Version", Run("System.Version"));
            Assert.Equal("usage::\n   TypeView.exe  <classname>  [-a <assemblyName>]\n", Run());
        }
    }
}
