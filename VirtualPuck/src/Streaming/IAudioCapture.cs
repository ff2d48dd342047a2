/*
 * Disposable audio capture contract that exposes a CSCore wave source, a ring buffer and a format,
 * with Start, Stop and SinkAudio controls.
 */
using System;
using CSCore;

namespace VirtualPuck.Streaming
{
    public interface IAudioCapture : IDisposable
    {
        IWaveSource AudioSource { get; }
        void SinkAudio();
        void Start();
        void Stop();
        AudioRingBuffer Buffer { get; }
        AudioFormat Format { get; }
    }
}
