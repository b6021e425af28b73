// Stand-in for the SDILReader library, which no package registry serves. It holds only the members
// that Sharp.AssemblyUtilities calls: MethodBodyReader(MethodBase), its instructions and each
// instruction's Operand, decoded from the method body's IL.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace SDILReader
{
    /// <summary>
    /// One decoded IL instruction.
    /// </summary>
    public class ILInstruction
    {
        /// <summary>
        /// The resolved MemberInfo for member tokens, the string for string tokens, otherwise the
        /// operand's value; null when the instruction has none.
        /// </summary>
        public object Operand { get; set; }
    }

    /// <summary>
    /// Decodes a method body's IL with the opcodes of System.Reflection.Emit.OpCodes and resolves
    /// tokens through the method's Module in the method's generic context.
    /// </summary>
    public class MethodBodyReader
    {
        private static readonly Dictionary<short, OpCode> OpCodesByValue = LoadOpCodes();

        public List<ILInstruction> instructions = new List<ILInstruction>();

        private readonly MethodBase Method;
        private readonly byte[] IL;
        private int Position;

        public MethodBodyReader(MethodBase Method)
        {
            this.Method = Method;
            MethodBody body = Method.GetMethodBody();
            IL = body == null ? new byte[0] : body.GetILAsByteArray();
            while (Position < IL.Length)
            {
                instructions.Add(ReadInstruction());
            }
        }

        private static Dictionary<short, OpCode> LoadOpCodes()
        {
            var result = new Dictionary<short, OpCode>();
            foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                OpCode code = (OpCode)field.GetValue(null);
                result[code.Value] = code;
            }
            return result;
        }

        private ILInstruction ReadInstruction()
        {
            short value = IL[Position++];
            // 0xFE prefixes the two-byte opcodes, whose OpCode.Value is 0xFExx.
            if (value == 0xFE)
            {
                value = (short)(0xFE00 | IL[Position++]);
            }
            return new ILInstruction { Operand = ReadOperand(OpCodesByValue[value].OperandType) };
        }

        private object ReadOperand(OperandType Type)
        {
            switch (Type)
            {
                case OperandType.InlineNone:
                    return null;
                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                    return (sbyte)IL[Position++];
                case OperandType.ShortInlineVar:
                    return IL[Position++];
                case OperandType.InlineVar:
                    return (ushort)ReadInt(2);
                case OperandType.InlineI:
                case OperandType.InlineBrTarget:
                    return ReadInt(4);
                case OperandType.InlineI8:
                    return BitConverter.ToInt64(Take(8), 0);
                case OperandType.ShortInlineR:
                    return BitConverter.ToSingle(Take(4), 0);
                case OperandType.InlineR:
                    return BitConverter.ToDouble(Take(8), 0);
                case OperandType.InlineSwitch:
                    int count = ReadInt(4);
                    int[] targets = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        targets[i] = ReadInt(4);
                    }
                    return targets;
                case OperandType.InlineString:
                    return Method.Module.ResolveString(ReadInt(4));
                case OperandType.InlineField:
                case OperandType.InlineMethod:
                case OperandType.InlineType:
                case OperandType.InlineTok:
                    return Method.Module.ResolveMember(ReadInt(4), GenericTypeArguments(), GenericMethodArguments());
                default:
                    // InlineSig: the token of a stand-alone signature.
                    return ReadInt(4);
            }
        }

        private Type[] GenericTypeArguments()
        {
            Type declaringType = Method.DeclaringType;
            return declaringType != null && declaringType.IsGenericType ? declaringType.GetGenericArguments() : null;
        }

        private Type[] GenericMethodArguments()
        {
            return Method.IsGenericMethod ? Method.GetGenericArguments() : null;
        }

        private int ReadInt(int Size)
        {
            int result = 0;
            for (int i = 0; i < Size; i++)
            {
                result |= IL[Position++] << (8 * i);
            }
            return result;
        }

        private byte[] Take(int Size)
        {
            byte[] bytes = new byte[Size];
            Array.Copy(IL, Position, bytes, 0, Size);
            Position += Size;
            return bytes;
        }
    }
}
