// Stand-in for MonoMod's hook manager, patching through Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook {}
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new();
        // Set while orig calls the method itself, so its prefix lets the own body run.
        private static bool callingBody;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            methodHooks.Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook) => hooks[method].Remove(hook);

        private static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            var methodHooks = hooks[__originalMethod];
            if (callingBody || methodHooks.Count == 0)
            {
                callingBody = false;
                return true;
            }
            typeof(HookEndpointManager).GetMethod(nameof(Chain), BindingFlags.Static | BindingFlags.NonPublic)
                .MakeGenericMethod(__originalMethod.DeclaringType)
                .Invoke(null, new object[] { __originalMethod, methodHooks, methodHooks.Count, __instance });
            return false;
        }

        // Runs the hook at count - 1 with an orig that runs the ones before it and, last, the body.
        private static void Chain<T>(MethodBase method, List<Delegate> methodHooks, int count, T self)
        {
            if (count == 0)
            {
                callingBody = true;
                method.Invoke(self, null);
                return;
            }
            ((Action<Action<T>, T>)methodHooks[count - 1])(instance => Chain(method, methodHooks, count - 1, instance), self);
        }
    }
}
