// Stands in for the media player, which these machines lack: it loads DSPDotNet as the player
// does, lets the user build the chain in the settings window, then runs a WAV file through it.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DSPDotNet
{
    /// <summary>
    /// Runs IN.wav through DSPDotNet into OUT.wav, as the player would while playing it.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// Frames per call to ModifySamples. The buffers below are sized for twice this.
        /// </summary>
        private const int BlockFrames = 576;

        /// <summary>
        /// Usage: Player.exe IN.wav OUT.wav
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Player.exe IN.wav OUT.wav");
                return 2;
            }

            IDDNHost host = new DDNHost();
            // Init comes before Config and ModifySamples, as the player calls them.
            host.Init(IntPtr.Zero);
            // The player's configure button; the loop ends when the settings window is closed.
            host.Config(IntPtr.Zero);
            // Config must leave its settings window open as the first open form, since this loop
            // runs on it.
            Application.Run(Application.OpenForms[0]);

            try
            {
                Play(host, args[0], args[1]);
                return 0;
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            catch (InvalidDataException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // Runs whether Play succeeds or throws.
                host.Quit(IntPtr.Zero);
            }
        }

        // ---------------------------------------------------

        private static void Play(IDDNHost host, string inPath, string outPath)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(inPath)))
            {
                short chanCount;
                int sampleRate;
                short bitsPerSample;
                int dataLength = ReadHeader(reader, inPath, out chanCount, out sampleRate, out bitsPerSample);
                // Bytes per frame. For example, 2 channels at 16 bits give 2 × 16 / 8 = 4.
                int frameSize = chanCount * bitsPerSample / 8;
                long framesRead = 0;
                long framesWritten = 0;

                // Room for twice a block, as ModifySamples may hand back up to twice what it got.
                IntPtr buffer = Marshal.AllocHGlobal(BlockFrames * 2 * frameSize);
                try
                {
                    using (BinaryWriter writer = new BinaryWriter(File.Create(outPath)))
                    {
                        // Writes a header with a zero data length for now. It is rewritten once
                        // the number of frames written is known.
                        WriteHeader(writer, chanCount, sampleRate, bitsPerSample, 0);
                        // Also twice a block, because up to 2 × BlockFrames frames are copied back
                        // into it.
                        byte[] block = new byte[BlockFrames * 2 * frameSize];
                        // Whole frames only. A trailing partial frame is never read; for example,
                        // 10 data bytes with 4-byte frames give 2 frames.
                        int remaining = dataLength / frameSize;
                        while (remaining > 0)
                        {
                            int frames = Math.Min(remaining, BlockFrames);
                            // A short read means the file ends inside its data chunk.
                            if (reader.Read(block, 0, frames * frameSize) != frames * frameSize)
                                throw new EndOfStreamException(inPath + " ends before its data does.");
                            Marshal.Copy(block, 0, buffer, frames * frameSize);

                            // The count returned may be smaller, zero or up to twice frames, so
                            // the write below uses it and not frames.
                            int written = host.ModifySamples(IntPtr.Zero, buffer, frames,
                                bitsPerSample, chanCount, sampleRate);

                            Marshal.Copy(buffer, block, 0, written * frameSize);
                            writer.Write(block, 0, written * frameSize);
                            framesRead += frames;
                            framesWritten += written;
                            remaining -= frames;
                        }

                        writer.Seek(0, SeekOrigin.Begin);
                        // The header holds a 32-bit length.
                        WriteHeader(writer, chanCount, sampleRate, bitsPerSample, (int)(framesWritten * frameSize));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }

                Console.WriteLine("Read {0} frames, wrote {1} frames.", framesRead, framesWritten);
            }
        }

        /// <summary>
        /// Reads the RIFF chunks up to the data chunk and returns its length in bytes.
        /// </summary>
        private static int ReadHeader(BinaryReader reader, string path, out short chanCount,
            out int sampleRate, out short bitsPerSample)
        {
            string notPcm = path + " is not a PCM WAV file (8, 16 or 24 bits).";
            chanCount = 0;
            sampleRate = 0;
            bitsPerSample = 0;
            try
            {
                if (ReadId(reader) != "RIFF")
                    throw new InvalidDataException(notPcm);
                // Skips the RIFF size; chunks are walked until data instead.
                reader.ReadInt32();
                if (ReadId(reader) != "WAVE")
                    throw new InvalidDataException(notPcm);

                bool hasFormat = false;
                while (true)
                {
                    string id = ReadId(reader);
                    int length = reader.ReadInt32();
                    // A data chunk seen before fmt is skipped like any unknown chunk. On return
                    // the stream sits at the first sample byte.
                    if (id == "data" && hasFormat)
                        return length;
                    if (id == "fmt ")
                    {
                        short formatTag = reader.ReadInt16();
                        chanCount = reader.ReadInt16();
                        sampleRate = reader.ReadInt32();
                        // Skips the byte rate (4) and block align (2).
                        reader.ReadBytes(6);
                        bitsPerSample = reader.ReadInt16();
                        if (formatTag != 1 || chanCount < 1
                            || (bitsPerSample != 8 && bitsPerSample != 16 && bitsPerSample != 24))
                            throw new InvalidDataException(notPcm);
                        hasFormat = true;
                        // The 16 bytes already read (2+2+4+6+2) are subtracted, so the seek skips
                        // only any extra fmt bytes.
                        length -= 16;
                    }
                    // Chunks are padded to an even length.
                    reader.BaseStream.Seek(length + (length & 1), SeekOrigin.Current);
                }
            }
            catch (EndOfStreamException)
            {
                // A header cut short is reported as not PCM, not as an I/O error.
                throw new InvalidDataException(notPcm);
            }
        }

        private static string ReadId(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        private static void WriteHeader(BinaryWriter writer, short chanCount, int sampleRate,
            short bitsPerSample, int dataLength)
        {
            short frameSize = (short)(chanCount * bitsPerSample / 8);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // Equals 4 ("WAVE") plus 8 + 16 for the fmt chunk plus 8 for the data chunk header.
            // For example, 4000 data bytes give 4036.
            writer.Write(36 + dataLength);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write(chanCount);
            writer.Write(sampleRate);
            // Byte rate. For example, 44100 × 4 = 176400.
            writer.Write(sampleRate * frameSize);
            writer.Write(frameSize);
            writer.Write(bitsPerSample);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataLength);
        }
    }
}
