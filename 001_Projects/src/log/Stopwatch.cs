using System;

namespace lorvoFen.log {

        /// <summary>
        /// ストップウォッチクラス
        /// </summary>
        public class Stopwatch {

            /// <summary>
            /// Start Time
            /// </summary>
            public DateTime StartTime { get { return startTime; } }

            /// <summary>
            /// Split Time
            /// </summary>
            public DateTime SplitTime { get { return currentLap; } }

            /// <summary>
            /// Total Time
            /// </summary>
            public TimeSpan TotalTime { get { return currentLap - startTime; } }
            
            /// <summary>
            /// Lap Time
            /// </summary>
            public TimeSpan LapTime { get { return currentLap - previousLap; } }

            /// <summary>
            /// Start Time
            /// </summary>
            private DateTime startTime;

            /// <summary>
            /// Current Lap Time
            /// </summary>
            private DateTime currentLap;

            /// <summary>
            /// Previous Lap Time
            /// </summary>
            private DateTime previousLap;

            /// <summary>
            /// Start timer.
            /// </summary>
            public void Start() {
                // Sets all three readings to one instant, so TotalTime and LapTime are zero until
                // the first Lap.
                startTime = DateTime.Now;
                currentLap = startTime;
                previousLap = startTime;
            }

            /// <summary>
            /// Record a lap and return the lap time.
            /// </summary>
            public TimeSpan Lap() {
                // Moves the last reading back before taking a new one, so LapTime spans only the
                // time since the previous Lap or Start.
                previousLap = currentLap;
                currentLap = DateTime.Now;
                return LapTime;
            }

            /// <summary>
            /// Timing starts on construction; calling Start later restarts it. Wall-clock time is
            /// used, so a clock change shifts results.
            /// </summary>
            public Stopwatch() {
                startTime = DateTime.Now;
                currentLap = startTime;
                previousLap = startTime;
            }
        }
    }
