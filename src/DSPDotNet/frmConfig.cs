/*
 * Shows the plugins the host found and the host's active plugin chain in two list boxes, and lets
 * the user add, remove, reorder, configure or view each one. Every change goes through a DDNHost
 * method first, and then the same change is made to lstActive. Because of this, a row in lstActive
 * always matches the plugin at the same index in the host's active list. Config and About calls go
 * straight to the selected plugin and pass on the form's own TopMost setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DSPDotNet
{
    /// <summary>
    /// Provides the user interface for configuring DSPHost.
    /// </summary>
    public class frmConfig : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox lstActive;
        private System.Windows.Forms.ListBox lstAvail;
        private System.Windows.Forms.Label lblActive;
        private System.Windows.Forms.Label lblAvail;
        private System.Windows.Forms.Button btnConfig;
        private System.Windows.Forms.Button btnAbout;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;

        private DDNHost _host;
        /// <summary>
        /// Holds the host's own list objects, which the Get methods return directly. Any change
        /// made through the host therefore shows up here, and indexes taken from the list boxes
        /// index these lists.
        /// </summary>
        private List<PluginInfo> _availPlugins;
        private List<IDDNPlugin> _activePlugins;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Indicates whether to dispose of any managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstActive = new System.Windows.Forms.ListBox();
            this.lstAvail = new System.Windows.Forms.ListBox();
            this.lblActive = new System.Windows.Forms.Label();
            this.lblAvail = new System.Windows.Forms.Label();
            this.btnConfig = new System.Windows.Forms.Button();
            this.btnAbout = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstActive
            // 
            this.lstActive.FormattingEnabled = true;
            this.lstActive.Location = new System.Drawing.Point(8, 28);
            this.lstActive.Name = "lstActive";
            this.lstActive.Size = new System.Drawing.Size(164, 160);
            this.lstActive.TabIndex = 1;
            // 
            // lstAvail
            // 
            this.lstAvail.FormattingEnabled = true;
            this.lstAvail.Location = new System.Drawing.Point(240, 28);
            this.lstAvail.Name = "lstAvail";
            this.lstAvail.Size = new System.Drawing.Size(164, 160);
            this.lstAvail.TabIndex = 8;
            // 
            // lblActive
            // 
            this.lblActive.AutoSize = true;
            this.lblActive.Location = new System.Drawing.Point(8, 8);
            this.lblActive.Name = "lblActive";
            this.lblActive.Size = new System.Drawing.Size(68, 13);
            this.lblActive.TabIndex = 0;
            this.lblActive.Text = "Active DSPs:";
            // 
            // lblAvail
            // 
            this.lblAvail.AutoSize = true;
            this.lblAvail.Location = new System.Drawing.Point(240, 8);
            this.lblAvail.Name = "lblAvail";
            this.lblAvail.Size = new System.Drawing.Size(81, 13);
            this.lblAvail.TabIndex = 7;
            this.lblAvail.Text = "Available DSPs:";
            // 
            // btnConfig
            // 
            this.btnConfig.Location = new System.Drawing.Point(8, 196);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new System.Drawing.Size(60, 23);
            this.btnConfig.TabIndex = 2;
            this.btnConfig.Text = "Config";
            this.btnConfig.UseVisualStyleBackColor = true;
            this.btnConfig.Click += new System.EventHandler(this.btnConfig_Click);
            // 
            // btnAbout
            // 
            this.btnAbout.Location = new System.Drawing.Point(240, 196);
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Size = new System.Drawing.Size(60, 23);
            this.btnAbout.TabIndex = 9;
            this.btnAbout.Text = "About";
            this.btnAbout.UseVisualStyleBackColor = true;
            this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(180, 28);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(52, 23);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(180, 60);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(52, 23);
            this.btnRemove.TabIndex = 4;
            this.btnRemove.Text = "Rem";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(180, 92);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(52, 23);
            this.btnUp.TabIndex = 5;
            this.btnUp.Text = "Up";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(180, 124);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(52, 23);
            this.btnDown.TabIndex = 6;
            this.btnDown.Text = "Down";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // frmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(412, 227);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnAbout);
            this.Controls.Add(this.btnConfig);
            this.Controls.Add(this.lblAvail);
            this.Controls.Add(this.lblActive);
            this.Controls.Add(this.lstAvail);
            this.Controls.Add(this.lstActive);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DSPDotNet (Beta 1)";
            this.Load += new System.EventHandler(this.frmConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        // ---------------------------------------------------

        /// <summary>
        /// Creates a new frmConfig.
        /// </summary>
        /// <param name="host">The DDNHost object to use.</param>
        /// <param name="useTopMost">Indicates whether the form should be topmost.</param>
        public frmConfig(DDNHost host, bool useTopMost)
        {
            InitializeComponent();
            _host = host;
            // Follows whether the parent window is topmost. The About and Config dialogs of
            // plugins are then opened with the same setting.
            this.TopMost = useTopMost;
        }

        // ---------------------------------------------------

        private void frmConfig_Load(object sender, EventArgs e)
        {
            _availPlugins = _host.GetAvailablePlugins();
            _activePlugins = _host.GetActivePlugins();

            // Items are added in list order, so list box index i names list item i. btnAbout_Click
            // and btnConfig_Click rely on this.
            foreach (PluginInfo info in _availPlugins)
                lstAvail.Items.Add(info.Name);

            foreach (IDDNPlugin plugin in _activePlugins)
                lstActive.Items.Add(plugin.Name);
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            int index = lstAvail.SelectedIndex;
            if (index != -1)
                _availPlugins[index].About(this.TopMost);
        }

        private void btnConfig_Click(object sender, EventArgs e)
        {
            int index = lstActive.SelectedIndex;
            if (index != -1)
                _activePlugins[index].Config(this.TopMost);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            int index = lstAvail.SelectedIndex;
            if (index != -1)
            {
                _host.AddActivePlugin(index);
                // The host appends the new instance to the end of its chain, and Items.Add appends
                // to the end of the list box and returns the new index. Selecting that index
                // highlights the added plugin.
                lstActive.SelectedIndex = lstActive.Items.Add(
                    lstAvail.Items[index]);
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            int index = lstActive.SelectedIndex;
            if (index != -1)
            {
                _host.RemoveActivePlugin(index);
                lstActive.Items.RemoveAt(index);
                // Keeps a nearby row selected. With three items, removing index 2 gives Min(2, 1)
                // = 1, the new last row. Removing the only item gives Min(0, -1) = -1, which
                // clears the selection.
                lstActive.SelectedIndex = Math.Min(index, lstActive.Items.Count - 1);
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            int index = lstActive.SelectedIndex;
            // Index 0 cannot move up. btnDown_Click likewise refuses the last row.
            if (index != -1 && index != 0)
                MoveActivePlugin(index, index - 1);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            int index = lstActive.SelectedIndex;
            if (index != -1 && index != lstActive.Items.Count - 1)
                MoveActivePlugin(index, index + 1);
        }

        private void MoveActivePlugin(int oldIndex, int newIndex)
        {
            // The host swaps the plugins under its lock, which changes the order in which they
            // process samples. The list box rows are then swapped the same way, and the selection
            // follows the moved plugin.
            _host.SwapActivePlugins(oldIndex, newIndex);
            object v = lstActive.Items[oldIndex];
            lstActive.Items[oldIndex] = lstActive.Items[newIndex];
            lstActive.Items[newIndex] = v;
            lstActive.SelectedIndex = newIndex;
        }
    }
}
