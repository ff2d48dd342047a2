/// <summary>
/// Settings passed to the native prepare call; streamingMode becomes the transport byte,
/// audioCaptureLatency offsets audio pts, and desiredAudioSamplingRate divides the frame size, so
/// it must be nonzero.
/// </summary>
public class StreamingConfig
{
    public int streamWidth;
    public int streamHeight;
    public int qMax;
    public int qMin;
    public int frameRate;
    public int videoBitRate;
    public int streamingMode;
    public double keyFrameSeconds;
    public bool profilingEnabled;
    public bool tracingEnabled;

    public bool audioEnabled;

    public int audioCaptureLatency;

    public int capturedSamplingRate;
    public int capturedChannels;
    public int capturedSampleFormat;
    public int capturedBytesPerSample;

    public int desiredAudioSamplingRate;
    public int desiredAudioChannels;
    public int desiredAudioBitRate;
    public int desiredAudioBufferSize;
}
