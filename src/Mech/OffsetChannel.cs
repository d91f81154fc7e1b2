using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Blended offset layers, one per owner, combined into one offset.
    ///
    /// Clearing blends back to zero rather than snapping.
    /// </summary>
    internal class OffsetChannel
    {
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Stack<Entry> spare = new Stack<Entry>();

        public bool Active => entries.Count > 0;

        public void Set(object owner, CameraOffset offset, float blendSeconds, float now)
        {
            Entry entry = Find(owner);
            if (entry == null)
            {
                entry = spare.Count > 0 ? spare.Pop() : new Entry();
                entry.owner = owner;
                // A new layer blends in from zero.
                entry.from = CameraOffset.Zero;
                entry.since = now;
                entries.Add(entry);
            }
            else
                // rebase on what is pending right now, not on whatever the old destination was
                entry.from = entry.Value(now);

            entry.to = offset;
            entry.start = now;
            // A zero or negative blend applies the target at once, since Progress then returns 1.
            entry.duration = blendSeconds > 0f ? blendSeconds : 0f;
            entry.clearing = false;
        }

        /// <summary>False when this owner has nothing here.</summary>
        public bool Clear(object owner, float blendSeconds, float now)
        {
            Entry entry = Find(owner);
            // A second clear of a layer already clearing is ignored, so its blend is not
            // restarted.
            if (entry == null || entry.clearing) return false;
            BeginClear(entry, blendSeconds, now);
            return true;
        }

        /// <summary>Every layer: true when at least one was actually running.</summary>
        public bool ClearAll(float blendSeconds, float now)
        {
            bool any = false;
            foreach (Entry entry in entries)
            {
                if (entry.clearing) continue;
                BeginClear(entry, blendSeconds, now);
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Clears entries whose owner is no longer running: the lifetime check
        /// is the owner's own, not a length chosen here. The owner is returned
        /// for the first one cleared, not for every entry.
        /// </summary>
        public object ReleaseStale(float returnSeconds, float now)
        {
            object first = null;
            foreach (Entry entry in entries)
            {
                if (entry.clearing) continue;
                // A layer that is already clearing is skipped, so it is never counted or restarted
                // here.
                if (MechCamera.OwnerRunning(entry.owner, entry.since, now)) continue;
                if (first == null) first = entry.owner;
                BeginClear(entry, returnSeconds, now);
            }
            return first;
        }

        public CameraOffset Evaluate(float now)
        {
            CameraOffset result = CameraOffset.Zero;
            // Walks backwards so Remove during the loop does not skip an entry.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                Entry entry = entries[i];
                // A layer that has finished clearing is removed here, the first time it is
                // evaluated after its blend ends.
                if (entry.clearing && entry.Progress(now) >= 1f) { Remove(i); continue; }
                result = CameraOffset.Combine(result, entry.Value(now));
            }
            return result;
        }

        public void Reset()
        {
            // Drops every layer at once, with no blend back.
            for (int i = entries.Count - 1; i >= 0; i--)
                Remove(i);
        }

        private static void BeginClear(Entry e, float blendSeconds, float now)
        {
            // Starts from the current value, so a clear during a blend-in returns from where it
            // is.
            e.from = e.Value(now);
            e.to = CameraOffset.Zero;
            e.start = now;
            e.duration = blendSeconds > 0f ? blendSeconds : 0f;
            e.clearing = true;
        }

        private Entry Find(object owner)
        {
            for (int i = 0; i < entries.Count; i++)
                if (ReferenceEquals(entries[i].owner, owner)) return entries[i];
            return null;
        }

        private void Remove(int i)
        {
            Entry entry = entries[i];
            entries.RemoveAt(i);
            // The owner is dropped before the entry is pooled: a pooled entry
            // must not keep the old state machine reachable.
            entry.owner = null;
            // Entries are reused so per-frame offset changes do not allocate.
            spare.Push(entry);
        }

        private class Entry
        {
            public object owner;
            public CameraOffset from;
            public CameraOffset to;
            public float start;
            public float duration;
            public float since;
            public bool clearing;

            /// <summary>
            /// Not clamped; Ease clamps it, and Evaluate removes a clearing layer once it reaches
            /// 1.
            /// </summary>
            public float Progress(float now) => duration > 0f ? (now - start) / duration : 1f;

            public CameraOffset Value(float now) => CameraOffset.Lerp(from, to, MechCamera.Ease(Progress(now)));
        }
    }
}
