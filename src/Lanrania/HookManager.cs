using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;
using MonoMod.Cil;

namespace Lanrania
{
    /// <summary>
    /// On a class: it holds hooks. On a method without a target: run once when the hooks are applied.
    /// On a method with a target: hooked onto that method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HookAttribute : Attribute
    {
        public readonly Type type;
        public readonly string method;

        public HookAttribute()
        {
        }

        public HookAttribute(Type type, string method)
        {
            this.type = type;
            this.method = method;
        }
    }

    public delegate bool ConfigEnabled<T>(T value);

    /// <summary>
    /// Puts hooks in force through Harmony. A hook taking an ILContext edits the method's body (a
    /// transpiler); any other gets an orig delegate first, then the method's own arguments, and the
    /// hooks on one method chain in the order added, ending in the original body.
    /// </summary>
    public static class HookManager
    {
        private static readonly Harmony harmony = new Harmony("Lanrania.HookManager");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
        private static readonly Dictionary<Type, Func<Func<object[], object>, Delegate>> origBuilders = new Dictionary<Type, Func<Func<object[], object>, Delegate>>();

        // Set while a chain calls the method itself, so the next prefix lets the original body run.
        [ThreadStatic]
        private static MethodBase bypass;

        /// <summary>
        /// Runs the target-less [Hook] methods of the assembly's [Hook] classes and hooks the others.
        /// </summary>
        public static void ApplyHooks(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => t.IsDefined(typeof(HookAttribute))))
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    HookAttribute hook = method.GetCustomAttribute<HookAttribute>();
                    if (hook == null)
                        continue;
                    if (hook.type == null)
                        method.Invoke(null, null);
                    else
                        Add(AccessTools.Method(hook.type, hook.method), method.CreateDelegate(Expression.GetDelegateType(
                            method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).ToArray())));
                }
        }

        /// <summary>
        /// Puts to in place of from.
        /// </summary>
        public static void Hook(Delegate from, Delegate to) => Add(from.Method, to);

        private static void Hook(Type type, string method, Delegate hook) => Add(AccessTools.Method(type, method), hook);

        private static void Unhook(Type type, string method, Delegate hook) => Remove(AccessTools.Method(type, method), hook);

        public static void HookConfig(ConfigEntry<bool> entry, Type type, string method, Delegate hook) => HookConfig(entry, v => v, type, method, hook);

        /// <summary>
        /// Keeps the hook in force exactly while enabled says so of the entry's value.
        /// </summary>
        public static void HookConfig<T>(ConfigEntry<T> entry, ConfigEnabled<T> enabled, Type type, string method, Delegate hook)
        {
            void Update()
            {
                if (enabled(entry.Value))
                    Hook(type, method, hook);
                else
                    Unhook(type, method, hook);
            }
            entry.SettingChanged += (sender, args) => Update();
            Update();
        }

        private static void Add(MethodBase target, Delegate hook)
        {
            if (!hooks.TryGetValue(target, out List<Delegate> list))
                hooks[target] = list = new List<Delegate>();
            if (!list.Contains(hook))
            {
                list.Add(hook);
                Repatch(target);
            }
        }

        private static void Remove(MethodBase target, Delegate hook)
        {
            if (hooks.TryGetValue(target, out List<Delegate> list) && list.Remove(hook))
                Repatch(target);
        }

        private static bool IsIL(Delegate hook) => hook.Method.GetParameters().FirstOrDefault()?.ParameterType == typeof(ILContext);

        /// <summary>
        /// Harmony rebuilds the method from its original body on each patch, so the IL hooks run again
        /// on a clean body.
        /// </summary>
        private static void Repatch(MethodBase target)
        {
            harmony.Unpatch(target, HarmonyPatchType.All, harmony.Id);
            List<Delegate> list = hooks[target];
            if (list.Count == 0)
                return;
            string prefix = ((MethodInfo)target).ReturnType == typeof(void) ? nameof(PrefixVoid) : nameof(Prefix);
            harmony.Patch(target,
                prefix: list.Any(h => !IsIL(h)) ? new HarmonyMethod(typeof(HookManager), prefix) : null,
                transpiler: list.Any(IsIL) ? new HarmonyMethod(typeof(HookManager), nameof(Transpiler)) : null);
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
        {
            ILContext context = new ILContext(original, generator, instructions);
            foreach (Delegate hook in hooks[original].Where(IsIL).ToArray())
                hook.DynamicInvoke(context);
            return context.Instrs;
        }

        private static bool PrefixVoid(MethodBase __originalMethod, object __instance, object[] __args)
        {
            object result = null;
            return Prefix(__originalMethod, __instance, __args, ref result);
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (bypass == __originalMethod)
            {
                bypass = null;
                return true;
            }
            object[] args = __originalMethod.IsStatic ? __args : __args.Prepend(__instance).ToArray();
            __result = Call(__originalMethod, hooks[__originalMethod].Where(h => !IsIL(h)).ToArray(), 0, args);
            return false;
        }

        /// <summary>
        /// Runs hook i with an orig that runs the rest of the chain; a hook without an orig parameter
        /// replaces the method.
        /// </summary>
        private static object Call(MethodBase target, Delegate[] chain, int i, object[] args)
        {
            if (i == chain.Length)
            {
                bypass = target;
                return target.Invoke(target.IsStatic ? null : args[0], target.IsStatic ? args : args.Skip(1).ToArray());
            }
            MethodInfo invoke = chain[i].GetType().GetMethod("Invoke");
            if (invoke.GetParameters().Length == args.Length)
                return chain[i].DynamicInvoke(args);
            Func<object[], object> next = a => Call(target, chain, i + 1, a);
            return chain[i].DynamicInvoke(args.Prepend(Orig(invoke.GetParameters()[0].ParameterType, next)).ToArray());
        }

        /// <summary>
        /// Builds a delegate of the hook's orig type that hands its arguments to next. The builder is
        /// compiled once per orig type, since chains run on every call of a hooked method.
        /// </summary>
        private static Delegate Orig(Type delegateType, Func<object[], object> next)
        {
            if (!origBuilders.TryGetValue(delegateType, out Func<Func<object[], object>, Delegate> build))
            {
                MethodInfo invoke = delegateType.GetMethod("Invoke");
                ParameterExpression nextParameter = Expression.Parameter(typeof(Func<object[], object>));
                ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                Expression call = Expression.Invoke(nextParameter,
                    Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
                Expression body = invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType);
                origBuilders[delegateType] = build = Expression.Lambda<Func<Func<object[], object>, Delegate>>(
                    Expression.Lambda(delegateType, body, parameters), nextParameter).Compile();
            }
            return build(next);
        }
    }
}
