using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;

namespace DSPDotNet
{
    /// <summary>
    /// Implements the IDDNHost interface as well as provides
    /// functions needed by the DSPDotNet host application.
    /// </summary>
    public partial class DDNHost : IDDNHost
    {
        private Win32.HiPerfTimer _timer = new Win32.HiPerfTimer();

        private frmConfig _configForm;
        private List<PluginInfo> _pluginInfo;
        private List<IDDNPlugin> _pluginInst;
        private SampleBufferList _returnBuffer;
        private SampleBufferList _outputBuffer;
        private int _outputBufferOffset;
        private int _lastChanCount;
        private int _lastSampleRate;

        // ---------------------------------------------------

        /// <summary>
        /// Creates a new DDNHost.
        /// </summary>
        public DDNHost()
        {
            // Plugins are read from a "Plugins" folder beside this assembly; if that folder is
            // missing, Directory.GetFiles throws and construction fails.
            string pluginDir = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "Plugins");

            _pluginInfo = new List<PluginInfo>();
            _pluginInst = new List<IDDNPlugin>();
            _returnBuffer = new SampleBufferList();
            _outputBuffer = new SampleBufferList();
            _outputBufferOffset = 0;
            // -1 never matches a real format, so the first ModifySamples call always resets the
            // output queue and flushes the plugins.
            _lastChanCount = -1;
            _lastSampleRate = -1;

            LoadPlugins(pluginDir);
        }

        // ---------------------------------------------------

        // IDDN interface functions

        /// <summary>
        /// Performs global initialisation tasks that occur only when the DSP is enabled.
        /// </summary>
        /// <param name="hwndParent">Handle to parent window</param>
        public void Init(IntPtr hwndParent)
        {

        }

        /// <summary>
        /// Performs global cleanup tasks when the DSP is disabled
        /// </summary>
        /// <param name="hwndParent">Handle to parent window</param>
        public void Quit(IntPtr hwndParent)
        {

        }

        /// <summary>
        /// Displays a custom dialog to the user to configure settings for this DSPDLL.
        /// </summary>
        /// <param name="hwndParent">Handle to parent window.</param>
        public void Config(IntPtr hwndParent)
        {
            // Only one settings window is kept; a new one is created after the old one has been
            // closed and disposed.
            if (_configForm == null || _configForm.IsDisposed)
            {
                _configForm = new frmConfig(this,
                    General.IsTopMost(hwndParent));
                _configForm.Show();
            }
            else
            {
                _configForm.Activate();
            }
        }

        /// <summary>
        /// Modifies the samples by passing them through various plugins.
        /// </summary>
        /// <param name="hwndParent">Handle to parent window.</param>
        /// <param name="samplesB">The pointer to the byte array containing the samples.</param>
        /// <param name="sampleCount">The number of samples to process.</param>
        /// <param name="bitsPerSample">The number of bits in each sample.</param>
        /// <param name="chanCount">The number of channels each sample contains.</param>
        /// <param name="sampleRate">The sampling rate of the supplied samples, in Hz.</param>
        /// <returns>The number of samples to be written by Winamp.</returns>
        public int ModifySamples(IntPtr hwndParent, IntPtr samplesB, int sampleCount, int bitsPerSample, int chanCount, int sampleRate)
        {
            // The active list doubles as the lock, so Add, Remove and Swap from the settings
            // window cannot interleave with a processing pass.
            Monitor.Enter(_pluginInst);
            try
            {
                // Queued output and plugin state belong to the old format, so a change in channels or
                // rate discards them.
                if (_lastChanCount != chanCount || _lastSampleRate != sampleRate)
                {
                    _lastChanCount = chanCount;
                    _lastSampleRate = sampleRate;
                    _outputBuffer.Clear();
                    _outputBufferOffset = 0;

                    for (int i = 0; i < _pluginInst.Count; i++)
                        _pluginInst[i].Flush();
                }
            
                // Get the samples as an array of doubles that range from -1 to 1.
                double[,] samp = new double[sampleCount, chanCount];
                ConvertSamples(SampleConvertType.BytesToDouble,
                    samplesB, 0, samp, 0, sampleCount, bitsPerSample, chanCount);

                // The chain starts with a single buffer holding the converted input; with no active
                // plugins it passes straight to output.
                SampleBufferList inBuff = new SampleBufferList();
                inBuff.Add(samp, sampleCount);

                for (int i = 0; i < _pluginInst.Count; i++)
                {
                    for (int j = 0; j < inBuff.Count; j++)
                    {
                        // A plugin hands back its processed samples through ReturnSamples, which fills
                        // _returnBuffer, not through a return value.
                        _pluginInst[i].ModifySamples(inBuff.GetBuffer(j), inBuff.GetBufferLength(j), chanCount, sampleRate);
                    }
                    // After each plugin the emptied input list and _returnBuffer trade places, so
                    // whatever the plugin returned becomes the next plugin's input. A plugin that
                    // returns nothing leaves the next stage with no input.
                    inBuff.Clear();
        
                    // Process the return buffer
                    General.Swap<SampleBufferList>(ref inBuff, ref _returnBuffer);
                }

                // inBuff now holds the last stage's buffers, queued behind output still pending from
                // earlier calls.
                for (int j = 0; j < inBuff.Count; j++)
                    _outputBuffer.Add(inBuff, j);
            }
            finally
            {
                Monitor.Exit(_pluginInst);
            }

            // The caller's buffer receives up to twice sampleCount samples, for example up to 1152
            // for 576 in; anything beyond that stays queued for later calls.
            return WriteOutputSamples(samplesB, sampleCount * 2, bitsPerSample, chanCount);
        }

