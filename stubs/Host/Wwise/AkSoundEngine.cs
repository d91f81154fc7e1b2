// Stand-in for the Wwise sound engine (not the real library): events and dynamic sequences print what would be heard.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Linear = 4
}

// Sound components a prefab may carry; the stand-in plays nothing by itself.
public class AkEvent : MonoBehaviour
{
}

public class AkGameObj : MonoBehaviour
{
}

public class AkPlaylist
{
    public readonly List<uint> items = new List<uint>();

    public AKRESULT Enqueue(uint nodeId)
    {
        items.Add(nodeId);
        return AKRESULT.AK_Success;
    }
}

public static class AkSoundEngine
{
    private static uint nextId = 1;
    // Playing ids (events and sequences) with what they play.
    private static readonly Dictionary<uint, string> playing = new Dictionary<uint, string>();
    private static readonly Dictionary<uint, AkPlaylist> sequences = new Dictionary<uint, AkPlaylist>();

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName)) return 0;
        uint id = nextId++;
        playing[id] = eventName;
        HostLog.Game("sound " + eventName);
        return id;
    }

    public static AKRESULT StopPlayingID(uint playingId)
    {
        return StopPlayingID(playingId, 0, AkCurveInterpolation.AkCurveInterpolation_Linear);
    }

    public static AKRESULT StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation curve)
    {
        // The transition duration and curve are ignored here, so the sound stops at once, whereas
        // Wwise fades it out over that many milliseconds.
        if (!playing.TryGetValue(playingId, out string name)) return AKRESULT.AK_Fail;
        playing.Remove(playingId);
        HostLog.Game("sound " + name + " stopped");
        return AKRESULT.AK_Success;
    }

    public static uint DynamicSequenceOpen(GameObject gameObject)
    {
        if (gameObject == null) return 0;
        uint id = nextId++;
        sequences[id] = new AkPlaylist();
        return id;
    }

    public static AkPlaylist DynamicSequenceLockPlaylist(uint sequenceId)
    {
        return sequences.TryGetValue(sequenceId, out AkPlaylist playlist) ? playlist : null;
    }

    public static AKRESULT DynamicSequenceUnlockPlaylist(uint sequenceId)
    {
        return sequences.ContainsKey(sequenceId) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    // Plays the queued audio nodes in order and empties the playlist.
    public static AKRESULT DynamicSequencePlay(uint sequenceId)
    {
        if (!sequences.TryGetValue(sequenceId, out AkPlaylist playlist)) return AKRESULT.AK_Fail;
        // Every queued node is logged at once, whereas Wwise plays the nodes one after another
        // over time.
        foreach (uint node in playlist.items) HostLog.Game("sound node " + node);
        playlist.items.Clear();
        return AKRESULT.AK_Success;
    }

    public static AKRESULT DynamicSequenceClose(uint sequenceId)
    {
        return sequences.Remove(sequenceId) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }
}
