// Stand-in for MonoMod's HookGen endpoints (MonoMod.RuntimeDetour.HookGen), not MonoMod itself: the
// On. and IL. events that HookGen makes call these, and the real Lib.Harmony does the patching.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using HarmonyLib;
using Mono.Cecil;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour.HookGen
{
    /// <summary>
    /// Does HookGen's work with Harmony rather than MonoMod's own detours. Each On. hook becomes a
    /// Harmony prefix that runs the hook chain and skips the method. Each IL. manipulator edits a
    /// freshly read Cecil body, and a Harmony transpiler then maps that body back onto the method.
    /// </summary>
    public static class HookEndpointManager
    {
        static readonly Harmony harmony = new Harmony("monomod.hookgen");
        static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
        static readonly Dictionary<MethodBase, ILContext.Manipulator> manipulators = new Dictionary<MethodBase, ILContext.Manipulator>();
        // The method whose own body is to run next, bypassing its hooks.
        [ThreadStatic] static MethodBase original;

        /// <summary>An On. hook: the method now runs the newest hook, whose orig is the next older hook, down to the method itself.</summary>
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out var chain))
            {
                hooks[method] = chain = new List<Delegate>();
                bool returns = method is MethodInfo m && m.ReturnType != typeof(void);
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), returns ? nameof(Returning) : nameof(Plain)));
            }
            chain.Add(hookDelegate);
        }

        public static void Remove(MethodBase method, Delegate hookDelegate) => hooks[method].Remove(hookDelegate);

        static bool Plain(MethodBase __originalMethod, object __instance, object[] __args)
        {
            object result = null;
            return Run(__originalMethod, __instance, __args, ref result);
        }

        static bool Returning(MethodBase __originalMethod, object __instance, object[] __args, ref object __result) =>
            Run(__originalMethod, __instance, __args, ref __result);

        static bool Run(MethodBase method, object self, object[] args, ref object result)
        {
            if (Equals(original, method))
            {
                original = null;
                return true;
            }
            result = Call(method, hooks[method].Count - 1, args.Prepend(self).ToArray());
            return false;
        }

        static object Call(MethodBase method, int hook, object[] args)
        {
            try
            {
                if (hook < 0)
                {
                    original = method;
                    return method.Invoke(args[0], args.Skip(1).ToArray());
                }
                var next = hooks[method][hook];
                var orig = Orig(next.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType, a => Call(method, hook - 1, a));
                return next.DynamicInvoke(args.Prepend(orig).ToArray());
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // A delegate of the orig type that hands its arguments on as one array.
        static Delegate Orig(Type type, Func<object[], object> call)
        {
            var invoke = type.GetMethod("Invoke");
            var args = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = Expression.Invoke(Expression.Constant(call), Expression.NewArrayInit(typeof(object), args.Select(a => Expression.Convert(a, typeof(object)))));
            if (invoke.ReturnType != typeof(void)) body = Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda(type, body, args).Compile();
        }

        /// <summary>An IL. manipulator, one a method: it edits the method's Cecil body, and a transpiler puts the result in place.</summary>
        public static void Modify(MethodBase method, Delegate callback)
        {
            // Only one manipulator is kept for each method, so a second Modify replaces the first,
            // whereas MonoMod chains IL hooks.
            manipulators[method] = (ILContext.Manipulator)callback;
            harmony.Patch(method, transpiler: new HarmonyMethod(typeof(HookEndpointManager), nameof(Transpile)));
        }

        public static void Unmodify(MethodBase method, Delegate callback)
        {
            // The callback is ignored here, and every transpiler of this Harmony id on the method
            // is removed, unlike MonoMod, which removes only the given manipulator.
            harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
            manipulators.Remove(method);
        }

        static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
        {
            // Read afresh each time, so that Harmony patching the method again starts from the original body.
            var module = ModuleDefinition.ReadModule(original.Module.Assembly.Location);
            var il = new ILContext((MethodDefinition)module.LookupToken(original.MetadataToken));
            var before = il.Instrs.ToList();
            int locals = il.Body.Variables.Count;
            manipulators[original](il);

            var given = instructions.ToList();
            if (given.Count != before.Count) throw new InvalidOperationException("IL of " + original + " does not line up with its Cecil body");
            foreach (var v in il.Body.Variables.Skip(locals))
                generator.DeclareLocal(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(v.VariableType.FullName.Replace('/', '+'))).First(t => t != null));
            return il.Instrs.Select(x => before.IndexOf(x) is int k && k >= 0 ? given[k] : Converted(x)).ToList();
        }

        static CodeInstruction Converted(Mono.Cecil.Cil.Instruction x)
        {
            var op = opCodes[x.OpCode.Value];
            if (x.Operand is Mono.Cecil.Cil.VariableDefinition v)
                return op.Name.StartsWith("st") ? CodeInstruction.StoreLocal(v.Index) : CodeInstruction.LoadLocal(v.Index, op.Name.StartsWith("ldloca"));
            if (op.Name.StartsWith("ldarg") && x.Operand is int n) return CodeInstruction.LoadArgument(n);
            return new CodeInstruction(op, x.Operand);
        }
    }
}
