using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Obtanix.Utility
{
    public class HiResTimer
    {
        // Tick count from the QueryPerformanceCounter
        private long _initialCount;
        // Accumulated counts
        private long _accumulatedCounts;
        // Max time accumulated between start/stop
        private long _max;
        // Sample count
        private int _sampleCount;
        // The name of the timer
        private string _name;

        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceCounter(out long count);

        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceFrequency(out long frequency);

        /// <summary>
        /// Creates a hi resolution timer.
        /// </summary>
        /// <param name="name">The name of the timer.</param>
        public HiResTimer(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void Start()
        {
            // Reset the tick count
            QueryPerformanceCounter(out _initialCount);
            // Increment the sample count
            ++_sampleCount;
        }

        /// <summary>
        /// Stops the timer and accumulates the timer counter.
        /// </summary>
        public void Stop()
        {
            // Only accumulate a timer value if the timer was started
            if (_sampleCount <= 0)
                return;
            
            // Get the ending counter
            long count; QueryPerformanceCounter(out count);
            
            // Accumulate the count
            var difference = count - _initialCount;
            // The longest single interval is tracked separately from the running total.
            _max = Math.Max(_max, difference);
            _accumulatedCounts = _accumulatedCounts + difference;
        }

        public override string ToString()
        {
            // Stop without Start does nothing, and ToString reports this case instead of dividing
            // by zero.
            if (_sampleCount < 1)
                return _name + " never started";
            // Find the frequency
            long frequency;
            QueryPerformanceFrequency(out frequency);
            // Dividing by the counter frequency turns counter ticks into seconds. For example,
            // 30,000,000 counts over 3 samples at 10 MHz averages 1 s.
            var averageSeconds = ((double)_accumulatedCounts) / _sampleCount / frequency;
            return _name + "\n\tSamples: " + _sampleCount + 
                "\n\tMax Seconds: " + ((double)_max / frequency) +
                "\n\tAverage Seconds: " + averageSeconds + "\n";
        }
	}
}
