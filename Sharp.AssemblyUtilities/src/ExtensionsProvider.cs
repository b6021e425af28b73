/*
 * Builds text keys for reflection members. GetFullName joins the declaring type's full name and
 * the member name. GetUniqueName adds the comma-separated full names of the parameter types for
 * methods and constructors, so overloads get distinct keys. UsedReferencesScanner uses these keys
 * to remember what it has already visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Sharp.AssemblyUtilities
{
    public static class ExtensionsProvider
    {
        public static String GetFullName(this MemberInfo MemberInfoInstance)
        {
            // FullName can be null for generic parameters, hence the fallback to the bare Name. A
            // nested type reports MemberType NestedType, so it takes the second branch and is
            // named as its declaring type, a dot and its own name.
            if (MemberInfoInstance.MemberType == MemberTypes.TypeInfo)
                return ((Type)MemberInfoInstance).FullName ?? MemberInfoInstance.Name;
            else
                return MemberInfoInstance.DeclaringType.FullName + "." + MemberInfoInstance.Name;
        }

        public static String GetUniqueName(this MemberInfo MemberInfoInstance)
        {
            if (MemberInfoInstance is MethodBase)
            {
                StringBuilder Parameters = new StringBuilder();
                foreach (ParameterInfo parameter in ((MethodBase)MemberInfoInstance).GetParameters())
                {
                    Parameters.Append(parameter.ParameterType.GetFullName() + ",");
                }
                if (Parameters.Length > 0)
                {
                    // Drops the trailing comma. Example: a method M on T taking an int and a
                    // string gives "T.M(System.Int32,System.String)", and one with no parameters
                    // gives "T.M()".
                    Parameters.Remove(Parameters.Length - 1, 1);
                }
                return MemberInfoInstance.GetFullName() + "(" + Parameters.ToString() + ")";
            }
            else
            {
                return MemberInfoInstance.GetFullName();
            }
        }
    }
}
