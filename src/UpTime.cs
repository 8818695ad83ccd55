using System;
using System.Linq;

namespace Dalvavo {
    public class UpTime {

        #region members

        private int mUpTime;

        #endregion

        #region properties

        public int upTime {
            get { return mUpTime; }
            set { mUpTime = value; }
        }

        #endregion

        #region overridden methods

        /// <summary>
        /// make a nice output from the simple up time number
        /// </summary>
        /// <returns>string with days, hours, minutes, seconds</returns>
        public override string ToString() {

            // Negative values come out as negative parts in each field.
            TimeSpan t = TimeSpan.FromSeconds(mUpTime);

            // Example: 90061 seconds gives "1d 1h 1m 1s ", including the trailing space.
            string answer = t.Days.ToString() + "d " +
                    t.Hours.ToString() + "h " +
                    t.Minutes.ToString() + "m " +
                    t.Seconds.ToString() + "s ";

            return answer;
        }
        #endregion
    }
}
