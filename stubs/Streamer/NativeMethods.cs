// STAND-IN for the native half of the Streamer library (screen grabber, encoder, transport, and the
// Win32 and C runtime calls), compiled into the Streamer assembly. It is not the real engine: it
// grabs and encodes nothing. Set-up allocates the native states and opens a TCP connection to the
// endpoint ("tcp://host:port"); each encode-and-send writes one record on it:
//     kind (1 byte: 1 video, 2 audio), pts (8 bytes), length (4 bytes), payload
// where a video payload is the 8-byte frame number and an audio payload is the frame's bytes, all
// little-endian. There is no cursor device: the cursor is always the arrow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using NLog;
using Streamer;

internal struct VideoCaptureState
{
    public int frameRate;
    public long framesCaptured;
    public long videoPts;
}

internal struct OutputState
{
    /// <summary>Samples per channel in one audio frame.</summary>
    public int audioFrameSize;
    public int connectionId;
}

internal struct FramePtsCounterInternal
{
    public int audioCaptureLatency;
    public int audioIncrement;
    public long audioFramesCounted;
}

internal struct tagPOINT
{
    public int x;
    public int y;
}

internal struct tagCURSORINFO
{
    public uint cbSize;
    public uint flags;
    public IntPtr hCursor;
    public tagPOINT ptScreenPos;
}

internal static unsafe class NativeMethods
{
    public const int IDC_ARROW = 32512;
    private const byte VideoRecord = 1;
    private const byte AudioRecord = 2;

    private static readonly Dictionary<int, TcpClient> connections = new Dictionary<int, TcpClient>();
    private static int lastConnectionId;

    public static int SSC_Initialize(Logger logger)
    {
        logger.Debug("Streamer stand-in initialized");
        return 0;
    }

    /// <summary>Allocates both states and connects to the endpoint; negative when it can't.</summary>
    public static int SSC_PrepareToStreamContent(sbyte* endpoint, sbyte* profileLog, byte transportVersion,
        StreamingConfig config, VideoCaptureState** video, OutputState** output, Logger logger)
    {
        var uri = new Uri(new string(endpoint));
        var client = new TcpClient();
        try
        {
            client.Connect(uri.Host, uri.Port);
        }
        catch (SocketException e)
        {
            logger.Error("Unable to connect to {0}: {1}", uri, e.Message);
            client.Close();
            return -1;
        }
        logger.Debug("Streaming to {0}, transport {1}, profile log {2}", uri, transportVersion,
            profileLog == null ? "none" : new string(profileLog));

        *video = (VideoCaptureState*)Allocate(sizeof(VideoCaptureState));
        *output = (OutputState*)Allocate(sizeof(OutputState));
        (*video)->frameRate = config.frameRate;
        (*output)->audioFrameSize = config.desiredAudioSamplingRate / 50;
        lock (connections)
        {
            (*output)->connectionId = ++lastConnectionId;
            connections[lastConnectionId] = client;
        }
        return 0;
    }

    public static int SSC_CaptureScreen(VideoCaptureState* video, OutputState* output, FramePtsCounter counter, Logger logger)
    {
        video->videoPts = video->framesCaptured * 1000 / Math.Max(1, video->frameRate);
        video->framesCaptured++;
        return 0;
    }

    public static int SSC_EncodeAndSendVideoFrame(VideoCaptureState* video, OutputState* output, Logger logger)
    {
        return Send(output, VideoRecord, video->videoPts, BitConverter.GetBytes(video->framesCaptured), logger);
    }

    public static int SSC_EncodeAndSendAudioFrame(VideoCaptureState* video, OutputState* output, Logger logger,
        byte* data, uint length, long pts)
    {
        var payload = new byte[length];
        Marshal.Copy((IntPtr)data, payload, 0, (int)length);
        return Send(output, AudioRecord, pts, payload, logger);
    }

    public static int SSC_ShutdownAndCleanUp(VideoCaptureState* video, OutputState* output, Logger logger)
    {
        TcpClient client;
        lock (connections)
        {
            if (connections.TryGetValue(output->connectionId, out client))
                connections.Remove(output->connectionId);
        }
        client?.Close();
        free(video);
        free(output);
        return 0;
    }

    private static int Send(OutputState* output, byte kind, long pts, byte[] payload, Logger logger)
    {
        TcpClient client;
        lock (connections)
            connections.TryGetValue(output->connectionId, out client);
        try
        {
            var record = new MemoryStream();
            var writer = new BinaryWriter(record);
            writer.Write(kind);
            writer.Write(pts);
            writer.Write(payload.Length);
            writer.Write(payload);
            client.GetStream().Write(record.GetBuffer(), 0, (int)record.Length);
            return 0;
        }
        catch (Exception e)
        {
            logger.Error("Unable to send a frame: {0}", e.Message);
            return -1;
        }
    }

    private static void* Allocate(int size)
    {
        var block = (byte*)Marshal.AllocHGlobal(size);
        for (int i = 0; i < size; i++) block[i] = 0;
        return block;
    }

    public static void* malloc(uint size)
    {
        return Allocate((int)size);
    }

    public static void free(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    public static void @delete(int block)
    {
        Marshal.FreeHGlobal(new IntPtr(block));
    }

    /// <summary>std::string::assign(source, pos, count) on the 28-byte buffer layout.</summary>
    public static std.StringBuffer* assign(std.StringBuffer* target, std.StringBuffer* source, uint pos, uint count)
    {
        *target = *source;
        return target;
    }

    public static IntPtr LoadCursor(IntPtr instance, int cursorName)
    {
        return new IntPtr(cursorName);
    }

    public static int GetCursorInfo(tagCURSORINFO* info)
    {
        info->flags = 1;
        info->hCursor = LoadCursor(IntPtr.Zero, IDC_ARROW);
        return 1;
    }

    public static uint timeEndPeriod(uint period)
    {
        return 0;
    }

    public static int DeleteTimerQueueTimer(void* queue, void* timer, int completionEvent)
    {
        return 1;
    }

    public static int DeleteTimerQueueEx(void* queue, int completionEvent)
    {
        return 1;
    }
}
