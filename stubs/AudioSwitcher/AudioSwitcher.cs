// STAND-IN for the Windows audio device controller (AudioSwitcher.AudioApi and .CoreAudio).
// It is not the real library: the machine's playback devices are an in-memory set made afresh in
// each process, with fixed ids so that a later process finds a device stored by an earlier one:
// the user's device (default and default communications device at start) and the
// "Fenvalor Virtual PUCK" device with its "Virtual PUCK" session. Default flags, volume and mute
// really change, and the observables fire on change. Only the members that
// AudioDriverSwitcher calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AudioSwitcher.AudioApi.CoreAudio;
using AudioSwitcher.AudioApi.Session;

namespace AudioSwitcher.AudioApi
{
    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = Active | Disabled | NotPresent | Unplugged
    }

    public class DeviceVolumeChangedArgs
    {
        public CoreAudioDevice Device { get; internal set; }
    }

    public class DeviceMuteChangedArgs
    {
        public CoreAudioDevice Device { get; internal set; }
    }
}

namespace AudioSwitcher.AudioApi.Observables
{
    /// <summary>Passes each value to its current subscribers.</summary>
    public class Broadcaster<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (observers) observers.Add(observer);
            return new Unsubscriber(() => { lock (observers) observers.Remove(observer); });
        }

        public void OnNext(T value)
        {
            IObserver<T>[] current;
            lock (observers) current = observers.ToArray();
            foreach (var observer in current) observer.OnNext(value);
        }

        private class Unsubscriber : IDisposable
        {
            private Action unsubscribe;
            public Unsubscriber(Action unsubscribe) { this.unsubscribe = unsubscribe; }
            public void Dispose() { unsubscribe?.Invoke(); unsubscribe = null; }
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> onNext)
        {
            return observable.Subscribe(new ActionObserver<T>(onNext));
        }

        private class ActionObserver<T> : IObserver<T>
        {
            private readonly Action<T> onNext;
            public ActionObserver(Action<T> onNext) { this.onNext = onNext; }
            public void OnNext(T value) { onNext(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}

namespace AudioSwitcher.AudioApi.Session
{
    public interface IAudioSession
    {
        string DisplayName { get; }
        double Volume { get; set; }
        bool IsMuted { get; set; }
    }

    public interface IAudioSessionController : IEnumerable<IAudioSession>
    {
        IEnumerable<IAudioSession> ActiveSessions();
        IObservable<IAudioSession> SessionCreated { get; }
    }
}

namespace AudioSwitcher.AudioApi.CoreAudio
{
    using AudioSwitcher.AudioApi.Observables;

    public class CoreAudioSession : IAudioSession
    {
        public string DisplayName { get; internal set; }
        public double Volume { get; set; }
        public bool IsMuted { get; set; }
    }

    public class CoreAudioSessionController : IAudioSessionController
    {
        private readonly List<IAudioSession> sessions = new List<IAudioSession>();
        private readonly Broadcaster<IAudioSession> sessionCreated = new Broadcaster<IAudioSession>();

        public IObservable<IAudioSession> SessionCreated { get { return sessionCreated; } }

        public IEnumerable<IAudioSession> ActiveSessions()
        {
            return sessions.ToList();
        }

        internal void Add(IAudioSession session)
        {
            sessions.Add(session);
            sessionCreated.OnNext(session);
        }

        public IEnumerator<IAudioSession> GetEnumerator() { return ActiveSessions().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CoreAudioDevice
    {
        private readonly Broadcaster<DeviceVolumeChangedArgs> volumeChanged = new Broadcaster<DeviceVolumeChangedArgs>();
        private readonly Broadcaster<DeviceMuteChangedArgs> muteChanged = new Broadcaster<DeviceMuteChangedArgs>();
        private double volume = 50;

        public Guid Id { get; internal set; }
        public string FullName { get; internal set; }
        public string InterfaceName { get; internal set; }
        public DeviceState State { get; internal set; }
        public bool IsDefaultDevice { get; internal set; }
        public bool IsDefaultCommunicationsDevice { get; internal set; }
        public bool IsMuted { get; private set; }
        public CoreAudioSessionController SessionController { get; } = new CoreAudioSessionController();
        public IObservable<DeviceVolumeChangedArgs> VolumeChanged { get { return volumeChanged; } }
        public IObservable<DeviceMuteChangedArgs> MuteChanged { get { return muteChanged; } }

        public double Volume
        {
            get { return volume; }
            set
            {
                if (volume == value) return;
                volume = value;
                volumeChanged.OnNext(new DeviceVolumeChangedArgs { Device = this });
            }
        }

        public bool Mute(bool mute)
        {
            if (IsMuted != mute)
            {
                IsMuted = mute;
                muteChanged.OnNext(new DeviceMuteChangedArgs { Device = this });
            }
            return true;
        }

        public bool SetAsDefault()
        {
            if (State != DeviceState.Active) return false;
            foreach (var device in CoreAudioController.Devices) device.IsDefaultDevice = device == this;
            return true;
        }

        public bool SetAsDefaultCommunications()
        {
            if (State != DeviceState.Active) return false;
            foreach (var device in CoreAudioController.Devices) device.IsDefaultCommunicationsDevice = device == this;
            return true;
        }
    }

    public class CoreAudioController : IDisposable
    {
        /// <summary>The machine's playback devices, made once per process.</summary>
        internal static readonly List<CoreAudioDevice> Devices = CreateDevices();

        private static List<CoreAudioDevice> CreateDevices()
        {
            var user = new CoreAudioDevice
            {
                Id = new Guid("6f1e5a3c-0b7d-4d2e-9a41-3c5b2f7e8d01"),
                FullName = "Speakers (High Definition Audio Device)",
                InterfaceName = "High Definition Audio Device",
                State = DeviceState.Active,
                IsDefaultDevice = true,
                IsDefaultCommunicationsDevice = true
            };
            var vp = new CoreAudioDevice
            {
                Id = new Guid("0c9b8a7d-6e5f-4a3b-8c2d-1e0f9a8b7c02"),
                FullName = "Speakers (Fenvalor Virtual PUCK)",
                InterfaceName = "Fenvalor Virtual PUCK",
                State = DeviceState.Active
            };
            vp.SessionController.Add(new CoreAudioSession { DisplayName = "Virtual PUCK Audio", Volume = 100 });
            return new List<CoreAudioDevice> { user, vp };
        }

        public CoreAudioDevice DefaultPlaybackCommunicationsDevice
        {
            get { return Devices.FirstOrDefault(d => d.IsDefaultCommunicationsDevice); }
        }

        public IEnumerable<CoreAudioDevice> GetPlaybackDevices(DeviceState state = DeviceState.All)
        {
            return Devices.Where(d => (d.State & state) != 0).ToList();
        }

        public CoreAudioDevice GetDevice(Guid id, DeviceState state)
        {
            return GetPlaybackDevices(state).FirstOrDefault(d => d.Id == id);
        }

        public void Dispose()
        {
        }
    }
}
