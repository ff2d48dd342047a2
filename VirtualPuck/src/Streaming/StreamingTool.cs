/*
 * Runs screen-sharing sessions through ScreenCaptureStreamer. EnsureStreaming prepares the stream
 * and sets up audio capture. It then starts a video capture thread and, when audio applies, an
 * audio transmit thread, and switches transmission on after short pauses. EnsureNotStreaming stops
 * and joins those threads, releases audio capture and ends the stream. streamingActive, under its
 * own lock, makes a repeated EnsureStreaming return at once. ShouldKeepRunning is polled by both
 * threads and cleared by EnsureNotStreaming or by a failing thread.
 */
using NLog;

using Streamer;
using System.Threading;
using System;
using System.IO;
using System.Diagnostics;
using VirtualPuck.Config;

namespace VirtualPuck.Streaming
{
	public class StreamingTool : IStreamingTool, System.IDisposable
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Created and AV-initialized once in the constructor, then shared by both worker threads
		/// across all sessions.
		/// </summary>
		private readonly ScreenCaptureStreamer screenCaptureStreamer;
		
		private readonly object continueRunningLock = new object();
		private Thread videoCaptureThread;
		private Thread audioTransmitThread;
		
		/// <summary>
		/// Read and written through ShouldKeepRunning, except for the constructor's initial value.
		/// </summary>
		private bool threadsShouldContinueRunning;

		private readonly object streamingActiveLock = new object();
		private bool streamingActive;
		
		private bool audioSupported;
		/// <summary>
		/// While false, the capture thread still calls DoCaptureScreen every period but encodes and
		/// sends nothing. StartStreamingVideo sets it, and SetStreamingActive and
		/// SetStreamingInactive clear it.
		/// </summary>
		private bool videoStreamingEnabled;

		/// <summary>
		/// Counts loop iterations whose previous capture took longer than maxCaptureDuration;
		/// logged and reset in EnsureNotStreaming.
		/// </summary>
		private long delayedVideoFrameCount;

		private long videoFramesCaptured;
		
		private StreamWriter captureProfilingOutfile;
		
		private AudioCapture audioCapture;
		
		private WindowsRegistryConfigStore registry;
		
		public StreamingTool(WindowsRegistryConfigStore registry)
		{
			screenCaptureStreamer = new ScreenCaptureStreamer(logger);
			screenCaptureStreamer.InitializeAV();
			threadsShouldContinueRunning = false;
			streamingActive = false;
			this.registry = registry;
		}

		/// <summary>
		/// If the object is finalized while audio is still being captured, capture is stopped.
		/// </summary>
		~StreamingTool()
		{
			if (audioCapture != null)
			{
				if (audioCapture.IsCapturing)
				{
					audioCapture.Stop();
				}
			}
		}

		public void EnsureStreaming(String endpoint, StreamingConfig streamingConfig)
		{
			// if we're already streaming, just return without doing anything
			if (StreamingIsActive())
				return;

			// Marking the session active also switches video transmission off until
			// StartStreamingVideo.
			SetStreamingActive();
			
			lock (continueRunningLock)
			{
				// if we are terminating an existing streaming session, just return without doing anything
				if (ShouldKeepRunning)
				{
					logger.Debug("EnsureStreaming was requested, but we are already streaming, ignoring the request...");
					return;
				}

				ShouldKeepRunning = true;
			}

			// Profiling is switched off each session before the capture thread reads the flag.
			DoProfiling = false;

			try
			{
				SetupAudioCapture(streamingConfig);
				
				// Copies the device's actual audio format into the config, so
				// PrepareToStreamContent gets the captured rate, channel count and sample format.
				streamingConfig.capturedSamplingRate = audioCapture.Format.SamplingRate;
				streamingConfig.capturedChannels = audioCapture.Format.Channels;
				streamingConfig.capturedSampleFormat = audioCapture.Format.FormatIdentifier;
				streamingConfig.capturedBytesPerSample = audioCapture.Format.BytesPerSample;
			}
			catch (Exception exception)
			{
				logger.ErrorException("Unable to setup audio capture", exception);
				// Defaults are used only when the config has no sampling rate yet, with 4 bytes
				// per sample.
				if (streamingConfig.capturedSamplingRate == 0)
				{
					streamingConfig.capturedSamplingRate = StreamingConfigBuilder.DefaultAudioSamplingRate;
					streamingConfig.capturedChannels = StreamingConfigBuilder.DefaultAudioChannelCount;
					streamingConfig.capturedBytesPerSample = 4;
				}
			}

			logger.Debug("Preparing to stream. StreamingConfig: frameRate={0} bitRate={1} width={2} height={3}", streamingConfig.frameRate, streamingConfig.videoBitRate, streamingConfig.streamWidth, streamingConfig.streamHeight);

			// request the server to some endpoint
			int setupRequestResult  = screenCaptureStreamer.PrepareToStreamContent(endpoint, streamingConfig);

			// On a negative result both flags are reset so a later call can try again, and the
			// unused audio capture is released.
			if (setupRequestResult < 0)
			{
				logger.Debug("Unable to prepare to stream content!");
				audioCapture?.Dispose();
				audioCapture = null;
				ShouldKeepRunning = false;
				SetStreamingInactive();
				return;
			}

			// SetupAudioStreaming and the StartAudioCapture check both test this, so with audio
			// enabled in any other mode no transmit thread or capture starts.
			audioSupported = streamingConfig.audioEnabled && streamingConfig.streamingMode == 1; // audio supported for now only in screen capture scenarios

			if (streamingConfig.audioEnabled)
			{
				SetupAudioStreaming();
			}
			// The capture thread starts before audio capture and captures without sending until
			// StartStreamingVideo.
			SetupVideoCapture(streamingConfig.frameRate);
			
			if (audioSupported && audioCapture != null)
			{
				// When GetAudioFrameSize fails, StartAudioCapture clears ShouldKeepRunning and the
				// active flag, which ends the threads already started.
				StartAudioCapture(streamingConfig.desiredAudioBufferSize);
			}

			Thread.Sleep(200);  // give all objects time to allocate
			StartStreamingVideo();

			if (audioSupported && audioCapture != null)
			{
				Thread.Sleep(200);  // give all objects time to allocate
				StartStreamingAudio();
			}

		}

