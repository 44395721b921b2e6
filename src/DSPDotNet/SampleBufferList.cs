using System;
using System.Collections.Generic;

namespace DSPDotNet
{
    /// <summary>
    /// Encapsulates a list of sample buffers.
    /// </summary>
    public class SampleBufferList
    {
        /// <summary>
        /// These two lists run in parallel and always have the same count. Each stored length is
        /// the number of valid samples, which can be smaller than the array's first dimension.
        /// </summary>
        private List<double[,]> _buff;
        private List<int> _buffLen;

        /// <summary>
        /// Creates a new SampleBufferList.
        /// </summary>
        public SampleBufferList()
        {
            _buff = new List<double[,]>();
            _buffLen = new List<int>();
        }

        // ---------------------------------------------------

        /// <summary>
        /// Gets the number of buffers contained in this SampleBufferList.
        /// </summary>
        public int Count
        {
            get
            {
                return _buff.Count;
            }
        }

        /// <summary>
        /// Adds a buffer to this SampleBufferList.
        /// </summary>
        /// <param name="samp">Buffer to add.</param>
        /// <param name="sampLen">Length of buffer to add.</param>
        public void Add(double[,] samp, int sampLen)
        {
            _buff.Add(samp);
            _buffLen.Add(sampLen);
        }
        /// <summary>
        /// Adds a buffer from a SampleBufferList to this SampleBufferList.
        /// </summary>
        /// <param name="sampBuffList">SampleBufferList from which the item should be added.</param>
        /// <param name="index">Index into the other SampleBufferList containing the
        /// buffer to transfer to this list.</param>
        public void Add(SampleBufferList sampBuffList, int index)
        {
            // The array itself is shared with the other list, not copied, so writes through either
            // list affect both.
            _buff.Add(sampBuffList.GetBuffer(index));
            _buffLen.Add(sampBuffList.GetBufferLength(index));
        }

        /// <summary>
        /// Removes a buffer from this SampleBufferList.
        /// </summary>
        /// <param name="index">Index of buffer to remove.</param>
        public void Remove(int index)
        {
            // Removes from both lists together so they stay in step.
            _buff.RemoveAt(index);
            _buffLen.RemoveAt(index);
        }

        /// <summary>
        /// Clears this SampleBufferList.
        /// </summary>
        public void Clear()
        {
            _buff.Clear();
            _buffLen.Clear();
        }

        /// <summary>
        /// Gets the buffer at the specified index.
        /// </summary>
        /// <param name="index">Index into this SampleBufferList.</param>
        /// <returns>Buffer at the specified index.</returns>
        public double[,] GetBuffer(int index)
        {
            return _buff[index];
        }

        /// <summary>
        /// Gets the length of the buffer at the specified index.
        /// </summary>
        /// <param name="index">Index into this SampleBufferList.</param>
        /// <returns>Length of buffer at the specified index.</returns>
        public int GetBufferLength(int index)
        {
            return _buffLen[index];
        }
    }
}
