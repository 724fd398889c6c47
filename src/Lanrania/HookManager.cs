/*
 * Hooks a method found by name with a detour or an IL manipulator.
 */
using System;
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace Lanrania;

internal static class HookManager
{
    private const BindingFlags AnyMethod = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    internal static void Hook(Type type, string methodName, Delegate hook) => new Hook(type.GetMethod(methodName, AnyMethod), hook);

    internal static void Hook(Type type, string methodName, ILContext.Manipulator manipulator) => new ILHook(type.GetMethod(methodName, AnyMethod), manipulator);
}