		protected bool DoProfiling { get; set; }

		

		private void SetupAudioCapture(StreamingConfig streamingConfig)
		{
			audioCapture = new AudioCapture(registry, screenCaptureStreamer.GetFramePtsCounter(), streamingConfig.audioCaptureLatency);
		}
		
		private void StartStreamingVideo()
		{
			// video stream is already primed (i.e. have it gathering frames)
			videoStreamingEnabled = true;
		}

		private void SetupVideoCapture(int frameRate)
		{
			delayedVideoFrameCount = 0;
			videoFramesCaptured = 0;
			
			videoCaptureThread = new Thread(() =>
			{
				var stopwatch = new Stopwatch();

				try
				{
					int result = 0;

					CapTiming timing = new CapTiming();
					
					if (DoProfiling)
					{
						// The header columns match the CapTiming fields written once per iteration
						// below.
						captureProfilingOutfile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/VirtualPuck/PROFILING_CaptureThread.csv");
						captureProfilingOutfile.WriteLine("Start,AfterCapture,CaptureDuration,AfterTransmit,ToSleep,AfterSleep,Deadline");
					}

					stopwatch.Start();
					
					// figure out desired video capture frame period

					// the capture thread needs to sustain this frequency of video streaming
					long capturePeriodMs = 1000/frameRate;

					// this is how long we should (ideally) be spending in the code for capturing and encoding one frame of video
					var maxCaptureDuration = (long)(capturePeriodMs*1.4);

					// if single frame capture takes too long, we will fast-forward through capture time by this much to get back
					// to sustained frame rate.
					var frameSkipDuration = (long)(capturePeriodMs*0.1);
					
					logger.Debug("Video capture thread timing: capturePeriod={0}, maxCaptureDuration={1}, frameSkipDuration={2}", capturePeriodMs, maxCaptureDuration, frameSkipDuration);
					
					while (ShouldKeepRunning && result >= 0)
					{
						// After an over-long capture, Finish moves back by frameSkipDuration. For
						// example, Finish 1000 with period 33 gives deadline 1015 instead of 1018,
						// shortening the next sleep.
						if (timing.CaptureDuration > maxCaptureDuration)
						{
							timing.Finish -= frameSkipDuration;
							delayedVideoFrameCount++;
							Thread.Yield();
						}
					
						// The deadline is the previous Finish plus one period, less a 15 ms
						// margin. On the first pass Finish is 0, so the deadline is 18.
						timing.Deadline = timing.Finish + capturePeriodMs-15;
						timing.Start = stopwatch.ElapsedMilliseconds;

						result = screenCaptureStreamer.DoCaptureScreen();
						
						if (result >= 0 && videoStreamingEnabled)
						{
							videoFramesCaptured++;

							timing.AfterCapture = stopwatch.ElapsedMilliseconds;

							// SendVideoFrame has already marked the session inactive; clearing
							// ShouldKeepRunning ends this loop and the audio thread.
							if (!SendVideoFrame())
							{
								ShouldKeepRunning = false;
								continue;
							}

							timing.AfterTransmit = stopwatch.ElapsedMilliseconds;
						}
						timing.CaptureDuration = timing.AfterCapture - timing.Start;

						timing.ToSleep = timing.Deadline - timing.AfterCapture;

						// Thread.yield() is not actually useful for capture latency since it will block
						// for the same millisecond as Thread.Sleep(1)
						if (timing.ToSleep > 3)
						{
							// Sleeps only when more than 3 ms remain: 10 ms left sleeps 10, 2 ms
							// left yields instead.
							Thread.Sleep((int)timing.ToSleep);
						} else
						{
							timing.ToSleep = 0;  // not true, but it's easier for profiling stats
							Thread.Yield();   // exactly what it sounds like, this just gives other threads a chance to run
						}

						timing.AfterSleep = stopwatch.ElapsedMilliseconds;
						
						if (captureProfilingOutfile != null)
						{
							captureProfilingOutfile.WriteLine($"{timing.Start},{timing.AfterCapture},{timing.CaptureDuration},{timing.AfterTransmit},{timing.ToSleep},{timing.AfterSleep},{timing.Deadline}");
						}

						// Taken after the sleep; it is the base for the next iteration's deadline.
						timing.Finish = stopwatch.ElapsedMilliseconds;
					}

					if (result < 0)
					{
						logger.Warn("StreamingTool FAIL: DoCaptureScreen returned {0} < 0, exiting early.", result);
						// Clearing the flag here also stops the audio transmit thread.
						ShouldKeepRunning = false;
					}
				}
				catch (Exception exception)
				{
					logger.ErrorException("StreamingTool FAIL: Unhandled error in video capture thread! Exiting thread.", exception);
				}
				finally
				{
					// Runs after an exception too, so the frame rate is logged and the profiling
					// file is closed.
					ConcludeVideoCapture(stopwatch);
				}
			});

			videoCaptureThread.Name = "VP Screen Capture Thread";
			videoCaptureThread.Priority = ThreadPriority.AboveNormal;
			videoCaptureThread.IsBackground = true;
			videoCaptureThread.Start();
		}

