/*
 * Progress of one phase of session setup (manager init, or data load): counts finished steps
 * against the phase's total and gives the text the loading popup shows.
 */
using Game.Services;

namespace Game.Session {
    public class SessionInitStatus {
        public bool loading;
        public int total;
        public int done;

        public void Reset(bool loading, int total) {
            this.loading = loading;
            this.total = total;
            this.done = 0;
        }

        public void Advance() {
            done++;
        }

        /// <summary>
        /// Fraction of the phase finished, 0 to 1; an empty phase counts as finished.
        /// </summary>
        public float progress {
            get { return total <= 0 ? 1f : System.Math.Min(1f, (float)done / total); }
        }

        public string GetStatus() {
            return Loc.Get("hud.loading", "percent", Loc.Percentage(progress));
        }
    }
}
