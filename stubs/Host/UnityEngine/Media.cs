// Stand-in for UnityEngine.Video and UnityEngine.AddressableAssets (not the real library): a video player with no decoder, addressable loads of blank assets.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    // Nothing is decoded: an existing file is a clip whose length and size are unknown (0) and whose frame stays -1;
    // its time runs while it plays. A missing file raises errorReceived.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event ErrorEventHandler errorReceived;
        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;

        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public uint width => 0u;
        public uint height => 0u;
        public double length => 0.0;

        private double playedBefore;
        private float playStart;

        public long frame
        {
            get => -1;
            set { if (value == 0) { playedBefore = 0; playStart = Time.time; } }
        }

        public double time
        {
            get => playedBefore + (isPlaying ? (Time.time - playStart) : 0f);
            set { playedBefore = value; playStart = Time.time; }
        }

        public void Prepare()
        {
            if (isPrepared) return;
            if (source == VideoSource.Url && (string.IsNullOrEmpty(url) || !System.IO.File.Exists(url)))
            {
                errorReceived?.Invoke(this, "Can't open " + url);
                return;
            }
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            Prepare();
            if (!isPrepared || isPlaying) return;
            isPlaying = true;
            playStart = Time.time;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            playedBefore = time;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            playedBefore = 0;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T Result => result;
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        // The game's own content may answer a key first (return null to pass); otherwise a blank asset named after the
        // key's file name is made once.
        public static Func<string, Type, Object> HostProvider;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T>((T)Load(key?.ToString() ?? "", typeof(T)));

        private static Object Load(string key, Type type)
        {
            if (loaded.TryGetValue((key, type), out var o) && o) return o;
            o = HostProvider?.Invoke(key, type);
            if (!o) o = HostAssets.Blank(type, System.IO.Path.GetFileNameWithoutExtension(key));
            return loaded[(key, type)] = o;
        }
    }
}
