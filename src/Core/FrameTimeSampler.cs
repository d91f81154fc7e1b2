using System;
using UnityEngine;

namespace AC6Mod.Core
{
    // Dev aid: press F8 in game and it records frame times for
    // FrameTimeSampler.Seconds, then logs the average fps, median, 99th
    // percentile and worst frame, plus the managed heap growth and how many
    // garbage collections the sample triggered. While idle, Update is a single
    // key check.
    public class FrameTimeSampler : MonoBehaviour
    {
        public const KeyCode Key = KeyCode.F8;
        public const float Seconds = 5f;

        /// <summary>
        /// The 8192-frame cap only cuts a 5 s sample short above about 1638 fps. Finish then runs
        /// early.
        /// </summary>
        private readonly float[] frameMs = new float[8192];
        private bool recording;
        private bool skipFrame;
        private int count;
        private float elapsed;
        private long lastHeap;
        private long allocatedBytes;
        private int gcAtStart;
        private int sampleNumber;

        private void Update()
        {
            if (!recording)
            {
                if (Input.GetKeyDown(Key)) Begin();
                return;
            }
            // The first Update after Begin records nothing: it only takes the
            // starting heap size and collection count.
            if (skipFrame)
            {
                skipFrame = false;
                lastHeap = System.GC.GetTotalMemory(false);
                gcAtStart = System.GC.CollectionCount(0);
                return;
            }
            // Unscaled, so pause or time scale doesn't distort the frame times.
            float dt = Time.unscaledDeltaTime;
            frameMs[count++] = dt * 1000f;
            long heap = System.GC.GetTotalMemory(false);
            // Only growth is counted and drops from collections are ignored, so the figure is a
            // lower bound (the ">=" in the log).
            if (heap > lastHeap) allocatedBytes += heap - lastHeap;
            lastHeap = heap;
            elapsed += dt;
            // The check on count == frameMs.Length after each write keeps the next index inside
            // the array.
            if (elapsed >= Seconds || count == frameMs.Length) Finish();
        }

        private void Begin()
        {
            recording = true;
            skipFrame = true;
            count = 0;
            elapsed = 0f;
            allocatedBytes = 0L;
            sampleNumber++;
            Log.Info("[AC6] frame sample #" + sampleNumber + ": recording " + Seconds.ToString("0") + " s...");
        }

        private void Finish()
        {
            recording = false;
            if (count == 0) return;
            float sum = 0f;
            for (var i = 0; i < count; i++) sum += frameMs[i];
            // Sorts in place over only the recorded frames, which loses frame order. Begin resets
            // count for the next sample.
            Array.Sort(frameMs, 0, count);
            float avgMs = sum / count;
            float median = frameMs[count / 2];
            // Nearest-rank index. For example, 300 frames gives (int)(0.99 × 299) = 296.
            float p99 = frameMs[(int)(0.99f * (count - 1))];
            float worst = frameMs[count - 1];
            // Counts generation-0 collections since the first recorded frame.
            int gcs = System.GC.CollectionCount(0) - gcAtStart;
            Log.Info("[AC6] frame sample #" + sampleNumber + ": " + count + " frames in " + elapsed.ToString("0.00")
                + " s | avg " + avgMs.ToString("0.00") + " ms (" + (1000f / avgMs).ToString("0") + " fps)"
                + " | median " + median.ToString("0.00") + " | 99th pct " + p99.ToString("0.00")
                + " | max " + worst.ToString("0.00") + " ms | managed alloc >= "
                + (allocatedBytes / 1024f / elapsed).ToString("0") + " KB/s, " + gcs + " GC(s)"
                + " | vSync " + QualitySettings.vSyncCount + ", frame cap " + Application.targetFrameRate);
        }
    }
}
