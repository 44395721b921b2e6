/*
 * Opens the settings window through IDDNHost.Config and clicks its buttons, checking after each
 * click that the active list box and the host's active chain hold the same plugins in the same
 * order, and where the selection goes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace DSPDotNet
{
    /// <summary>
    /// Tests of the settings window, opened through IDDNHost.Config as the player opens it.
    /// Needs a display (Xvfb where there is none).
    /// </summary>
    public class frmConfigTests
    {
        [Fact]
        public void ButtonsKeepTheListAndTheChainInStep()
        {
            DDNHost host = new DDNHost();
            DDNHostTests.TestPlugin test = DDNHostTests.AddTestPlugin(host, 1, 1);
            List<IDDNPlugin> active = host.GetActivePlugins();

            ((IDDNHost)host).Config(IntPtr.Zero);
            // Config returns without waiting for the window, which is taken as the last form
            // opened.
            Form form = Application.OpenForms[Application.OpenForms.Count - 1];
            try
            {
                ListBox lstActive = (ListBox)form.Controls["lstActive"];
                ListBox lstAvail = (ListBox)form.Controls["lstAvail"];
                // The window fills the active list from the existing chain and the available list
                // from the loaded plugins.
                Assert.Equal(new object[] { "Test" }, ItemsOf(lstActive));
                Assert.Equal(new object[] { "Gain -6 dB" }, ItemsOf(lstAvail));

                lstAvail.SelectedIndex = 0;
                Click(form, "btnAdd");
                Assert.Equal(new object[] { "Test", "Gain -6 dB" }, ItemsOf(lstActive));
                // Adding appends to both lists and selects the new entry.
                Assert.Equal(1, lstActive.SelectedIndex);
                IDDNPlugin gain = active[1];

                // Up and Down swap the selected entry with its neighbour in the list and in the
                // chain; the selection follows the moved entry.
                Click(form, "btnUp");
                Assert.Equal(new object[] { "Gain -6 dB", "Test" }, ItemsOf(lstActive));
                Assert.Equal(0, lstActive.SelectedIndex);
                Assert.Same(gain, active[0]);

                Click(form, "btnDown");
                Assert.Equal(new object[] { "Test", "Gain -6 dB" }, ItemsOf(lstActive));
                Assert.Equal(1, lstActive.SelectedIndex);
                Assert.Same(gain, active[1]);

                lstActive.SelectedIndex = 0;
                // Removing calls the plugin's Quit, and the selection moves to the entry that
                // remains.
                Click(form, "btnRemove");
                Assert.Equal(new object[] { "Gain -6 dB" }, ItemsOf(lstActive));
                Assert.Equal(0, lstActive.SelectedIndex);
                Assert.True(test.QuitCalled);
                Assert.Equal(new IDDNPlugin[] { gain }, active);

                int openForms = Application.OpenForms.Count;
                ((IDDNHost)host).Config(IntPtr.Zero);
                // A second Config while the window is open is expected to open no further form.
                Assert.Equal(openForms, Application.OpenForms.Count);
            }
            finally
            {
                // Closed even when an assertion fails, so no window outlives the test.
                form.Close();
            }
        }

        /// <summary>
        /// PerformClick raises the button's Click handler without a mouse.
        /// </summary>
        private static void Click(Form form, string name)
        {
            ((Button)form.Controls[name]).PerformClick();
        }

        private static object[] ItemsOf(ListBox list)
        {
            object[] items = new object[list.Items.Count];
            list.Items.CopyTo(items, 0);
            return items;
        }
    }
}
