using System;
using System.Runtime.InteropServices;

namespace DSPDotNet
{
    /// <summary>
    /// Converts between the player's PCM bytes and the plugins' doubles.
    /// </summary>
    public partial class DDNHost
    {
        /// <summary>
        /// Converts count samples between interleaved PCM bytes and doubles from -1 to 1.
        /// 8-bit samples are unsigned with 128 as silence; wider ones are signed little-endian.
        /// </summary>
        private static void ConvertSamples(SampleConvertType type, IntPtr samplesB, int offsetB,
            double[,] samp, int offsetD, int count, int bitsPerSample, int chanCount)
        {
            int bytesPerSample = bitsPerSample / 8;
            long full = 1L << (bitsPerSample - 1);
            int bias = (bitsPerSample == 8) ? 128 : 0;

            for (int i = 0; i < count; i++)
            {
                for (int c = 0; c < chanCount; c++)
                {
                    int pos = ((offsetB + i) * chanCount + c) * bytesPerSample;
                    long v;
                    if (type == SampleConvertType.BytesToDouble)
                    {
                        v = 0;
                        for (int b = 0; b < bytesPerSample; b++)
                            v |= (long)Marshal.ReadByte(samplesB, pos + b) << (8 * b);
                        v -= bias;
                        // Sign-extends the top bit of the widest byte.
                        if (v >= full)
                            v -= full * 2;
                        samp[offsetD + i, c] = (double)v / full;
                    }
                    else
                    {
                        v = (long)Math.Round(samp[offsetD + i, c] * full);
                        v = Math.Max(-full, Math.Min(full - 1, v)) + bias;
                        for (int b = 0; b < bytesPerSample; b++)
                            Marshal.WriteByte(samplesB, pos + b, (byte)(v >> (8 * b)));
                    }
                }
            }
        }
    }
}
