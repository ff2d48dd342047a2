/*
 * Holds the application's shared view of the connection and screen-sharing state, and raises a
 * change event when a property is set to a different value. Setters compare first and return
 * quietly on equal input, so listeners see only real changes. Clear is the exception and reports
 * every reset value whether or not it changed. Screen data lives in a ScreenStatus object that is
 * replaced on each clear, and that object's anticipation events are forwarded out through
 * AnticipationChanged. All public members are virtual, so the class can be subclassed.
 */
using System;
using System.Collections.Generic;
using VirtualPuck.Utils;

namespace VirtualPuck.Application.Data {
    public class AppState {
        private Code code;
        private bool connected;
        private string mediaScapeAddress;
        private ScreenStatus screenStatus;
        private List<ServerInfo> servers;
        private string connectedServerName;
        private bool audioEnabled;

        /// <summary>
        /// The servers list is created here rather than in _clear, so clearing leaves the server
        /// list as it is. No handler can have subscribed yet, so the events inside _clear raise
        /// nothing during construction.
        /// </summary>
        public AppState() {
            servers = new List<ServerInfo>();
            audioEnabled = false;
            _clear();
        }

        public virtual event Action<ScreenStatus, ScreenStatus> ScreenStatusChanged;
        public virtual event Action<int, bool> AnticipationChanged;
        public virtual event Action<bool> ConnectedChanged;

        public virtual event Action<int> NumberOfScreensChanged;

        public virtual event Action<int> ScreenOffsetChanged;

        public virtual event Action<Code> CurrentCodeChanged;

        public virtual event Action<List<ServerInfo>> ServerListChanged;

        public virtual event Action<string> ConnectedServerNameChanged;

        public virtual event Action<bool> AudioEnabledChanged;

        /// <summary>
        /// Changes here raise only NumberOfScreensChanged, not ScreenStatusChanged, even though the
        /// value is stored in screenStatus.
        /// </summary>
        public virtual int NumberOfScreens {
            get {
                return screenStatus.NumberOfScreens;
            }
            set {
                if (value != screenStatus.NumberOfScreens) {
                    screenStatus.NumberOfScreens = value;
                    if (NumberOfScreensChanged != null) {
                        NumberOfScreensChanged(value);
                    }
                }
            }
        }

        public virtual int ScreenOffset {
            get {
                return screenStatus.ScreenOffset;
            }
            set {
                if (value != screenStatus.ScreenOffset) {
                    screenStatus.ScreenOffset = value;
                    if (ScreenOffsetChanged != null) {
                        ScreenOffsetChanged(value);
                    }
                }
            }
        }

        public virtual HashSet<int> ScreensSharedTo {
            get {
                return screenStatus.ScreensSharedTo;
            }
            set {
                // This compares contents, not references, and a null value would throw here. The
                // setter then stores the given set instance itself. The snapshot is taken before
                // the assignment, so listeners get the previous state. Example: shared {1},
                // anticipated {2}, new value {1,2}. Screen 2 leaves the anticipated set,
                // AnticipationChanged fires false for 1 and for 2, and then
                // ScreenStatusChanged(old, new) fires.
                if (!value.SetEquals(screenStatus.ScreensSharedTo)) {
                    var oldStatus = screenStatus.Clone() as ScreenStatus;
                    screenStatus.ScreensSharedTo = value;
                    UpdateAnticipationStatus();
                    if (ScreenStatusChanged != null) {
                        ScreenStatusChanged(oldStatus, screenStatus);
                    }
                }
            }
        }

        public virtual ScreenStatus ScreenStatus {
            get {
                return screenStatus;
            }
        }

        public virtual bool Connected {
            get {
                return connected;
            }
            set {
                if (connected != value) {
                    connected = value;
                    if (ConnectedChanged != null) {
                        ConnectedChanged(value);
                    }
                }
            }
        }

        public virtual string MediaScapeAddress {
            get {
                return mediaScapeAddress;
            }
            set {
                mediaScapeAddress = value;
            }
        }

        /// <summary>
        /// object.Equals handles null on either side and otherwise uses Code's Value comparison, so
        /// a different Code instance with the same Value raises nothing.
        /// </summary>
        public virtual Code Code {
            get {
                return code;
            }
            set {
                if (Equals(code, value)) {
                    return;
                }
                code = value;

                if (CurrentCodeChanged != null) {
                    CurrentCodeChanged(value);
                }
            }
        }

        public virtual string ConnectedServerName {
            get {
                return connectedServerName;
            }
            set {
                if (Equals(connectedServerName, value)) {
                    return;
                }
                connectedServerName = value;
                if (ConnectedServerNameChanged != null) {
                    ConnectedServerNameChanged(value);
                }
            }
        }

