/*
 * Plays one Wwise audio node on a GameObject by opening a dynamic sequence, enqueuing the node,
 * playing and closing it. Failures are reported through Warn, which logs only the first one for
 * the whole process and drops the rest.
 */
using System;
using UnityEngine;

namespace AC6Mod.Core
{
    internal static class WwiseNode
    {
        // Plays an audio node on the emitter through a Wwise dynamic sequence; only the first failure is logged.
        private static bool warned;
        internal static void Play(uint nodeId, GameObject emitter)
        {
            // A zero node id or a null emitter returns quietly without using up the single
            // warning.
            if (nodeId == 0 || emitter == null) return;
            try
            {
                uint seqId = AkSoundEngine.DynamicSequenceOpen(emitter);
                // A zero sequence id is treated as failure to open, and nothing else is called on
                // it.
                if (seqId == 0) { Warn(nodeId, "the sequence didn't open"); return; }
                AkPlaylist playlist = AkSoundEngine.DynamicSequenceLockPlaylist(seqId);
                AKRESULT result = playlist != null ? playlist.Enqueue(nodeId) : AKRESULT.AK_Fail;
                // The playlist is unlocked whether or not the enqueue worked, and before Play, so
                // the lock never outlives this call.
                AkSoundEngine.DynamicSequenceUnlockPlaylist(seqId);
                if (result == AKRESULT.AK_Success) AkSoundEngine.DynamicSequencePlay(seqId);
                else Warn(nodeId, string.Format("enqueue returned {0}", result));
                AkSoundEngine.DynamicSequenceClose(seqId);
            }
            catch (Exception e) { Warn(nodeId, e.Message); }
        }

        private static void Warn(uint nodeId, string why)
        {
            // warned is static and is never reset, so after the first message every later failure
            // stays silent.
            if (warned) return;
            warned = true;
            Log.Warning(string.Format("[AC6Sound] stock audio node {0} didn't play ({1}); that sound stays silent", nodeId, why));
        }
    }
}
