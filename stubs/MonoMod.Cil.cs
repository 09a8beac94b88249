// Stand-in for MonoMod.Cil, which no registry serves on its own: a cursor that edits a method body given
// as Harmony's CodeInstruction list inside a transpiler, taking Mono.Cecil's op codes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using CecilOpCode = Mono.Cecil.Cil.OpCode;

namespace MonoMod.Cil
{
    /// <summary>
    /// MonoMod's MoveType also has AfterLabel, which is absent here.
    /// </summary>
    public enum MoveType { Before, After }

    public class ILLabel
    {
        /// <summary>
        /// Wraps a Reflection.Emit label, where MonoMod's ILLabel points at a Cecil instruction.
        /// </summary>
        internal Label label;
    }

    public class ILContext
    {
        public MethodBase Method { get; }
        /// <summary>
        /// Holds Harmony CodeInstructions, which the transpiler hands back, rather than MonoMod's
        /// Cecil instruction collection, so predicates and matchers here take CodeInstruction.
        /// </summary>
        public List<CodeInstruction> Instrs { get; }
        internal readonly ILGenerator generator;

        public ILContext(MethodBase method, ILGenerator generator, IEnumerable<CodeInstruction> instructions)
        {
            Method = method;
            this.generator = generator;
            Instrs = instructions.ToList();
        }
    }

    public class ILCursor
    {
        // Cecil and System.Reflection.Emit give each op code the same value.
        private static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        public ILContext Context { get; }
        public int Index { get; set; }

        public ILCursor(ILContext context) => Context = context;

        public bool TryGotoNext(params Func<CodeInstruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

        public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            for (int i = Index; i + predicates.Length <= Context.Instrs.Count; i++)
                if (Matches(i, predicates))
                    return Goto(i, moveType, predicates.Length);
            return false;
        }

        public bool TryGotoPrev(params Func<CodeInstruction, bool>[] predicates)
        {
            for (int i = Math.Min(Index - 1, Context.Instrs.Count - predicates.Length); i >= 0; i--)
                if (Matches(i, predicates))
                    return Goto(i, MoveType.Before, predicates.Length);
            return false;
        }

        private bool Matches(int start, Func<CodeInstruction, bool>[] predicates)
            => predicates.Select((p, k) => p(Context.Instrs[start + k])).All(m => m);

        private bool Goto(int start, MoveType moveType, int length)
        {
            Index = moveType == MoveType.After ? start + length : start;
            return true;
        }

        // Marks the instruction at the cursor as a branch target.
        public ILLabel MarkLabel()
        {
            ILLabel label = new ILLabel { label = Context.generator.DefineLabel() };
            Context.Instrs[Index].labels.Add(label.label);
            return label;
        }

        // Moves before the labelled instruction; what is emitted there goes before it, and the label stays on
        // the instruction.
        public void GotoLabel(ILLabel label) => Index = Context.Instrs.FindIndex(x => x.labels.Contains(label.label));

        public void Emit(CecilOpCode opcode, object operand = null)
        {
            OpCode op = opCodes[opcode.Value];
            CodeInstruction instruction = operand is int local && op == OpCodes.Stloc
                ? CodeInstruction.StoreLocal(local)
                : new CodeInstruction(op, operand is ILLabel label ? label.label : operand);
            Context.Instrs.Insert(Index++, instruction);
        }

        public void EmitDelegate<T>(T callback) where T : Delegate => Context.Instrs.Insert(Index++, CodeInstruction.CallClosure(callback));
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchCallOrCallvirt(this CodeInstruction x, MethodBase method) => Calls(x, m => m.Equals(method));
        public static bool MatchCallOrCallvirt(this CodeInstruction x, Type type, string name) => Calls(x, m => m.DeclaringType == type && m.Name == name);
        public static bool MatchCallOrCallvirt<T>(this CodeInstruction x, string name) => x.MatchCallOrCallvirt(typeof(T), name);
        public static bool MatchLdfld<T>(this CodeInstruction x, string name) => x.opcode == OpCodes.Ldfld && Field(x, typeof(T), name);
        public static bool MatchStfld(this CodeInstruction x, Type type, string name) => x.opcode == OpCodes.Stfld && Field(x, type, name);
        public static bool MatchLdcI4(this CodeInstruction x, int value) => x.LoadsConstant(value);

        public static bool MatchStloc(this CodeInstruction x, out int index)
        {
            index = x.IsStloc() ? x.LocalIndex() : -1;
            return index >= 0;
        }

        public static bool MatchLdloca(this CodeInstruction x, out int index)
        {
            index = x.opcode == OpCodes.Ldloca || x.opcode == OpCodes.Ldloca_S ? x.LocalIndex() : -1;
            return index >= 0;
        }

        private static bool Calls(CodeInstruction x, Func<MethodBase, bool> match)
            => (x.opcode == OpCodes.Call || x.opcode == OpCodes.Callvirt) && x.operand is MethodBase m && match(m);

        private static bool Field(CodeInstruction x, Type type, string name)
            => x.operand is FieldInfo f && f.DeclaringType == type && f.Name == name;
    }
}