        public virtual bool AudioEnabled {
            get {
                return audioEnabled;
            }
            set {
                if (audioEnabled != value) {
                    audioEnabled = value;
                    if (AudioEnabledChanged != null) {
                        AudioEnabledChanged(value);
                    }
                }
            }
        }

        /// <summary>
        /// List&lt;T&gt; does not override Equals, so this is a reference check. The same list
        /// instance is ignored, while a new list with identical entries still raises
        /// ServerListChanged.
        /// </summary>
        public virtual List<ServerInfo> Servers {
            get {
                return servers;
            }
            set {
                if (Equals(Servers, value)) {
                    return;
                }

                servers = value;

                if (ServerListChanged != null) {
                    ServerListChanged(value);
                }
            }
        }

        /// <summary>
        /// A screen can be in both the shared and the anticipated set, because AnticipateSharingTo
        /// does not check the shared set. Overlap is removed only when ScreensSharedTo is next set.
        /// </summary>
        public virtual bool IsSharingOrAnticipating(int screen) {
            return ScreenStatus.IsSharingToScreen(screen) || ScreenStatus.IsSharingAnticipated(screen);
        }

        /// <summary>
        /// Removes every currently shared screen from the anticipated set. It fires
        /// AnticipationChanged(screen, false) for each shared screen, whether or not that screen
        /// had been anticipated.
        /// </summary>
        private void UpdateAnticipationStatus() {
            ScreenStatus.ScreensSharedTo.Each(screen => ScreenStatus.UnanticipateSharingTo(screen));
        }

        /// <summary>
        /// Fires AnticipationChanged through the forwarder and then ScreenStatusChanged on every
        /// call, even when the screen was already anticipated.
        /// </summary>
        public virtual void AnticipateSharingTo(int screen) {
            var oldStatus = screenStatus.Clone() as ScreenStatus;
            screenStatus.AnticipateSharingTo(screen);
            if (ScreenStatusChanged != null) {
                ScreenStatusChanged(oldStatus, screenStatus);
            }
        }

        public virtual void UnanticipateSharingTo(int screen) {
            var oldStatus = screenStatus.Clone() as ScreenStatus;
            screenStatus.UnanticipateSharingTo(screen);
            if (ScreenStatusChanged != null) {
                ScreenStatusChanged(oldStatus, screenStatus);
            }
        }

        public virtual bool IsAnySharingAnticipated() {
            return screenStatus.IsAnySharingAnticpated();
        }

        /// <summary>
        /// Shared {1,2} and anticipated {2,3} give {1,2,3}, with no duplicates.
        /// </summary>
        public virtual int[] ScreensSharedToOrAnticipated() {
            return screenStatus.ScreensSharedToOrAnticipated();
        }

        public virtual void Clear() {
            _clear();
        }

        private void _clear() {
            connected = false;
            mediaScapeAddress = string.Empty;
            ScreenStatus oldStatus = null;
            // The old status is cloned before its Clear, so ScreenStatusChanged reports the state
            // listeners last saw. Its Clear fires AnticipationChanged(false) for each anticipated
            // screen, and the old status's forwarder passes these on before the new status is
            // built.
            if (screenStatus != null) {
                oldStatus = screenStatus.Clone() as ScreenStatus;
                screenStatus.Clear();
                screenStatus.AnticipationChanged -= AnticipationChanged;
            }
            screenStatus = new ScreenStatus {
                NumberOfScreens = 0,
                ScreensSharedTo = new HashSet<int>(new int[] { })
            };
            // On the first run there is no previous status, so old and new are equal copies of the
            // empty status.
            if (oldStatus == null) {
                oldStatus = screenStatus.Clone() as ScreenStatus;
            }
            // Each new ScreenStatus needs its own forwarder, because this subscription is the only
            // thing that feeds AppState's AnticipationChanged.
            screenStatus.AnticipationChanged += (screen, flag) => {
                if (AnticipationChanged != null) {
                    AnticipationChanged(screen, flag);
                }
            };
            code = null;
            connectedServerName = null;
            audioEnabled = false;
            // These events fire unconditionally with the reset values, unlike the setters.
            // MediaScapeAddress and Servers raise nothing here.
            if (ConnectedChanged != null) {
                ConnectedChanged(connected);
            }
            if (ScreenStatusChanged != null) {
                ScreenStatusChanged(oldStatus, screenStatus);
            }
            if (NumberOfScreensChanged != null) {
                NumberOfScreensChanged(screenStatus.NumberOfScreens);
            }
            if (ScreenOffsetChanged != null) {
                ScreenOffsetChanged(screenStatus.ScreenOffset);
            }
            if (CurrentCodeChanged != null) {
                CurrentCodeChanged(code);
            }
            if (ConnectedServerNameChanged != null) {
                ConnectedServerNameChanged(connectedServerName);
            }
            if (AudioEnabledChanged != null) {
                AudioEnabledChanged(audioEnabled);
            }
        }
    }
}
