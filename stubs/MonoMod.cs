// Stand-in for MonoMod (RuntimeDetour, Cil) on Lib.Harmony: a Hook is a prefix, an ILHook a transpiler of the Cecil body.
using System.Reflection;
using HarmonyLib;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using MonoMod.Cil;
using Emit = System.Reflection.Emit;
using MethodBody = Mono.Cecil.Cil.MethodBody;

namespace MonoMod.RuntimeDetour
{
	public class Hook
	{
		static readonly Dictionary<MethodBase, Hook> hooks = new();
		[ThreadStatic] static HashSet<MethodBase> running;
		readonly Delegate to, orig;

		public Hook(MethodBase from, Delegate to)
		{
			(this.to, orig, hooks[from]) = (to, Delegate.CreateDelegate(to.Method.GetParameters()[0].ParameterType, (MethodInfo)from), this);
			var prefix = ((MethodInfo)from).ReturnType == typeof(void) ? nameof(RunVoid) : nameof(Run);
			new Harmony("MonoMod").Patch(from, new HarmonyMethod(typeof(Hook), prefix));
		}

		// A call made while the hook runs is its orig.
		static bool Run(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
		{
			// Any call to the hooked method on this thread while its hook runs reaches the
			// unpatched body, not only calls made through orig. In MonoMod, such other calls go
			// through the hook again.
			if (!(running ??= new()).Add(__originalMethod)) return true;
			var hook = hooks[__originalMethod];
			try { __result = hook.to.DynamicInvoke([hook.orig, __instance, .. __args]); }
			finally { running.Remove(__originalMethod); }
			return false;
		}

		static bool RunVoid(MethodBase __originalMethod, object __instance, object[] __args)
		{
			object result = null;
			return Run(__originalMethod, __instance, __args, ref result);
		}
	}

	public class ILHook
	{
		static readonly Dictionary<MethodBase, ILContext.Manipulator> manipulators = new();

		public ILHook(MethodBase from, ILContext.Manipulator manipulator)
		{
			manipulators[from] = manipulator;
			new Harmony("MonoMod").Patch(from, transpiler: new HarmonyMethod(typeof(ILHook), nameof(Transpile)));
		}

		static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, MethodBase original, Emit.ILGenerator generator)
		{
			var il = new ILContext((MethodDefinition)ModuleDefinition.ReadModule(original.Module.FullyQualifiedName).LookupToken(original.MetadataToken));
			manipulators[original](il);
			var labels = il.Labels.ToDictionary(l => l, _ => generator.DefineLabel());
			var code = il.Instrs.Select(i => i.Operand is Delegate d
				? (CodeInstruction)AccessTools.Method(typeof(CodeInstruction), nameof(CodeInstruction.CallClosure)).MakeGenericMethod(d.GetType()).Invoke(null, [d])
				: new CodeInstruction((Emit.OpCode)typeof(Emit.OpCodes).GetField(i.OpCode.Code.ToString()).GetValue(null), i.Operand switch
				{
					ILLabel l => labels[l],
					VariableDefinition v => (short)v.Index,
					ParameterDefinition p => (short)p.Sequence,
					MemberReference m => original.Module.ResolveMember(m.MetadataToken.ToInt32()),
					var o => o
				})).ToList();
			foreach (var (l, label) in labels) code[il.Instrs.IndexOf(l.Target)].labels.Add(label);
			return code;
		}
	}
}

namespace MonoMod.Cil
{
	public class ILLabel { public Instruction Target; }
	public enum MoveType { Before, AfterLabel, After }

	public class ILContext
	{
		public delegate void Manipulator(ILContext il);
		public readonly MethodBody Body;
		public readonly List<ILLabel> Labels = new();
		public Mono.Collections.Generic.Collection<Instruction> Instrs => Body.Instructions;

		public ILContext(MethodDefinition method)
		{
			(Body = method.Body).SimplifyMacros();
			foreach (var i in Instrs.Where(i => i.Operand is Instruction)) i.Operand = Label((Instruction)i.Operand);
		}

		internal ILLabel Label(Instruction target)
		{
			Labels.Add(new() { Target = target });
			return Labels[^1];
		}
	}

	public class ILCursor(ILContext context)
	{
		public int Index;
		Instruction lastMatch;
		public MethodBody Body => context.Body;
		Instruction Next => Index < context.Instrs.Count ? context.Instrs[Index] : null;
		public ILLabel MarkLabel() => context.Label(Next);
		public void GotoLabel(ILLabel label, MoveType moveType) => Goto(label.Target, moveType);
		public bool TryGotoNext(Func<Instruction, bool> predicate) => TryGoto(1, MoveType.Before, predicate);
		public bool TryGotoNext(MoveType moveType, Func<Instruction, bool> predicate) => TryGoto(1, moveType, predicate);
		public bool TryGotoPrev(MoveType moveType, Func<Instruction, bool> predicate) => TryGoto(-1, moveType, predicate);
		public void EmitDelegate<T>(T callback) where T : Delegate => Emit(OpCodes.Call, callback);

		public void Goto(Instruction instruction, MoveType moveType)
		{
			lastMatch = instruction;
			Index = context.Instrs.IndexOf(instruction) + (moveType == MoveType.After ? 1 : 0);
		}

		bool TryGoto(int step, MoveType moveType, Func<Instruction, bool> predicate)
		{
			for (int i = step > 0 ? Index : Index - 1; i >= 0 && i < context.Instrs.Count; i += step)
				if (context.Instrs[i] != lastMatch && predicate(context.Instrs[i]))
				{
					Goto(context.Instrs[i], moveType);
					return true;
				}
			return false;
		}

		public void Emit(OpCode opcode, object operand = null)
		{
			var instruction = Instruction.Create(OpCodes.Nop);
			instruction.OpCode = opcode;
			instruction.Operand = operand is int index && opcode.OperandType is OperandType.InlineVar or OperandType.ShortInlineVar ? Body.Variables[index] : operand;
			context.Instrs.Insert(Index++, instruction);
		}
	}

	public static class ILPatternMatchingExt
	{
		/// <summary>
		/// A member matches by the short name of its declaring type alone, so a type with the same
		/// name in another namespace also matches. MonoMod compares the full type name.
		/// </summary>
		static bool Is(object operand, Type type, string name) => operand is MemberReference m && m.Name == name && m.DeclaringType.Name == type.Name;
		public static bool MatchLdsfld(this Instruction i, Type type, string name) => i.OpCode == OpCodes.Ldsfld && Is(i.Operand, type, name);
		public static bool MatchLdfld(this Instruction i, Type type, string name) => i.OpCode == OpCodes.Ldfld && Is(i.Operand, type, name);
		public static bool MatchCallOrCallvirt(this Instruction i, Type type, string name) => (i.OpCode == OpCodes.Call || i.OpCode == OpCodes.Callvirt) && Is(i.Operand, type, name);
		public static bool MatchBneUn(this Instruction i, out ILLabel label) => (label = i.OpCode == OpCodes.Bne_Un ? (ILLabel)i.Operand : null) != null;
		public static bool MatchStloc(this Instruction i, out int index) => (index = i.OpCode == OpCodes.Stloc ? ((VariableDefinition)i.Operand).Index : -1) >= 0;
	}
}
