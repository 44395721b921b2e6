using System;

namespace DSPDotNet
{
    /// <summary>
    /// The interface through which the player drives the DSP host, and through which
    /// plugins hand their processed samples back to it.
    /// </summary>
    public interface IDDNHost
    {
        /// <summary>
        /// Performs global initialisation tasks that occur only when the DSP is enabled.
        /// </summary>
        /// <param name="hwndParent">Handle to parent window</param>
        void Init(IntPtr hwndParent);

        /// <summary>
        /// Performs global cleanup tasks when the DSP is disabled
        /// </summary>
        /// <param name="hwndParent">Handle to parent window</param>
        void Quit(IntPtr hwndParent);

        /// <summary>
        /// Displays a custom dialog to the user to configure settings for this DSPDLL.
        /// </summary>
        /// <param name="hwndParent">Handle to parent window.</param>
        void Config(IntPtr hwndParent);

        /// <summary>
        /// Modifies the samples by passing them through various plugins.
        /// </summary>
        /// <param name="hwndParent">Handle to parent window.</param>
        /// <param name="samplesB">The pointer to the byte array containing the samples.</param>
        /// <param name="sampleCount">The number of samples to process.</param>
        /// <param name="bitsPerSample">The number of bits in each sample.</param>
        /// <param name="chanCount">The number of channels each sample contains.</param>
        /// <param name="sampleRate">The sampling rate of the supplied samples, in Hz.</param>
        /// <returns>The number of samples to be written by the player.</returns>
        int ModifySamples(IntPtr hwndParent, IntPtr samplesB, int sampleCount, int bitsPerSample, int chanCount, int sampleRate);

        /// <summary>
        /// Used by modules to return a buffer back to DSPDotNet.
        /// </summary>
        /// <param name="sampO">Buffer to return to DSPDotNet.</param>
        /// <param name="sampOCount">Length of buffer.</param>
        void ReturnSamples(double[,] sampO, int sampOCount);
    }
}
