/*
 * Puts a 4-second limit on each screen's sharing anticipation. Whenever AppState reports an
 * anticipation change for a screen, any pending timeout for that screen is cancelled. If
 * anticipation was switched on, a new timeout is scheduled on the app worker, and it calls
 * UnanticipateSharingTo for that screen. The dictionary holds at most one pending timeout per
 * screen.
 */
using System.Collections.Generic;
using VirtualPuck.Application.Data;
using VirtualPuck.Utils;

namespace VirtualPuck.Application {
    public class AnticipationManager {
        public const int AnticipationTimeoutMillis = 4000;

        private readonly AppState appState;
        private readonly IScheduler scheduler;
        private readonly IAppWorker appWorker;

        private readonly Dictionary<int, ICancellable> anticipationTimeouts;

        public AnticipationManager(AppState appState, IScheduler scheduler, IAppWorker appWorker) {
            this.appState = appState;
            this.scheduler = scheduler;
            this.appWorker = appWorker;

            anticipationTimeouts = new Dictionary<int, ICancellable>();

            appState.AnticipationChanged += (screen, anticipating) => {
                // Cancelling first restarts the window: anticipating screen 2 at 0 s and again at
                // 3 s makes the timeout fire at 7 s. It also keeps Add from meeting an existing
                // key.
                CancelAnticipationTimeoutForScreen(screen);
                if (anticipating) {
                    StartAnticipationTimeout(screen);
                }
            };
        }

        private void StartAnticipationTimeout(int screen) {
            var task = scheduler.RunAfterMillis(AnticipationTimeoutMillis, appWorker, () => { 
                appState.UnanticipateSharingTo(screen);
            });
            anticipationTimeouts.Add(screen, task);
        }

        private void CancelAnticipationTimeoutForScreen(int screen) {
            if (anticipationTimeouts.ContainsKey(screen)) {
                var task = anticipationTimeouts[screen];
                if (task != null) {
                    task.Cancel();
                    RemoveAnticipationTimeoutForScreen(screen);
                }
            }
        }

        private void RemoveAnticipationTimeoutForScreen(int screen) {
            anticipationTimeouts.Remove(screen);
        }
    }
}