		private void ConcludeVideoCapture(Stopwatch stopwatch)
		{
			if (stopwatch != null)
			{
					
				stopwatch.Stop();
				// For example, 900 frames in 30 s logs 30 fps. The positive check avoids dividing
				// by zero when under 1 ms elapsed.
				var elapsedSeconds = stopwatch.ElapsedMilliseconds / 1000.0;
				if (elapsedSeconds > 0)
				{
					var effectiveFrameRate = videoFramesCaptured / elapsedSeconds;
					logger.Debug("Effective video framerate during sharing session: {0} fps", effectiveFrameRate);
				}
			}
			videoFramesCaptured = 0;
			
			if (captureProfilingOutfile != null)
				captureProfilingOutfile.Close();
		}
		
		private int StartAudioCapture(int desiredAudioBufferSizeMs)
		{
			// A negative frame size from the streamer means audio cannot be streamed, and the
			// whole session is stopped.
			int samplesPerFrame = screenCaptureStreamer.GetAudioFrameSize();
			if (samplesPerFrame < 0)
			{
				logger.Debug("Unable to prepare to stream audio content!");
				ShouldKeepRunning = false;
				SetStreamingInactive();
				return -1;
			}

			// calculate the number of buffers to allocate
			double samplesPerMs = (audioCapture.Format.SamplingRate * ((double)desiredAudioBufferSizeMs / 1000));
			// For example, 48000 Hz with 100 ms desired gives 4800 samples. With 1024 samples per
			// frame that is Ceiling(4.6875) = 5 buffers, and with 4 bytes and 2 channels each
			// frame is 8192 bytes.
			int bufferCount = (int)Math.Ceiling(samplesPerMs / samplesPerFrame);

			int bytesPerFrame = samplesPerFrame * audioCapture.Format.BytesPerSample * audioCapture.Format.Channels;
			logger.Debug("SamplingRate: {0}, bytesPerFrame: {1}, bufferCount: {2}", audioCapture.Format.SamplingRate, bytesPerFrame, bufferCount);
			
			// Allocates a circular buffer
			audioCapture.Buffer.AllocateBuffers(bytesPerFrame, bufferCount);

			audioCapture.SinkAudio();
			audioCapture.Start();  // lock and start only the local audio capture

			return 0;
		}

		private void StartStreamingAudio()
		{
			audioCapture.Buffer.Enabled = true;
		}

