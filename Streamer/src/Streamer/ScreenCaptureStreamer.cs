/*
 * Wraps the native screen-capture streaming calls and owns the native capture and output state
 * pointers. PrepareToStreamContent must succeed first: it marshals the endpoint and optional
 * profiling path to ANSI strings, resets the audio timestamp counter and stores the states that
 * the native side returns. The capture, encode and frame-size methods check those states and
 * return negative codes instead of calling native code when they are missing. EndStream shuts the
 * native side down and clears both states.
 */
using System;
using System.Diagnostics;
using NLog;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

namespace Streamer
{
    public class ScreenCaptureStreamer
    {
        unsafe VideoCaptureState* _videoCaptureState;
        unsafe OutputState* _outputState;
        IntPtr _convertedEndpointString; // point to the string, not any structure
        IntPtr _convertedProfileLogString; // point to the string, not any structure
        NLog.Logger _logger;
        BlockingCollection<int> _capturedAudioFrameQueue;

        byte _transportVersion;

        int _nextEvent;

        /// <summary>
        /// One counter serves the whole object and is reused across streams; prepare resets its
        /// frame count.
        /// </summary>
        FramePtsCounter _framePtsCounter;

        public ScreenCaptureStreamer(NLog.Logger theLogger)
        {
            unsafe
            {
                _videoCaptureState = null;
                _outputState = null;
            }
            _convertedEndpointString = IntPtr.Zero;
            _logger = theLogger;
            _nextEvent = 0;
            _framePtsCounter = new FramePtsCounter();
        }

        public void InitializeAV()
        {
            NativeMethods.SSC_Initialize(_logger);
        }

        /// <summary>
        /// Sets up the native states and the connection to endpoint ("tcp://host:port"). Returns a
        /// negative result when that fails, and the states stay null.
        /// </summary>
        public Int32 PrepareToStreamContent(string endpoint, StreamingConfig config)
        {
            // Frees the strings from an earlier prepare; it also zeroes the profiling pointer, so
            // with profiling disabled the native call receives a null log path.
            CleanupEndpointString();
            _convertedEndpointString = Marshal.StringToHGlobalAnsi(endpoint);
            if (config.profilingEnabled)
            {
                _convertedProfileLogString = Marshal.StringToHGlobalAnsi(Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData) + "/VirtualPuck/PROFILING_Streamer.csv");
            }
            // The cast keeps only the low 8 bits of the mode.
            _transportVersion = (byte)config.streamingMode;
            _framePtsCounter.SetAudioCaptureLatency(config.audioCaptureLatency);
            // Each new stream restarts timestamps at frame zero; the increment is set only after
            // the native call reports the frame size.
            _framePtsCounter.ResetAudioFramesCounted();

            unsafe
            {
                // The native call writes these out-parameters; the fields are updated only on a
                // nonnegative result.
                VideoCaptureState* videoCaptureState;
                OutputState* outputState;
                int result = NativeMethods.SSC_PrepareToStreamContent((sbyte*)_convertedEndpointString,
                    (sbyte*)_convertedProfileLogString, _transportVersion, config,
                    &videoCaptureState, &outputState, _logger);
                if (result < 0)
                {
                    _logger.Error("SSC_PrepareToStreamContent returned {0}", result);
                    return result;
                }
                _videoCaptureState = videoCaptureState;
                // The increment depends on audioFrameSize, so it is set only now: 1024 samples at
                // 48000 Hz give 1024*1000/48000 = 21 after integer division drops the fraction. A
                // zero desiredAudioSamplingRate throws here.
                _outputState = outputState;
                // Audio pts count milliseconds, so one frame advances them by its duration.
                _framePtsCounter.SetAudioIncrement(
                    _outputState->audioFrameSize * 1000 / config.desiredAudioSamplingRate);
                return result;
            }
        }

        /// <summary>
        /// Codes -2 and -3 tell a missing capture state from a missing output state; otherwise the
        /// native result is returned unchanged, and the pts counter is passed along.
        /// </summary>
        public Int32 DoCaptureScreen()
        {
            unsafe
            {
                if (_videoCaptureState == null)
                {
                    _logger.Error("VideoCaptureState is NULL, not calling SSC_CaptureScreen");
                    return -2;
                }
                if (_outputState == null)
                {
                    _logger.Error("OutputState is NULL, not calling SSC_CaptureScreen");
                    return -3;
                }

                return NativeMethods.SSC_CaptureScreen(_videoCaptureState, _outputState, _framePtsCounter, _logger);
            }
        }

        /// <summary>
        /// Same guards and codes as DoCaptureScreen.
        /// </summary>
        public Int32 DoEncodeAndSendVideoFrame()
        {
            unsafe
            {
                if (_videoCaptureState == null)
                {
                    _logger.Error("VideoCaptureState is NULL, not calling SSC_EncodeAndSendVideoFrame");
                    return -2;
                }
                if (_outputState == null)
                {
                    _logger.Error("OutputState is NULL, not calling SSC_EncodeAndSendVideoFrame");
                    return -3;
                }

                return NativeMethods.SSC_EncodeAndSendVideoFrame(_videoCaptureState, _outputState, _logger);
            }
        }

        /// <summary>
        /// data and length describe the caller's audio buffer, and pts is sent as given; this
        /// method does not consult the frame counter.
        /// </summary>
        public unsafe Int32 DoEncodeAndSendAudioFrame(
            byte* data,
            uint length,
            Int64 pts)
        {
            unsafe
            {
                if (_videoCaptureState == null)
                {
                    _logger.Error("VideoCaptureState is NULL, not calling SSC_EncodeAndSendAudioFrame");
                    return -2;
                }
                if (_outputState == null)
                {
                    _logger.Error("OutputState is NULL, not calling SSC_EncodeAndSendAudioFrame");
                    return -3;
                }

                return NativeMethods.SSC_EncodeAndSendAudioFrame(_videoCaptureState, _outputState, _logger, data, length, pts);
            }
        }

        /// <summary>
        /// Returns -1 before a successful prepare, so check the sign before treating the result as
        /// a size.
        /// </summary>
        public Int32 GetAudioFrameSize()
        {
            unsafe
            {
                if (_outputState == null)
                {
                    _logger.Error("OutputState is NULL");
                    return -1;
                }

                return _outputState->audioFrameSize;
            }
        }

        /// <summary>
        /// Native shutdown runs only when both states are set, but both are cleared either way, so
        /// a second call only logs.
        /// </summary>
        public unsafe Int32 EndStream()
        {
            _logger.Debug("EndStreaming!");

            CleanupEndpointString();

            unsafe
            {
                if (_videoCaptureState != null && _outputState != null)
                {
                    NativeMethods.SSC_ShutdownAndCleanUp(_videoCaptureState, _outputState, _logger);
                }
            }

            _videoCaptureState = null;
            _outputState = null;

            return 0;  // always return success
        }

        public FramePtsCounter GetFramePtsCounter()
        {
            return _framePtsCounter;
        }


    #region Private Members

        /// <summary>
        /// Each pointer is zeroed after FreeHGlobal, so repeated calls never free the same block
        /// twice.
        /// </summary>
        void CleanupEndpointString()
        {
            // Free the string
            if (_convertedEndpointString != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_convertedEndpointString);
                _convertedEndpointString = IntPtr.Zero;
            }
            if (_convertedProfileLogString != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_convertedProfileLogString);
                _convertedProfileLogString = IntPtr.Zero;
            }
        }

    #endregion

    }
}
