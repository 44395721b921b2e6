using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DSPDotNet
{
    /// <summary>
    /// Provides some general needed functions and constants.
    /// </summary>
    public static class General
    {
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// GWL_EXSTYLE selects the extended window style, and WS_EX_TOPMOST is that style's
        /// always-on-top bit.
        /// </summary>
        private static readonly int GWL_EXSTYLE = -20;
        private static readonly int WS_EX_TOPMOST = 0x00000008;

        // ---------------------------------------------------

        /// <summary>
        /// Determines whether the window associated
        /// with the specified handle is a topmost form.
        /// </summary>
        /// <param name="hWnd">Handle of the window to check.</param>
        /// <returns>True if the specified window is topmost, or false otherwise.</returns>
        public static bool IsTopMost(IntPtr hWnd)
        {
            // The settings window copies the player's topmost state, so it is not left behind a
            // topmost player.
            return (GetWindowLong(hWnd, GWL_EXSTYLE) & WS_EX_TOPMOST) != 0;
        }

        /// <summary>
        /// Exchanges two objects.
        /// </summary>
        /// <typeparam name="T">Type of objects to exchange.</typeparam>
        /// <param name="obj1">First object to exchange.</param>
        /// <param name="obj2">Second object to exchange.</param>
        public static void Swap<T>(ref T obj1, ref T obj2)
        {
            // DDNHost uses this to exchange two SampleBufferList references, not their contents.
            T tmp = obj1;
            obj1 = obj2;
            obj2 = tmp;
        }
    }
}
