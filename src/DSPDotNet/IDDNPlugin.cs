using System;

namespace DSPDotNet
{
    /// <summary>
    /// The interface a DSP plugin implements, as a class DSPDotNet.DDNPlugin in its assembly.
    /// </summary>
    public interface IDDNPlugin
    {
        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Displays a custom dialog to the user containing information about this plugin.
        /// </summary>
        /// <param name="useTopMost">Indicates whether the dialog created should be topmost.</param>
        void About(bool useTopMost);

        /// <summary>
        /// Displays a custom dialog to the user to configure settings for this plugin.
        /// </summary>
        /// <param name="useTopMost">Indicates whether the dialog created should be topmost.</param>
        void Config(bool useTopMost);

        /// <summary>
        /// Initialises the plugin when it becomes active.
        /// </summary>
        /// <param name="host">The host to return processed samples to.</param>
        void Init(IDDNHost host);

        /// <summary>
        /// Cleans up the plugin when it is removed from the active list.
        /// </summary>
        void Quit();

        /// <summary>
        /// Discards any samples or state kept from earlier buffers.
        /// </summary>
        void Flush();

        /// <summary>
        /// Processes a buffer of samples and hands the result back through the host's
        /// ReturnSamples.
        /// </summary>
        /// <param name="samp">Buffer of samples, indexed [sample, channel], ranging from -1 to 1.</param>
        /// <param name="sampCount">Number of samples in the buffer.</param>
        /// <param name="chanCount">The number of channels each sample contains.</param>
        /// <param name="sampleRate">The sampling rate of the samples, in Hz.</param>
        void ModifySamples(double[,] samp, int sampCount, int chanCount, int sampleRate);
    }
}
