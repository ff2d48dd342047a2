/*
 * Tracks which screens are being shared to and which shares are anticipated but not yet in place,
 * with NumberOfScreens and ScreenOffset alongside. The anticipated set is private and changes only
 * through AnticipateSharingTo, UnanticipateSharingTo and Clear. Each of these raises
 * AnticipationChanged once per screen. ScreensSharedTo is a plain settable set. Clone and Equals
 * let an owner take a before-snapshot and compare it with the current status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualPuck.Utils;

namespace VirtualPuck.Application.Data {
    public class ScreenStatus : ICloneable {
        private HashSet<int> anticipatedShares;

        public ScreenStatus() {
            Initialize();
        }

        public event Action<int, bool> AnticipationChanged;

        private void Initialize() {
            NumberOfScreens = 0;
            ScreensSharedTo = new HashSet<int>();
            anticipatedShares = new HashSet<int>();
        }
        public int NumberOfScreens {
            get;
            set;
        }

        public int ScreenOffset {
            get;
            set;
        }

        public HashSet<int> ScreensSharedTo {
            get;
            set;
        }

        public bool IsSharingToScreen(int screen) {
            return ScreensSharedTo.Contains(screen);
        }

        public bool IsSharingToAnyScreen() {
            return ScreensSharedTo.Any();
        }

        /// <summary>
        /// Fires even when the screen was already anticipated, because the result of Add is not
        /// checked; UnanticipateSharingTo likewise fires for absent screens.
        /// </summary>
        public void AnticipateSharingTo(int screen) {
            anticipatedShares.Add(screen);
            FireAnticipationChanged(screen, true);
        }

        public void UnanticipateSharingTo(int screen) {
            anticipatedShares.Remove(screen);
            FireAnticipationChanged(screen, false);
        }

        public bool IsSharingAnticipated(int screen) {
            return anticipatedShares.Contains(screen);
        }

        public bool IsAnySharingAnticpated() {
            return anticipatedShares.Any();
        }

        public int[] ScreensSharedToOrAnticipated() {
            return ScreensSharedTo.Union(anticipatedShares).ToArray();
        }

        /// <summary>
        /// Reports every anticipated screen as no longer anticipated before Initialize replaces
        /// both sets. Initialize does not touch ScreenOffset, so the offset survives Clear.
        /// </summary>
        public void Clear() {
            foreach (var screen in anticipatedShares) {
                FireAnticipationChanged(screen, false);
            }

            Initialize();
        }

        /// <summary>
        /// ScreenOffset plays no part in equality, so two statuses differing only in offset compare
        /// equal.
        /// </summary>
        protected bool Equals(ScreenStatus other) {
            return (anticipatedShares.SetEquals(other.anticipatedShares)
                && NumberOfScreens == other.NumberOfScreens &&
                ScreensSharedTo.SetEquals(other.ScreensSharedTo));
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            if (obj.GetType() != GetType()) {
                return false;
            }
            return Equals((ScreenStatus)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Only the set sizes are hashed, as equality compares the sets' contents.
                var hashCode = (anticipatedShares != null
                    ? anticipatedShares.Count : 0);
                hashCode = (hashCode * 397) ^ NumberOfScreens;
                hashCode = (hashCode * 397) ^ (ScreensSharedTo != null
                    ? ScreensSharedTo.Count : 0);
                return hashCode;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Both sets are copied into new HashSets, so later edits to this status do not show in the
        /// clone. Event subscribers and ScreenOffset are not carried over, so the clone's offset is
        /// 0.
        /// </summary>
        public object Clone() {
            return new ScreenStatus {
                anticipatedShares = new HashSet<int>(anticipatedShares),
                NumberOfScreens = NumberOfScreens,
                ScreensSharedTo = new HashSet<int>(ScreensSharedTo)
            };
        }

        #endregion

        private void FireAnticipationChanged(int screen, bool anticipating) {
            if (AnticipationChanged != null) {
                AnticipationChanged(screen, anticipating);
            }
        }
    }
}
