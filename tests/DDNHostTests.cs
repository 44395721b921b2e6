/*
 * Tests drive DDNHost through IDDNHost.ModifySamples as the player does, with PCM bytes in
 * unmanaged memory. Process and Process16 do the buffer handling: the input is copied into a
 * buffer with room for twice as many bytes, the host runs it, and only the frames it reports are
 * copied back. AddTestPlugin puts a TestPlugin straight into the list GetActivePlugins returns,
 * bypassing AddActivePlugin, and initialises it with the host so its output reaches the host's
 * ReturnSamples. TestPlugin can multiply its output length and scale each copy, which lets the
 * tests force more output than the buffer holds and check how the excess is queued, flushed and
 * clamped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace DSPDotNet
{
    /// <summary>
    /// Tests of DDNHost's sample processing, driven through IDDNHost as the player drives it.
    /// </summary>
    public class DDNHostTests
    {
        /// <summary>
        /// Passes bytes through ModifySamples in a buffer with room for twice as many, and
        /// returns the bytes of the frames that came back.
        /// </summary>
        internal static byte[] Process(IDDNHost host, byte[] bytes, int bitsPerSample, int chanCount, int sampleRate)
        {
            // Bytes per frame: 16-bit stereo gives 16 / 8 * 2 = 4.
            int frameSize = bitsPerSample / 8 * chanCount;
            // Twice the input length, the same room the player gives ModifySamples for output that
            // grows.
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length * 2);
            try
            {
                Marshal.Copy(bytes, 0, buffer, bytes.Length);
                // Frames are whole frames only; leftover bytes are not passed.
                int frames = host.ModifySamples(IntPtr.Zero, buffer, bytes.Length / frameSize,
                    bitsPerSample, chanCount, sampleRate);
                // Sized by the count ModifySamples returns, which can be fewer or more frames than
                // went in.
                byte[] result = new byte[frames * frameSize];
                Marshal.Copy(buffer, result, 0, result.Length);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Passes 16-bit samples through ModifySamples and returns those that came back.
        /// </summary>
        internal static short[] Process16(IDDNHost host, short[] samples, int chanCount, int sampleRate)
        {
            byte[] bytes = new byte[samples.Length * 2];
            // BlockCopy copies the shorts' bytes in machine order, which matches the host's
            // little-endian reading on a little-endian machine.
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            byte[] result = Process(host, bytes, 16, chanCount, sampleRate);
            short[] output = new short[result.Length / 2];
            Buffer.BlockCopy(result, 0, output, 0, result.Length);
            return output;
        }

        /// <summary>
        /// Puts a test plugin into the host's own active list and initialises it with the host.
        /// </summary>
        internal static TestPlugin AddTestPlugin(DDNHost host, double factor, int copies)
        {
            TestPlugin plugin = new TestPlugin(factor, copies);
            // The test relies on this being the live list the host processes, not a copy.
            host.GetActivePlugins().Add(plugin);
            // Without Init, ModifySamples would have no host to return its samples to.
            plugin.Init(host);
            return plugin;
        }

        [Fact]
        public void NoActivePluginLeavesPcmUnchanged()
        {
            IDDNHost host = new DDNHost();
            host.Init(IntPtr.Zero);
            // Each array holds three stereo frames and includes the extremes of its width: 0 and
            // 255 at 8 bits, 0x8000 and 0x7FFF at 16, 0x800000 and 0x7FFFFF at 24. These must
            // survive the trip through doubles unchanged.
            byte[] pcm8 = { 0, 1, 127, 128, 129, 255 };
            byte[] pcm16 = { 0x00, 0x80, 0xFF, 0x7F, 0x00, 0x00, 0xFF, 0xFF, 0xE8, 0x03, 0x18, 0xFC };
            byte[] pcm24 = { 0x00, 0x00, 0x80, 0xFF, 0xFF, 0x7F, 0x00, 0x00, 0x00,
                             0xFF, 0xFF, 0xFF, 0x56, 0x34, 0x12, 0x01, 0x00, 0x00 };

            Assert.Equal(pcm8, Process(host, pcm8, 8, 2, 44100));
            Assert.Equal(pcm16, Process(host, pcm16, 16, 2, 44100));
            Assert.Equal(pcm24, Process(host, pcm24, 24, 2, 44100));
        }

        [Fact]
        public void LoadingListsGainAndSkipsFilesThatAreNoPlugins()
        {
            // GetAvailablePlugins is expected to look in the Plugins folder beside the DDNHost
            // assembly.
            string pluginDir = Path.Combine(Path.GetDirectoryName(typeof(DDNHost).Assembly.Location), "Plugins");
            string text = Path.Combine(pluginDir, "readme.txt");
            string library = Path.Combine(pluginDir, "DSPDotNet.dll");
            File.WriteAllText(text, "not a plugin");
            File.Copy(typeof(DDNHost).Assembly.Location, library, true);
            try
            {
                List<PluginInfo> plugins = new DDNHost().GetAvailablePlugins();

                // Exactly one entry is expected: the text file is skipped and the copied library
                // yields the Gain plugin.
                Assert.Equal(new string[] { "Gain -6 dB" }, plugins.ConvertAll(delegate(PluginInfo p) { return p.Name; }));
            }
            finally
            {
                File.Delete(text);
                File.Delete(library);
            }
        }

        [Fact]
        public void ChainAddsRemovesAndSwapsActivePlugins()
        {
            DDNHost host = new DDNHost();
            List<IDDNPlugin> active = host.GetActivePlugins();

            // Index 0 of the available list is expected to be the Gain plugin, and each call adds
            // a new instance.
            host.AddActivePlugin(0);
            TestPlugin test = AddTestPlugin(host, 1, 1);
            host.AddActivePlugin(0);
            Assert.Equal(3, active.Count);
            Assert.Equal("Gain -6 dB", active[2].Name);
            Assert.NotSame(active[0], active[2]);
            // Both Gains were initialised with the host: they hand back a quarter.
            Assert.Equal(new short[] { 250 }, Process16(host, new short[] { 1000 }, 1, 44100));

            IDDNPlugin gain = active[0];
            host.SwapActivePlugins(0, 1);
            Assert.Same(test, active[0]);
            Assert.Same(gain, active[1]);

            // Removing a plugin is expected to call its Quit.
            host.RemoveActivePlugin(0);
            Assert.True(test.QuitCalled);
            Assert.Equal(2, active.Count);
            Assert.DoesNotContain(test, active);
        }

        [Fact]
        public void ProcessingRunsEachBlockThroughTheActiveGains()
        {
            DDNHost host = new DDNHost();
            short[] input = { 1000, -1000 };

            // With an empty chain the samples come back unchanged.
            Assert.Equal(input, Process16(host, input, 2, 44100));
            host.AddActivePlugin(0);
            Assert.Equal(new short[] { 500, -500 }, Process16(host, input, 2, 44100));
            host.AddActivePlugin(0);
            Assert.Equal(new short[] { 250, -250 }, Process16(host, input, 2, 44100));
        }

        [Fact]
        public void ValuesBeyondFullScaleAreClamped()
        {
            DDNHost host = new DDNHost();
            AddTestPlugin(host, 2, 1);

            // Factor 2 doubles every sample: 60000 clamps to 32767 and -60000 to -32768, while
            // 1000 becomes 2000 within range.
            Assert.Equal(new short[] { 32767, -32768, 2000 },
                Process16(host, new short[] { 30000, -30000, 1000 }, 1, 44100));
        }

        [Fact]
        public void OutputBeyondTwiceTheBlockStaysQueuedInOrder()
        {
            DDNHost host = new DDNHost();
            AddTestPlugin(host, 1, 3);

            // Three copies of [100, 200] give six frames [100, 200, 200, 400, 300, 600], but the
            // buffer holds only four. The last two, [300, 600], are expected to stay queued and
            // come out first on the next call, ahead of 1000 and 2000.
            Assert.Equal(new short[] { 100, 200, 200, 400 },
                Process16(host, new short[] { 100, 200 }, 1, 44100));
            Assert.Equal(new short[] { 300, 600, 1000, 2000 },
                Process16(host, new short[] { 1000, 2000 }, 1, 44100));
        }

        [Fact]
        public void FormatChangeDropsTheQueueAndFlushesEveryPlugin()
        {
            DDNHost host = new DDNHost();
            TestPlugin first = AddTestPlugin(host, 1, 3);
            TestPlugin second = AddTestPlugin(host, 1, 1);

            // This call leaves [300, 600] queued. The rate change in the next call drops that
            // queue, so that call's output starts at 1000.
            Process16(host, new short[] { 100, 200 }, 1, 44100);
            Assert.Equal(new short[] { 1000, 2000, 2000, 4000 },
                Process16(host, new short[] { 1000, 2000 }, 1, 48000));
            // A change of channel count is also a format change. One stereo frame becomes three
            // frames, and the buffer holds two of them.
            Assert.Equal(new short[] { 10, 20, 20, 40 },
                Process16(host, new short[] { 10, 20 }, 2, 48000));
            // Three flushes, one per call, so the first call with a new format counts as a change
            // too.
            Assert.Equal(3, first.Flushes);
            Assert.Equal(3, second.Flushes);
        }

        [Fact]
        public void PluginThatReturnsNothingLeavesNoOutput()
        {
            DDNHost host = new DDNHost();
            AddTestPlugin(host, 1, 0);

            // With zero copies the plugin never calls ReturnSamples, and no frames are expected
            // back.
            Assert.Empty(Process16(host, new short[] { 1000, 2000 }, 1, 44100));
        }

        [Fact]
        public void PluginThatThrowsLeavesTheChainUnlocked()
        {
            DDNHost host = new DDNHost();
            AddTestPlugin(host, 1, 1).Throws = true;
            // Swapping index 0 with itself changes nothing. It only shows whether the chain can
            // still be entered.
            ThreadStart swap = delegate { host.SwapActivePlugins(0, 0); };

            // Each failing call is followed by a swap from another thread, which must finish. That
            // shows the failure did not leave the chain held. Here ModifySamples throws; next,
            // AddActivePlugin gets an index past the single available plugin; last,
            // RemoveActivePlugin runs a Quit that throws.
            Assert.Throws<InvalidOperationException>(delegate { Process16(host, new short[] { 1000 }, 1, 44100); });
            Assert.True(RunsOnAnotherThread(swap));
            Assert.Throws<ArgumentOutOfRangeException>(delegate { host.AddActivePlugin(1); });
            Assert.True(RunsOnAnotherThread(swap));
            Assert.Throws<InvalidOperationException>(delegate { host.RemoveActivePlugin(0); });
            Assert.True(RunsOnAnotherThread(swap));
        }

        /// <summary>
        /// Runs a job on a thread of its own, as the settings window and the player each have
        /// theirs, and tells whether it ended within five seconds.
        /// </summary>
        private static bool RunsOnAnotherThread(ThreadStart job)
        {
            Thread thread = new Thread(job);
            // A background thread that never ends cannot keep the test process alive; Join returns
            // false once the five seconds pass.
            thread.IsBackground = true;
            thread.Start();
            return thread.Join(5000);
        }

        /// <summary>
        /// A plugin for the tests: it hands back one buffer holding its input copies times, the
        /// k-th copy scaled by factor * k, counts its Flush and Quit calls, and throws from
        /// ModifySamples and Quit once Throws is set.
        /// </summary>
        internal class TestPlugin : IDDNPlugin
        {
            private double _factor;
            private int _copies;
            private IDDNHost _host;
            public int Flushes;
            public bool QuitCalled;
            public bool Throws;

            public TestPlugin(double factor, int copies)
            {
                _factor = factor;
                _copies = copies;
            }

            public string Name
            {
                get { return "Test"; }
            }

            public void About(bool useTopMost) { }

            public void Config(bool useTopMost) { }

            public void Init(IDDNHost host)
            {
                _host = host;
            }

            public void Quit()
            {
                if (Throws)
                    throw new InvalidOperationException();
                QuitCalled = true;
            }

            public void Flush()
            {
                Flushes++;
            }

            public void ModifySamples(double[,] samp, int sampCount, int chanCount, int sampleRate)
            {
                if (Throws)
                    throw new InvalidOperationException();
                if (_copies == 0)
                    return;
                // Output holds copies blocks of sampCount frames each.
                double[,] output = new double[sampCount * _copies, chanCount];
                for (int k = 0; k < _copies; k++)
                    for (int i = 0; i < sampCount; i++)
                        for (int c = 0; c < chanCount; c++)
                            output[k * sampCount + i, c] = samp[i, c] * _factor * (k + 1);
                _host.ReturnSamples(output, sampCount * _copies);
            }
        }
    }
}
