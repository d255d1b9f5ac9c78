/*
 * A progress window for a batch job that other code feeds with log text, errors, and per-item and
 * overall progress. Its public update methods can be called from a worker thread because they
 * re-post themselves to the UI thread with BeginInvoke. The overall bar gives each item 100 units,
 * so the current item's fraction moves it smoothly, and the title shows the overall percentage.
 * Finished shows a summary that includes the collected errors. Pressing Abort, or closing the
 * window while work is still running, calls the owning form's Abort.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WinMP3Packer {
	public class StatusForm : System.Windows.Forms.Form {
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button btnAbort;
		private System.Windows.Forms.CheckBox cbLeaveWindowOpen;
		private MainForm mainForm;
		/// <summary>
		/// Static, so the checkbox choice carries over to later instances of this window in the
		/// same process.
		/// </summary>
		private static bool leaveWindowOpen = true;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel pnlAbort;
		private System.Windows.Forms.ProgressBar pbSingle;
		private System.Windows.Forms.ProgressBar pbBatch;
		/// <summary>
		/// Collects every error text so Finished can repeat it in the summary and keep the window
		/// open.
		/// </summary>
		private string errorOutput = "";
		/// <summary>
		/// Number of completed items, kept in item units and scaled by 100 in SetBatchValue.
		/// </summary>
		private int batchProgress = 0;
		private System.Windows.Forms.Button btnClose;

		private delegate void AppendTextDelegate(string text);
		private delegate void SetProgressDelegate(int progress, int maxProgress);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StatusForm() {
			InitializeComponent();
			cbLeaveWindowOpen.Checked = leaveWindowOpen;
		}

		public StatusForm(MainForm mainForm) : this() {
			this.mainForm = mainForm;
		}

		public void AppendText(string text) {
			if(InvokeRequired) {
				BeginInvoke(new AppendTextDelegate(AppendText), new object[] { text });
			} else {
				if (text != "") {
					// Removes carriage returns, then turns each line feed into the platform
					// newline, so "a\r\nb" and "a\nb" both show as two lines.
					text = text.Replace("\r", "");
					text = text.Replace("\n", Environment.NewLine);
					textBox1.Text += text;
					// Moving the caret to the end before ScrollToCaret keeps the newest output in
					// view.
					textBox1.SelectionStart = textBox1.Text.Length;
					textBox1.SelectionLength = 0;
					textBox1.ScrollToCaret();
				}
			}
		}

		public void AppendError(string text) {
			if(InvokeRequired) {
				BeginInvoke(new AppendTextDelegate(AppendError), new object[] { text });
			} else {
				if(text != "") {
					AppendText(text);
					errorOutput += text;
				}
			}
		}

		public void Finished(int itemsProcessed, int itemsSkipped, int itemsFailed, long sizeSource, long sizeDestination, bool skippedWereCopied) {
			btnAbort.Enabled = false;
			btnClose.Enabled = true;
			Text = "Done";
			string statusText;
			if(skippedWereCopied) {
				statusText = itemsProcessed.ToString() + " items successfully processed and " + itemsSkipped.ToString() + " items copied (In: " + BytesToText(sizeSource) + ", Out: " + BytesToText(sizeDestination) + ")." + Environment.NewLine;
				// Copied items are already reported in the first line, so zeroing the count keeps
				// them out of the skipped count.
				itemsSkipped = 0;
			} else {
				statusText = itemsProcessed.ToString() + " items successfully processed (In: " + BytesToText(sizeSource) + ", Out: " + BytesToText(sizeDestination) + ")." + Environment.NewLine;
			}
			if(sizeDestination > sizeSource) {
				double amount = 1;
				// With no source bytes the increase shows as 100%. For 200 bytes in and 250 out,
				// the ratio is 0.25 and P1 formats it as 25.0%.
				if(sizeSource > 0) amount = (double)(sizeDestination - sizeSource) / sizeSource;
				statusText += amount.ToString("P1") + " increase in size." + Environment.NewLine;
			} else {
				double amount = 0;
				if(sizeSource > 0) amount = (double)(sizeSource - sizeDestination) / sizeSource;
				statusText += amount.ToString("P1") + " decrease in size." + Environment.NewLine;
			}
			if(!skippedWereCopied) statusText += itemsSkipped.ToString() + " items " + (skippedWereCopied ? "copied" : "skipped") + "." + Environment.NewLine;
			statusText += itemsFailed.ToString() + " items failed.";
			if(errorOutput != "") statusText += Environment.NewLine + errorOutput;
			MessageBox.Show(this, statusText, "WinMP3Packer", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			// The checkbox closes the window only when no errors were collected; a run with errors
			// always stays open.
			if(!leaveWindowOpen && errorOutput == "") Close();
		}

		public void SetSingleProgress(int progress, int maxProgress) {
			if(InvokeRequired) {
				BeginInvoke(new SetProgressDelegate(SetSingleProgress), new object[] { progress, maxProgress });
			} else {
				if(pbSingle.Maximum != maxProgress) pbSingle.Maximum = maxProgress;
				if(pbSingle.Value != progress) pbSingle.Value = progress;
				SetBatchValue();
			}
		}

		public void SetBatchProgress(int progress, int maxProgress) {

			if(InvokeRequired) {
				BeginInvoke(new SetProgressDelegate(SetBatchProgress), new object[] { progress, maxProgress });
			} else {
				pbBatch.Value = 0;
				// Each item gets 100 units, so 5 items give a maximum of 500.
				if(pbBatch.Maximum != maxProgress*100) pbBatch.Maximum = maxProgress*100;
				batchProgress = progress;
				// A new batch position starts the current item's bar at zero.
				pbSingle.Value = 0;
				SetBatchValue();
			}
		}

		public void IncrementBatchProgress() {
			if(InvokeRequired) {
				BeginInvoke(new System.Threading.ThreadStart(IncrementBatchProgress));
			} else {
				batchProgress++;
				pbSingle.Value = 0;
				SetBatchValue();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StatusForm));
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.pnlAbort = new System.Windows.Forms.Panel();
			this.btnClose = new System.Windows.Forms.Button();
			this.cbLeaveWindowOpen = new System.Windows.Forms.CheckBox();
			this.btnAbort = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pbBatch = new System.Windows.Forms.ProgressBar();
			this.pbSingle = new System.Windows.Forms.ProgressBar();
			this.pnlAbort.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(552, 224);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = "";
			// 
			// pnlAbort
			// 
			this.pnlAbort.Controls.Add(this.btnClose);
			this.pnlAbort.Controls.Add(this.cbLeaveWindowOpen);
			this.pnlAbort.Controls.Add(this.btnAbort);
			this.pnlAbort.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlAbort.Location = new System.Drawing.Point(0, 277);
			this.pnlAbort.Name = "pnlAbort";
			this.pnlAbort.Size = new System.Drawing.Size(552, 48);
			this.pnlAbort.TabIndex = 1;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Enabled = false;
			this.btnClose.Location = new System.Drawing.Point(480, 8);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(64, 32);
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "&Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// cbLeaveWindowOpen
			// 
			this.cbLeaveWindowOpen.Checked = true;
			this.cbLeaveWindowOpen.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbLeaveWindowOpen.Location = new System.Drawing.Point(8, 16);
			this.cbLeaveWindowOpen.Name = "cbLeaveWindowOpen";
			this.cbLeaveWindowOpen.Size = new System.Drawing.Size(216, 16);
			this.cbLeaveWindowOpen.TabIndex = 1;
			this.cbLeaveWindowOpen.Text = "&Leave window open after processing.";
			this.cbLeaveWindowOpen.CheckedChanged += new System.EventHandler(this.cbLeaveWindowOpen_CheckedChanged);
			// 
			// btnAbort
			// 
			this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAbort.Location = new System.Drawing.Point(408, 8);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new System.Drawing.Size(64, 32);
			this.btnAbort.TabIndex = 0;
			this.btnAbort.Text = "&Abort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.pbBatch);
			this.panel2.Controls.Add(this.pbSingle);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.DockPadding.All = 2;
			this.panel2.Location = new System.Drawing.Point(0, 224);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(552, 53);
			this.panel2.TabIndex = 2;
			// 
			// pbBatch
			// 
			this.pbBatch.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pbBatch.Location = new System.Drawing.Point(2, 28);
			this.pbBatch.Name = "pbBatch";
			this.pbBatch.Size = new System.Drawing.Size(548, 23);
			this.pbBatch.TabIndex = 1;
			// 
			// pbSingle
			// 
			this.pbSingle.Dock = System.Windows.Forms.DockStyle.Top;
			this.pbSingle.Location = new System.Drawing.Point(2, 2);
			this.pbSingle.Name = "pbSingle";
			this.pbSingle.Size = new System.Drawing.Size(548, 23);
			this.pbSingle.TabIndex = 0;
			// 
			// StatusForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(552, 325);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.pnlAbort);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "StatusForm";
			this.Text = "Status";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.StatusForm_Closing);
			this.pnlAbort.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnAbort_Click(object sender, System.EventArgs e) {
			mainForm.Abort();
		}

		private void cbLeaveWindowOpen_CheckedChanged(object sender, System.EventArgs e) {
			leaveWindowOpen = cbLeaveWindowOpen.Checked;
		}

		private void UpdateTitle() {
			// For a value of 250 of 500, the title becomes "50% Complete.".
			string newTitle = Math.Floor(Convert.ToDouble(pbBatch.Value*100) / pbBatch.Maximum) + "% Complete.";
			if(Text != newTitle) Text = newTitle;
		}

		private void SetBatchValue() {
			// With batchProgress 2 and the single bar at 40 of 80, this gives 40*100/80 + 200 =
			// 250. The result is clamped to the bar's maximum.
			int progress = pbSingle.Value*100 / pbSingle.Maximum + batchProgress*100;
			progress = Math.Min(progress, pbBatch.Maximum);
			if(pbBatch.Value != progress) {
				pbBatch.Value = progress;
				UpdateTitle();
			}
		}

		private void StatusForm_Closing(object sender, CancelEventArgs e) {
			// Abort stays enabled until Finished runs, so this prompt appears only while work is
			// still in progress.
			if(btnAbort.Enabled) {
				DialogResult result = MessageBox.Show(this, "This will abort the operation. Continue?","WinMP3Packer", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if(result == DialogResult.OK) {
					mainForm.Abort();
				} else {
					e.Cancel = true;
				}
			}
		}

		private string BytesToText(long bytes) {
			// Uses binary units, so 1536 bytes gives "1.50 KiB".
			if(bytes < Math.Pow(2, 10)) { 
				return bytes.ToString() + " bytes";
			} else if(bytes < Math.Pow(2, 20)) {
				return (bytes/Math.Pow(2, 10)).ToString("N2") + " KiB";
			} else if(bytes < Math.Pow(2, 30)) {
				return (bytes/Math.Pow(2, 20)).ToString("N2") + " MiB";
			} else {
				return (bytes/Math.Pow(2, 30)).ToString("N2") + " GiB";
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e) {
			Close();
		}

	}
}
