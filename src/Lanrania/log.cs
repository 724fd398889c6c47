/*
 * Errors to the game's log. LogErrorCaller names the IL hook that missed its anchor and the
 * method it edits.
 */
using System.Runtime.CompilerServices;
using MonoMod.Cil;
using UnityEngine;

namespace Lanrania;

internal static class log
{
    internal static void error(string message) => Debug.LogError($"[Lanrania] {message}");

    internal static void LogErrorCaller(ILCursor c, string part = "its target", [CallerMemberName] string caller = "") =>
        error($"{caller} did not find {part} in {c.Body.Method.FullName}");
}
