/*
 * Extension methods on Assembly that compare the public key token in its name with a fixed byte
 * sequence, one byte at a time. Each of the two Is…Assembly checks passes its own eight-byte token
 * to CheckToken, and IsMSAssembly is true when either one matches.
 */
using System;
using System.Reflection;

namespace Sharp.AssemblyUtilities
{
    public static class AssemblyChecker
    {
        public static bool CheckToken(this Assembly assembly, byte[] ExpectedToken)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            try
            {
                byte[] Token = assembly.GetName().GetPublicKeyToken();
                // A token of a different length is rejected before the loop, so the loop can index
                // both arrays by the same position without running past the shorter one.
                if (Token.Length != ExpectedToken.Length)
                {
                    return false;
                }
                for (int i = 0; i < Token.Length; i++)
                {
                    if (Token[i] != ExpectedToken[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                // A failure to find or read the file behind the name counts as no match and is not
                // thrown.
                return false;
            }
            catch (System.BadImageFormatException)
            {
                return false;
            }
        }

        public static bool IsCLRAssembly(this Assembly assembly)
        {
            return CheckToken(assembly, new byte[]{0xb7, 0x7a, 0x5c, 0x56, 0x19, 0x34, 0xe0, 0x89});
        }

        public static bool IsFXAssembly(this Assembly assembly)
        {
            return CheckToken(assembly, new byte[]{0xb0, 0x3f, 0x5f, 0x7f, 0x11, 0xd5, 0x0a, 0x3a});
        }

        public static bool IsMSAssembly(this Assembly assembly)
        {
            // The second check runs only when the first one fails.
            return IsCLRAssembly(assembly) || IsFXAssembly(assembly);
        }
    }
}
