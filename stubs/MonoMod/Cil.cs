// Stand-in for MonoMod.Cil, not MonoMod itself: ILContext and ILCursor over a method's Mono.Cecil body,
// and the instruction matchers that the plugins call, with MonoMod's meanings.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil
{
    /// <summary>
    /// Wraps a Cecil method body, walks it with a cursor that inserts instructions at its position,
    /// and matches instructions by opcode, operand or member name. An emitted delegate becomes an
    /// index into a static list followed by a call to a generic Invoke helper.
    /// </summary>
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }
        public MethodBody Body => Method.Body;
        public ModuleDefinition Module => Method.Module;
        public Collection<Instruction> Instrs => Body.Instructions;

        public ILContext(MethodDefinition method) { Method = method; }
    }

    public class ILCursor
    {
        static readonly List<Delegate> delegates = new List<Delegate>();
        int index;
        // After a match the next search starts past it, as MonoMod's does; moving the cursor resets that.
        bool pastMatch;

        public ILContext Context { get; }
        public ILCursor(ILContext context) { Context = context; }

        public int Index
        {
            get => index;
            set { index = value; pastMatch = false; }
        }

        /// <summary>Moves to the first instruction of the next run that the predicates match, one each; throws when there is none.</summary>
        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates)
        {
            var instrs = Context.Instrs;
            for (int i = index + (pastMatch ? 1 : 0); i + predicates.Length <= instrs.Count; i++)
            {
                int k = 0;
                while (k < predicates.Length && predicates[k](instrs[i + k])) k++;
                if (k < predicates.Length) continue;
                Index = i;
                pastMatch = true;
                return this;
            }
            throw new KeyNotFoundException("No match found in " + Context.Method.FullName);
        }

        ILCursor Insert(Instruction instr)
        {
            Context.Instrs.Insert(index, instr);
            Index = index + 1;
            return this;
        }

        static Instruction Raw(OpCode opcode, object operand)
        {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = opcode;
            instr.Operand = operand;
            return instr;
        }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        /// <summary>On a local's opcode the number names that local, on an argument's opcode that argument.</summary>
        public ILCursor Emit(OpCode opcode, int operand) =>
            Insert(opcode.Name.Contains("loc") ? Instruction.Create(opcode, Context.Body.Variables[operand]) : Raw(opcode, operand));

        /// <summary>Calls the delegate with the values on the stack, one a parameter.</summary>
        public ILCursor EmitDelegate<T>(T callback) where T : Delegate
        {
            // Only Action delegates of one or two parameters work here, since only Invoke1 and
            // Invoke2 exist; MonoMod's EmitDelegate also takes other parameter counts and
            // delegates that return a value.
            delegates.Add(callback);
            var types = typeof(T).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
            Insert(Instruction.Create(OpCodes.Ldc_I4, delegates.Count - 1));
            return Insert(Raw(OpCodes.Call, typeof(ILCursor).GetMethod("Invoke" + types.Length).MakeGenericMethod(types)));
        }

        public static void Invoke1<T1>(T1 a, int id) => ((Action<T1>)delegates[id])(a);
        public static void Invoke2<T1, T2>(T1 a, T2 b, int id) => ((Action<T1, T2>)delegates[id])(a, b);
    }

    public static class ILPatternMatchingExt
    {
        static bool Is(TypeReference type, Type t) => type.FullName == Name(t);

        static string Name(Type t) => t.IsGenericType
            ? t.GetGenericTypeDefinition().FullName + "<" + string.Join(",", t.GetGenericArguments().Select(Name)) + ">"
            : t.FullName.Replace('+', '/');

        static bool Member<T>(Instruction x, OpCode opcode, string name) =>
            x.OpCode == opcode && x.Operand is MemberReference m && Is(m.DeclaringType, typeof(T)) && m.Name == name;

        public static bool Match(this Instruction x, OpCode opcode) => x.OpCode == opcode;
        public static bool MatchLdnull(this Instruction x) => x.OpCode == OpCodes.Ldnull;
        public static bool MatchLdelemRef(this Instruction x) => x.OpCode == OpCodes.Ldelem_Ref;
        public static bool MatchConvR4(this Instruction x) => x.OpCode == OpCodes.Conv_R4;
        public static bool MatchDiv(this Instruction x) => x.OpCode == OpCodes.Div;
        public static bool MatchMul(this Instruction x) => x.OpCode == OpCodes.Mul;
        public static bool MatchLdcR4(this Instruction x, float value) => x.OpCode == OpCodes.Ldc_R4 && (float)x.Operand == value;

        public static bool MatchLdcI4(this Instruction x, int value) => x.OpCode.Code switch
        {
            >= Code.Ldc_I4_M1 and <= Code.Ldc_I4_8 => x.OpCode.Code - Code.Ldc_I4_0 == value,
            Code.Ldc_I4_S => (sbyte)x.Operand == value,
            Code.Ldc_I4 => (int)x.Operand == value,
            _ => false,
        };

        public static bool MatchLdarg(this Instruction x, int index) => x.OpCode.Code switch
        {
            >= Code.Ldarg_0 and <= Code.Ldarg_3 => x.OpCode.Code - Code.Ldarg_0 == index,
            Code.Ldarg_S or Code.Ldarg => x.Operand is ParameterDefinition p && p.Sequence == index,
            _ => false,
        };

        public static bool MatchLdloc(this Instruction x, out int index)
        {
            index = x.OpCode.Code switch
            {
                >= Code.Ldloc_0 and <= Code.Ldloc_3 => x.OpCode.Code - Code.Ldloc_0,
                Code.Ldloc_S or Code.Ldloc => ((VariableDefinition)x.Operand).Index,
                _ => -1,
            };
            return index >= 0;
        }

        public static bool MatchLdloc(this Instruction x, int index) => x.MatchLdloc(out int i) && i == index;
        public static bool MatchIsinst<T>(this Instruction x) => x.OpCode == OpCodes.Isinst && Is((TypeReference)x.Operand, typeof(T));
        public static bool MatchNewobj<T>(this Instruction x) => x.OpCode == OpCodes.Newobj && Is(((MethodReference)x.Operand).DeclaringType, typeof(T));
        public static bool MatchLdfld<T>(this Instruction x, string name) => Member<T>(x, OpCodes.Ldfld, name);
        public static bool MatchLdflda<T>(this Instruction x, string name) => Member<T>(x, OpCodes.Ldflda, name);
        public static bool MatchLdsfld<T>(this Instruction x, string name) => Member<T>(x, OpCodes.Ldsfld, name);
        public static bool MatchCall<T>(this Instruction x, string name) => Member<T>(x, OpCodes.Call, name);
        public static bool MatchCallvirt<T>(this Instruction x, string name) => Member<T>(x, OpCodes.Callvirt, name);
    }
}
