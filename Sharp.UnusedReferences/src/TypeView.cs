/*
 * A console tool that prints a reflection report for a .NET type: its modifiers and
 * assembly-qualified name, its base-class chain with interfaces, then its public constructors,
 * methods, properties and fields. Main hands the arguments to Run, which either loads an existing
 * file as an assembly and reports every type in it, or resolves a type name by trying a series of
 * assemblies. DoOneType stores the type in the mt field and every Emit method reads that field, so
 * it must be set before any of them runs. Methods, properties and fields are sorted by name with
 * myComparer before printing.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;

namespace Sharp.UnusedReferences
{
	public class TypeView
	{

		public bool verbose = false;
		Type mt = null;

		/* 'System' namespaces types can be loaded without using the calling assembly */
		Type TryLoad(string theTypeName, string theAssemblyString) {
			Type retType = null;
			Assembly asm = null;
			// Load throws for a name it cannot find; LoadFrom then takes it as a path, and null
			// stands for neither.
			try { asm = Assembly.Load(theAssemblyString); } catch (Exception) { }
			if (asm == null)
				try { asm = Assembly.LoadFrom(theAssemblyString); } catch (Exception) { }
			if (asm != null)
				retType = asm.GetType(theTypeName, false, true);
			return retType;
		}

		/// <summary>
		/// Writes a list of each parameter's attributes, type and name, in parentheses for methods
		/// and brackets for properties. A method always gets parentheses, so one with no parameters
		/// gives "()". A property gets brackets only when it has index parameters, so an ordinary
		/// property adds nothing while an indexer adds e.g. "[System.Int32 index]".
		/// </summary>
		void AppendParams (StringBuilder sb, ParameterInfo[] pi, bool isProperty) {
			string sstart = "(";
			string send = ")";
			if (isProperty) {
				sstart = "[";
				send = "]";
			}
			int i;
			for (i = 0; i < pi.Length; i++) {
				if (i == 0 )
					sb.Append(sstart);
				else
					sb.Append (", ");
				ParameterAttributes attrs = pi[i].Attributes;
				if (attrs != ParameterAttributes.None) 
					sb.Append (attrs.ToString());
				sb.Append (pi[i].ParameterType.ToString()).Append(" ").Append(pi[i].Name);
			}
			if (!isProperty) {
				// After the loop i holds the parameter count, so zero here means the opening
				// parenthesis was never written.
				if (i == 0)
					sb.Append (sstart);
				sb.Append (send);
			}
			else {
				if (i != 0)
					sb.Append (send);
			}
		}

		void EmitConstructors () {
			ConstructorInfo[] ci = mt.GetConstructors();
			Console.WriteLine ("Constructors:\n");
			if (ci == null || ci.Length == 0) {
				Console.WriteLine ("  -none-\n");
			}
			else {
				StringBuilder sb = new StringBuilder();
				foreach (ConstructorInfo i in ci) {
					// An exception while formatting one member is written into the report, and the
					// loop continues with the next member.
					try {
						sb.Append ("  ").Append (mt.Name);
						AppendParams (sb, i.GetParameters(), false);
						sb.Append ("\n");
					}
					catch (Exception e) {
						sb.Append ("Exception: " + e.Message);
					}
				}
				Console.WriteLine (sb.ToString());
			}
		}

		String EmitMethodAttrs (MethodInfo m) {
			StringBuilder sb = new StringBuilder ();
			if (m.IsPublic) sb.Append ("public ");
			if (m.IsFamily) sb.Append ("protected ");
			if (m.IsPrivate) sb.Append ("private ");
			if (m.IsAbstract) sb.Append ("abstract ");
			if (m.IsStatic) sb.Append ("static ");
			if (m.IsFinal) sb.Append ("final ");
			return sb.ToString();
		}

		void EmitMethods () {
			MethodInfo[] mi = mt.GetMethods ();
			Console.WriteLine ("Methods:\n");
			if (mi == null || mi.Length == 0) {
				Console.WriteLine ("  -none-\n");
			}
			else {
				Array.Sort (mi, new myComparer());
				StringBuilder sb = new StringBuilder();
				foreach (MethodInfo m in mi) {
					try {
						// Special-name methods such as property accessors and operators are
						// skipped, so accessors are not listed twice next to the properties
						// section.
						if (!m.IsSpecialName) {
							sb.Append ("  ").Append (EmitMethodAttrs (m));
							sb.Append ("  ").Append (m.ReturnType.ToString());
							sb.Append ("  ").Append (m.Name);
							AppendParams (sb, m.GetParameters(), false);
							sb.Append ("\n");
						}
					}
					catch (Exception e) {
						sb.Append ("Exception: "+e);
					}
				}
				Console.WriteLine (sb.ToString());
			}
		}

		String TypeAttrsString (Type t) {
			StringBuilder sb = new StringBuilder ();
			if (t.IsPublic) sb.Append ("public ");
			if (t.IsAbstract) sb.Append ("abstract ");
			if (t.IsSealed) sb.Append ("sealed ");
			if (t.IsEnum) sb.Append ("enum ");
			if (t.IsInterface) sb.Append ("interface ");
			if (t.IsClass) sb.Append ("class ");
			return sb.ToString();
		}

		/// <summary>
		/// GetGetMethod and GetSetMethod without arguments return only public accessors. Modifiers
		/// come from the get accessor when there is one, else from the set accessor, so a property
		/// with a non-public getter and a public setter is reported as writeonly.
		/// </summary>
		String PropAttrsString (PropertyInfo p) {
			StringBuilder sb = new StringBuilder ();
			MethodInfo am = null;
			string s = null;
			if (p.GetGetMethod() != null) {
				am = p.GetGetMethod();
				if (p.GetSetMethod() != null)
					s = "read/write ";
				else
					s = "readonly ";
			}
			else {
				if (p.GetSetMethod() != null) {
					am = p.GetSetMethod();
					s = "writeonly ";
				}
			}
			if (am != null) {
				if (am.IsPublic) sb.Append ("public ");
				if (am.IsPrivate) sb.Append ("private ");
				if (am.IsFamily) sb.Append ("protected ");
				if (am.IsStatic) sb.Append ("static ");
			}
			if (s != null)
				sb.Append (s);
			return sb.ToString();
		}

		void EmitProperties () {
			PropertyInfo[] pi = mt.GetProperties ();
			Console.WriteLine ("Properties:\n");
			if (pi == null || pi.Length == 0) {
				Console.WriteLine ("  -none-\n");
			}
			else {
				Array.Sort (pi, new myComparer());
				StringBuilder sb = new StringBuilder();
				foreach (PropertyInfo p in pi) {
					try {
						sb.Append ("  ").Append (PropAttrsString (p));
						sb.Append ("  ").Append (p.PropertyType.ToString());
						sb.Append ("  ").Append (p.Name);
						AppendParams (sb, p.GetIndexParameters(), true);
						sb.Append ("\n");
					}
					catch (Exception e) {
						sb.Append ("Exception: " + e.Message);
					}
				}
				Console.WriteLine (sb.ToString());
			}

		}

		String FieldAttrsString (FieldInfo f) {
			StringBuilder sb = new StringBuilder ();
			if (f.IsPublic) sb.Append ("public ");
			if (f.IsFamily) sb.Append ("protected ");
			if (f.IsPrivate) sb.Append ("private ");
			if (f.IsLiteral) sb.Append ("const ");
			if (f.IsStatic) sb.Append ("static ");
			return sb.ToString();
		}

		void EmitFields () {
			FieldInfo[] fi = mt.GetFields();
			Console.WriteLine ("Fields:\n");
			if (fi == null || fi.Length == 0) {
				Console.WriteLine ("  -none-\n");
			}
			else {
				Array.Sort (fi, new myComparer());
				StringBuilder sb = new StringBuilder();
				foreach (FieldInfo f in fi) {
					try {
						sb.Append ("  ").Append (FieldAttrsString (f));
						sb.Append ("  ").Append (f.FieldType.ToString());
						sb.Append ("  ").Append (f.Name).Append ("\n");
					}
					catch (Exception e) {
						sb.Append ("Exception: " + e.Message);
					}
				}
				Console.WriteLine(sb.ToString());
			}

		}

		System.Collections.Stack classHierarchy;
		/// <summary>
		/// Pushes the type and then each base type in turn, so the top of the stack ends up holding
		/// the root of the chain.
		/// </summary>
		void BuildClassHierarchy (Type t) {
			classHierarchy.Push (t);
			if (t.BaseType != null)	 BuildClassHierarchy (t.BaseType);
		}

		Type ReferencedType (Type t) {
			// Strips array, pointer and by-ref wrappers recursively, so int[][] resolves to Int32.
			return t.HasElementType ? ReferencedType (t.GetElementType()) : t;
		}
		String TypeStringWithInterfaces (Type t) {
			StringBuilder sb = new StringBuilder (t.ToString());
			Type elementType = ReferencedType(t);
			Type[] interfaces = elementType.GetInterfaces();
			int n = 0;
			if (interfaces.Length > 0) {
				for (int i = 0; i < interfaces.Length; i++) {
					// An interface is listed only when the base type does not already implement
					// it, so each line shows what that level adds. A type with no base type, such
					// as Object or an interface, shows no interfaces.
					if ((elementType.BaseType != null) && !interfaces[i].IsAssignableFrom (elementType.BaseType)) {
						if (n == 0)
							sb.Append (" : ");
						else
							sb.Append (", ");
						sb.Append (interfaces[i].ToString());
						n++;
					}
				}
			}
			return sb.ToString();
		}
		public void EmitHierarchy () {
			if (mt == null) return;
			classHierarchy = new System.Collections.Stack();
			BuildClassHierarchy (mt);
			Console.WriteLine ("Hierarchy:\n");
			StringBuilder sb = new StringBuilder();
			int i = 0;
			// Popping yields the root first, and each later level is indented two more spaces and
			// marked with a plus. For System.String the lines are "  System.Object" and then "
			// + System.String : ...".
			while (classHierarchy.Count > 0) {
				for (int j = 0;j < i+1; j++) 
					sb.Append ("  ");
				if (i != 0)
					sb.Append ("+ ");
				sb.Append (TypeStringWithInterfaces ((Type) classHierarchy.Pop())).Append ("\n");
				i++;
			}
			Console.WriteLine (sb.ToString());
		}

		void DoOneType (Type t) {
			mt = t;
			Console.WriteLine ("{0} {1}\n\nAssembly: {2}\n", TypeAttrsString (mt),
				mt.ToString(), mt.AssemblyQualifiedName);
			EmitHierarchy ();
			EmitConstructors ();
			EmitMethods ();
			EmitProperties ();
			EmitFields ();
		}

		void Run(String[] args) {
			if (args.Length == 1) {
				if (File.Exists (args[0])) {
					// A path that exists is taken as an assembly file: every type it defines is
					// listed by name first, then reported in full.
					Assembly a = Assembly.LoadFrom (args[0]);
					Type[] types = a.GetTypes();
					Console.WriteLine ("Types contained in {0}:", args[0]);
					foreach (Type t in types)
						Console.WriteLine ("  " + t.ToString());
					Console.WriteLine("\n--------------------------------------------\n");
					foreach (Type t in types) {											
						DoOneType (t);
					}

				}
				else {
					String typeName = args[0];
					// A bare type name is tried in mscorlib, then System, then in an assembly
					// named after its namespace, so System.Xml.XmlDocument falls back to the
					// assembly System.Xml. A name with no dot, or only a leading dot, skips that
					// last step.
					Type type = TryLoad ( typeName, "mscorlib");
					if (type == null) type = TryLoad ( typeName, "System");
					if (type == null) {
						int k = typeName.LastIndexOf('.');
						if (k > 0)
							type = TryLoad ( typeName, typeName.Substring (0, k));
					}
					if (type != null)  DoOneType (type);
					else { 
						Console.WriteLine("Cannot load a type by the name '{0}'", typeName);
					}
				}
			}
			else {
				String typeName = args[0];
				// With two or more arguments, the assembly is the argument after -a, or else the
				// second argument itself.
				String assemblyName = (args[1] == "-a" && args.Length > 2) ? args[2] : args[1];
				Type type = TryLoad ( typeName, assemblyName);
				if (type != null)  DoOneType (type);
				else 
					Console.WriteLine("Cannot load a type by the name '{0}'\n from assembly '{1}'", typeName, assemblyName);
			}
		}


		static void DisplayUsage() {
			Console.WriteLine("usage::\n" + 
				"   TypeView.exe  <classname>  [-a <assemblyName>]" );
		}       

		public TypeView ()
		{
		}
		public static int Main(string[] args) {
			// With no arguments only the usage text is printed, and the exit code is 0 on every
			// path.
			if (args.Length < 1) {
				DisplayUsage ();
				return 0;
			}
			TypeView classInspector = new TypeView();
			classInspector.Run (args);
			return 0;
		}
	}

	/// <summary>
	/// Orders members by Name, so methods, properties and fields are listed alphabetically.
	/// </summary>
	public class myComparer : IComparer
	{
		/// <summary>
		/// Both objects are cast to MemberInfo, so only reflection members can be compared; names
		/// are ordered by String.Compare under the current culture.
		/// </summary>
		public int Compare(object x, object y)
		{
			return String.Compare(((MemberInfo)x).Name, ((MemberInfo)y).Name);
		}
	}
}
