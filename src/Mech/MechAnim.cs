/*
 * Looks up animation clip lengths by name on an animator's controller. It caches each controller's
 * clip names and lengths on first use, so later lookups only scan arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AC6Mod.Mech {
	public static class MechAnim {
		private static readonly Dictionary<RuntimeAnimatorController, Clips> cache = new Dictionary<RuntimeAnimatorController, Clips>();

		private class Clips {
			public string[] names;
			public float[] lengths;
		}

		public static float ClipLength(Animator anim, string name, float fallback) {
			Clips c = For(anim);
			if (c == null || string.IsNullOrEmpty(name)) return fallback;
			for (int i = 0; i < c.names.Length; i++) {
				string n = c.names[i];
				// Matches the name exactly or as the part after a '|'. So "Fire" matches
				// "Rig|Fire" but not "Rig|MyFire", and the first match in clip order wins.
				if (n == name || (n.Length > name.Length && n[n.Length - name.Length - 1] == '|'
					&& n.EndsWith(name, System.StringComparison.Ordinal))) return c.lengths[i];
			}
			return fallback;
		}

		/// <summary>
		/// Clip lengths are never negative, so the -1 fallback marks a missing clip.
		/// </summary>
		public static bool HasClip(Animator anim, string name) => ClipLength(anim, name, -1f) >= 0f;

		private static Clips For(Animator anim) {
			RuntimeAnimatorController rac = anim != null ? anim.runtimeAnimatorController : null;
			if (rac == null) return null;
			if (cache.TryGetValue(rac, out Clips c)) return c;
			List<string> names = new List<string>();
			List<float> lengths = new List<float>();
			foreach (AnimationClip clip in rac.animationClips) {
				if (clip == null) continue;
				names.Add(clip.name);
				lengths.Add(clip.length);
			}
			c = new Clips { names = names.ToArray(), lengths = lengths.ToArray() };
			cache[rac] = c;
			return c;
		}
	}
}