		private void SetupAudioStreaming()
		{
			if (audioSupported && audioCapture != null)
			{

				// start thread here to allow audio output while app is open but screen output is off, we don't want to close and reopen the thread every time we start and stop sharing
				audioTransmitThread = new Thread(() =>
				{
					bool sendAudioFailed = false;
					while (!sendAudioFailed && ShouldKeepRunning)
					{
							if (audioCapture.Buffer.WaitForFrameCaptured(out _, 500))
							{
								try
								{
									int audioResult = SendAudioFrames();

									if (audioResult != 0)
										sendAudioFailed = true;
								}

								catch (Exception e)
								{
									logger.Error("Failed sending audio packet, exception: {0}, exception.Message: {1}", e, e.Message);
								}
							}


					}
					if (sendAudioFailed)
					{
						logger.Debug("Audio transmit thread aborting due to an error sending a packet! ({0})", Thread.CurrentThread.Name);
					}
					logger.Debug("Audio transmit thread shutting down. {0}", Thread.CurrentThread.Name);
				});

				audioTransmitThread.IsBackground = true;
				audioTransmitThread.Priority = ThreadPriority.AboveNormal;
				// The start time in the name tells the threads of different sessions apart in
				// logs.
				audioTransmitThread.Name = "VP Audio Transmit Thread :: " + System.DateTime.Now;
				audioTransmitThread.Start();
			}
		}

		private bool SendVideoFrame()
		{
			// Any non-zero result marks the session inactive; the capture loop then clears
			// ShouldKeepRunning.
			if (screenCaptureStreamer.DoEncodeAndSendVideoFrame() != 0)
			{
				SetStreamingInactive();
				return false;
			}
			return true;
		}
		
		unsafe private int SendAudioFrames()
		{
			int result = 0;
			// Drains every ready frame, stopping at the first non-zero result or once the session
			// is told to stop.
			while (result == 0 && audioCapture.Buffer.ReadyToRead && ShouldKeepRunning)
			{
				var frame = audioCapture.Buffer.ReadFrame();

				var buffer = frame.Buffer;
				// fixed pins the array, so the pointer stays valid for the native call.
				fixed (byte* bufferPtr = buffer)
					result = screenCaptureStreamer.DoEncodeAndSendAudioFrame(bufferPtr, (uint) buffer.Length, frame.Pts);
			}
			return result;
		}

		private bool ShouldKeepRunning
		{
			get
			{
				lock (continueRunningLock)
				{
					return threadsShouldContinueRunning;
				}
			}
			set
			{
				lock (continueRunningLock)
				{
					// Logs only actual changes of the flag.
					if (threadsShouldContinueRunning != value)
					{
						logger.Debug("Setting threadsShouldContinueRunning={0}", value);
						threadsShouldContinueRunning = value;
					}
				}
			}
		}

		public virtual void EnsureNotStreaming()
		{
			// Clearing the flag first lets both thread loops end. Each join waits at most 20 s,
			// and on timeout shutdown logs an error and continues.
			ShouldKeepRunning = false;
			if (audioTransmitThread != null)
			{
				if (!audioTransmitThread.Join(20000))
					logger.Error("Unable to join audio transmit thread!!!");
			}

			if (audioCapture != null)
			{
				// Audio capture is stopped only after the transmit thread has been joined, or
				// after its 20 s wait has run out.
				audioCapture.Stop();
				audioCapture.Dispose();
				audioCapture = null;
			}

			logger.Debug("Audio transmit thread shut down successfully.");


			if (videoCaptureThread != null)
			{
				if (!videoCaptureThread.Join(20000))
					logger.Error("Unable to join capture thread!");
			}

			logger.Debug("Video capture thread shut down successfully. Delayed frame count: {0}", delayedVideoFrameCount);
			delayedVideoFrameCount = 0;
			
			screenCaptureStreamer.EndStream();
			SetStreamingInactive();
			
			logger.Debug("Streaming terminated.");
		}

		private bool StreamingIsActive()
		{
			lock (streamingActiveLock)
			{
				return streamingActive;
			}
		}
		private void SetStreamingActive()
		{
			lock (streamingActiveLock)
			{
				streamingActive = true;
				videoStreamingEnabled = false;
			}
		}
		
		private void SetStreamingInactive()
		{
			lock (streamingActiveLock)
			{
				streamingActive = false;
				videoStreamingEnabled = false;
			}
		}

		// IDisposable
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if (audioCapture != null)
					{
						audioCapture.Dispose();
						audioCapture = null;
					}
				}

				disposedValue = true;
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
		}
		
		/// <summary>
		/// Millisecond stopwatch readings for one capture iteration. The object is reused, so
		/// Finish, AfterCapture and CaptureDuration carry into the next iteration.
		/// </summary>
		private class CapTiming
		{
			public long Start;
			public long AfterCapture;
			public long CaptureDuration;
			public long AfterTransmit;
			public long ToSleep;
			public long AfterSleep;
			public long Finish;
			public long Deadline;

		}
	}
}
