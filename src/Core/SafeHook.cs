using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMod.RuntimeDetour;
using RoR2;

namespace AC6Mod.Core
{
    // A detour the game's assemblies don't have shouldn't blackhole the whole mod. When a type, method or parameter
    // list drifts under a game patch, that hook is skipped loudly and the rest of the mod comes up; the feature that
    // hook was driving is the only thing that goes switched off.
    internal static class SafeHook
    {
        // typeName and methodNames are game internals, so they're strings; an unknown type, a missing handler, or no
        // candidate method on the type throws only for this hook.
        internal static Hook Install(string typeName, string[] methodNames, Type handlerOwner, string handlerName, bool manualApply = false)
        {
            // shortTypeName is the text after the last dot, or the whole name when there is no dot. label
            // is set before the try so a failure can still be reported under it.
            string shortTypeName = typeName.Substring(typeName.LastIndexOf('.') + 1);
            string label = shortTypeName + "." + string.Join("/", methodNames);
            try
            {
                Type type = FindType(typeName) ?? throw new Exception("type " + typeName + " not found");
                MethodInfo handler = handlerOwner.GetMethod(handlerName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new Exception("handler " + handlerOwner.Name + "." + handlerName + " not found");
                // handler is (orig, self, game params...): strip the orig/self pair to recover the target's parameter list.
                ParameterInfo[] handlerParams = handler.GetParameters();
                // A handler with fewer than two parameters gives an empty list, so only a
                // parameterless overload of the target can match.
                Type[] argTypes = new Type[Math.Max(0, handlerParams.Length - 2)];
                for (int i = 0; i < argTypes.Length; i++) argTypes[i] = handlerParams[i + 2].ParameterType;
                MethodInfo original = null;
                // Names are tried in order, and the first method whose parameter types match
                // exactly wins, so several names can stand for one hook.
                foreach (string methodName in methodNames)
                {
                    original = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, argTypes, null);
                    if (original != null) break;
                }
                if (original == null) throw new Exception(string.Format("no {0}({1} args) on {2}", string.Join(" / ", methodNames), argTypes.Length, type.Name));
                // Narrowed to the name that actually matched, so the log names the method really
                // hooked.
                label = shortTypeName + "." + original.Name;
                // With manualApply true the hook is created but not applied until the caller
                // applies it.
                Hook hook = new(original, handler, new HookConfig { ManualApply = manualApply });
                hooks.Add(hook);
                installed.Add(label);
                return hook;
            }
            catch (Exception e)
            {
                failed.Add(label);
                Log.Warning("[AC6] hook " + label + " not installed, that feature is off: " + e.Message);
                return null;
            }
        }

        internal static string Summary()
        {
            // For example, 5 installed and 1 failed gives "hooks 5/6 (missing: X.Y)". Each label
            // goes into exactly one list per Install call.
            string summary = string.Format("hooks {0}/{1}", installed.Count, installed.Count + failed.Count);
            return failed.Count == 0 ? summary : summary + " (missing: " + string.Join(", ", failed) + ")";
        }

        // A hook's target can live outside RoR2's own assembly, so every assembly in the AppDomain is searched after
        // it. An assembly whose lookup throws is skipped.
        internal static Type FindType(string fullName)
        {
            // RoR2's own assembly is checked first; the full AppDomain scan runs only when that
            // lookup returns null.
            Type type = typeof(RoR2Application).Assembly.GetType(fullName);
            if (type != null) return type;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { type = assembly.GetType(fullName); }
                catch (Exception) { type = null; }
                if (type != null) return type;
            }
            return null;
        }

        private static readonly List<string> installed = new(), failed = new();
        private static readonly List<Hook> hooks = new();
    }
}
