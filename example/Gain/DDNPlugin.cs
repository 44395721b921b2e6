using System;
using System.Windows.Forms;

namespace DSPDotNet
{
    /// <summary>
    /// A sample DSP plugin that halves every sample (gain 0.5, -6 dB).
    /// </summary>
    public class DDNPlugin : IDDNPlugin
    {
        private IDDNHost _host;

        // ---------------------------------------------------

        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        public string Name
        {
            get
            {
                return "Gain -6 dB";
            }
        }

        /// <summary>
        /// Tells the user what the plugin does.
        /// </summary>
        /// <param name="useTopMost">Indicates whether the dialog created should be topmost.</param>
        public void About(bool useTopMost)
        {
            MessageBox.Show("Halves every sample (gain 0.5, -6 dB).", Name);
        }

        /// <summary>
        /// Tells the user that the plugin has no settings.
        /// </summary>
        /// <param name="useTopMost">Indicates whether the dialog created should be topmost.</param>
        public void Config(bool useTopMost)
        {
            MessageBox.Show("This plugin has no settings.", Name);
        }

        /// <summary>
        /// Keeps the host to return processed samples to.
        /// </summary>
        /// <param name="host">The host to return processed samples to.</param>
        public void Init(IDDNHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Nothing to clean up.
        /// </summary>
        public void Quit()
        {

        }

        /// <summary>
        /// Nothing to discard: no state is kept between buffers.
        /// </summary>
        public void Flush()
        {

        }

        /// <summary>
        /// Halves the samples and hands them back to the host.
        /// </summary>
        /// <param name="samp">Buffer of samples, indexed [sample, channel].</param>
        /// <param name="sampCount">Number of samples in the buffer.</param>
        /// <param name="chanCount">The number of channels each sample contains.</param>
        /// <param name="sampleRate">The sampling rate of the samples, in Hz.</param>
        public void ModifySamples(double[,] samp, int sampCount, int chanCount, int sampleRate)
        {
            for (int i = 0; i < sampCount; i++)
                for (int c = 0; c < chanCount; c++)
                    samp[i, c] *= 0.5;

            _host.ReturnSamples(samp, sampCount);
        }
    }
}
