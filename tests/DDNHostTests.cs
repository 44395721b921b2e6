using System;
using System.Runtime.InteropServices;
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
            int frameSize = bitsPerSample / 8 * chanCount;
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length * 2);
            try
            {
                Marshal.Copy(bytes, 0, buffer, bytes.Length);
                int frames = host.ModifySamples(IntPtr.Zero, buffer, bytes.Length / frameSize,
                    bitsPerSample, chanCount, sampleRate);
                byte[] result = new byte[frames * frameSize];
                Marshal.Copy(buffer, result, 0, result.Length);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void NoActivePluginLeavesPcmUnchanged()
        {
            IDDNHost host = new DDNHost();
            host.Init(IntPtr.Zero);
            byte[] pcm8 = { 0, 1, 127, 128, 129, 255 };
            byte[] pcm16 = { 0x00, 0x80, 0xFF, 0x7F, 0x00, 0x00, 0xFF, 0xFF, 0xE8, 0x03, 0x18, 0xFC };
            byte[] pcm24 = { 0x00, 0x00, 0x80, 0xFF, 0xFF, 0x7F, 0x00, 0x00, 0x00,
                             0xFF, 0xFF, 0xFF, 0x56, 0x34, 0x12, 0x01, 0x00, 0x00 };

            Assert.Equal(pcm8, Process(host, pcm8, 8, 2, 44100));
            Assert.Equal(pcm16, Process(host, pcm16, 16, 2, 44100));
            Assert.Equal(pcm24, Process(host, pcm24, 24, 2, 44100));
        }
    }
}
