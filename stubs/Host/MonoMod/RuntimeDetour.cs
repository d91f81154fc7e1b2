// Stand-in for MonoMod.RuntimeDetour (not the real library): no real detour; hooked host methods ask Hook.Call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    public struct HookConfig
    {
        public bool ManualApply;
    }

    // Keeps (original, handler); Apply and Undo switch it on and off.
    public class Hook : IDisposable
    {
        private static readonly List<Hook> applied = new List<Hook>();

        public MethodBase Method { get; }
        public MethodInfo Target { get; }
        public bool IsApplied => applied.Contains(this);

        public Hook(MethodBase from, MethodInfo to, HookConfig config)
        {
            Method = from;
            Target = to;
            if (!config.ManualApply) Apply();
        }

        public Hook(MethodBase from, MethodInfo to) : this(from, to, new HookConfig()) { }

        public void Apply() { if (!IsApplied) applied.Add(this); }
        public void Undo() { applied.Remove(this); }
        public void Dispose() => Undo();

        // Runs a hooked host method: the last applied handler gets (orig, self, args...), where orig runs the
        // earlier handlers and finally the method's own body; with no handler applied the body runs directly.
        public static void Call(MethodBase original, Delegate orig, params object[] selfAndArgs)
        {
            List<Hook> chain = applied.Where(h => h.Method == original).ToList();
            Invoke(chain, chain.Count - 1, orig, selfAndArgs);
        }

        private static void Invoke(List<Hook> chain, int index, Delegate orig, object[] selfAndArgs)
        {
            if (index < 0) { orig.DynamicInvoke(selfAndArgs); return; }
            Hook hook = chain[index];
            Type origType = hook.Target.GetParameters()[0].ParameterType;
            Action<object[]> next = a => Invoke(chain, index - 1, orig, a);
            Delegate inner = MakeOrig(origType, next);
            hook.Target.Invoke(null, new object[] { inner }.Concat(selfAndArgs).ToArray());
        }

        // Builds a delegate of the handler's orig type (an Action<...>) that forwards its arguments to next.
        private static Delegate MakeOrig(Type origType, Action<object[]> next)
        {
            Type[] args = origType.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
            MethodInfo forward = typeof(Forwarder).GetMethod("Forward" + args.Length).MakeGenericMethod(args);
            return Delegate.CreateDelegate(origType, new Forwarder { next = next }, forward);
        }

        private class Forwarder
        {
            public Action<object[]> next;
            public void Forward1<A>(A a) => next(new object[] { a });
            public void Forward2<A, B>(A a, B b) => next(new object[] { a, b });
            public void Forward3<A, B, C>(A a, B b, C c) => next(new object[] { a, b, c });
        }
    }
}