        /// <summary>
        /// Used by modules to return a buffer back to DSPDotNet when
        /// the buffer wasn't returned by the ModifySamples function.
        /// </summary>
        /// <param name="sampO">Buffer to return to DSPDotNet.</param>
        /// <param name="sampOCount">Length of buffer.</param>
        public void ReturnSamples(double[,] sampO, int sampOCount)
        {
            // Buffers land in the list that the current ModifySamples pass swaps in after the
            // plugin returns.
            _returnBuffer.Add(sampO, sampOCount);
        }

        /// <summary>
        /// Drains queued buffers in order, starting with the oldest. _outputBufferOffset marks how
        /// far the head buffer has already been written, so a buffer can span several calls.
        /// </summary>
        private int WriteOutputSamples(IntPtr samplesB, int maxSampleCount, int bitsPerSample, int chanCount)
        {
            double[,] buffer;
            int bufferLength;
            int bufferRemaining;
            int written;
            int writtenTotal = 0;
            while (maxSampleCount != 0 && _outputBuffer.Count != 0)
            {
                buffer = _outputBuffer.GetBuffer(0);
                bufferLength = _outputBuffer.GetBufferLength(0);
                bufferRemaining = bufferLength - _outputBufferOffset;

                // Example: head length 100, offset 0, max 60 writes 60 and leaves offset 60; the
                // next call writes the remaining 40 and drops the buffer.
                written = Math.Min(bufferRemaining, maxSampleCount);
                // writtenTotal is the sample position in samplesB where this chunk begins.
                ConvertSamples(SampleConvertType.DoubleToBytes, samplesB, writtenTotal,
                    buffer, _outputBufferOffset, written,
                    bitsPerSample, chanCount);

                if (written == bufferRemaining)
                {
                    _outputBuffer.Remove(0);
                    _outputBufferOffset = 0;
                }
                else
                    _outputBufferOffset += written;

                writtenTotal += written;
                maxSampleCount -= written;
            }

            return writtenTotal;
        }

        // ---------------------------------------------------

        // Methods added for this plugin.

        private void LoadPlugins(string dir)
        {
            // Every file in the folder is tried; files that do not load as plugins are skipped.
            string[] files = Directory.GetFiles(dir);
            foreach (string file in files)
            {
                PluginInfo pi = PluginInfo.LoadPlugin(file);
                if (pi != null)
                    _pluginInfo.Add(pi);
            }
        }

        /// <summary>
        /// Returns the available plugins reachable by this host.
        /// </summary>
        /// <returns>List of PluginInfo objects corresponding to the available plugins.</returns>
        public List<PluginInfo> GetAvailablePlugins()
        {
            return _pluginInfo;
        }
        /// <summary>
        /// Returns the active plugins used by this host.
        /// </summary>
        /// <returns>List of IDDNPlugin objects corresponding to the active plugins.</returns>
        public List<IDDNPlugin> GetActivePlugins()
        {
            return _pluginInst;
        }

        /// <summary>
        /// Adds an active plugin to the host.
        /// </summary>
        /// <param name="index">Index into the available plugin list to load.</param>
        public void AddActivePlugin(int index)
        {
            Monitor.Enter(_pluginInst);
            try
            {
                // Each activation creates a new instance, so the same plugin can appear in the chain
                // more than once.
                IDDNPlugin plugin = _pluginInfo[index].CreateInstance();
                _pluginInst.Add(plugin);
                // Init receives the host so the plugin can call ReturnSamples.
                plugin.Init(this);
            }
            finally
            {
                Monitor.Exit(_pluginInst);
            }
        }

        /// <summary>
        /// Removes an active plugin from the host.
        /// </summary>
        /// <param name="index">Index into the active plugin list to remove.</param>
        public void RemoveActivePlugin(int index)
        {
            Monitor.Enter(_pluginInst);
            try
            {
                // Quit runs while the plugin is still in the list and under the lock.
                _pluginInst[index].Quit();
                _pluginInst.RemoveAt(index);
            }
            finally
            {
                Monitor.Exit(_pluginInst);
            }
        }

        /// <summary>
        /// Swaps two active plugins, changing their execution order.
        /// </summary>
        /// <param name="index1">Index of first active plugin to swap.</param>
        /// <param name="index2">Index of second active plugin to swap.</param>
        public void SwapActivePlugins(int index1, int index2)
        {
            Monitor.Enter(_pluginInst);
            IDDNPlugin p = _pluginInst[index1];
            _pluginInst[index1] = _pluginInst[index2];
            _pluginInst[index2] = p;
            Monitor.Exit(_pluginInst);
        }

        // ---------------------------------------------------

        /// <summary>
        /// Defines conversion types needed when converting sample buffers.
        /// </summary>
        private enum SampleConvertType
        {
            BytesToDouble,
            DoubleToBytes,
        }
    }
}
