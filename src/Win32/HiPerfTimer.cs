using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Win32
{
	/// <summary>
	/// Measures elapsed time using the high-resolution performance counter.
	/// </summary>
	internal class HiPerfTimer
	{
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(
			out long lpPerformanceCount);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(
			out long lpFrequency);

		/// <summary>
		/// Times are raw counter ticks; freq is ticks per second.
		/// </summary>
		private long		startTime, stopTime;
		private long		totalTime;
		private long		freq;

		// Constructor
		public HiPerfTimer()
		{
			startTime = 0;
			stopTime = 0;
			totalTime = 0;
			if (QueryPerformanceFrequency(out freq) == false)
				throw new Win32Exception();
		}

		// Start the timer
		public void Start()
		{
			QueryPerformanceCounter(out startTime);
		}

		// Stop the timer
		public void Stop()
		{
			QueryPerformanceCounter(out stopTime);
			// Time accumulates across Start/Stop pairs until Reset.
			totalTime += stopTime - startTime;
		}

		// Returns the total duration
		public double Duration
		{
			// Seconds are ticks divided by frequency, so 5,000,000 ticks at 10,000,000 per second
			// give 0.5.
			get { return (double)totalTime / freq; }
		}

		// Reset the duration counter
		public void Reset()
		{
			totalTime = 0;
		}
	}
}
