/*
 * Shows a web page in an embedded browser and, once switched to its mp3packer mode, lets the user
 * replace the mp3packer engine executable. Callers set URL to navigate and may assign AboutEXE to
 * show the GPL note and the upgrade link. The link handler moves the current engine at
 * MainForm.LocationMP3PackerExe aside as a timestamped backup and copies the chosen file into
 * place. It then reports the MainForm.MP3PackerVersion values read before and after, and restores
 * the backup when a step fails.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace WinMP3Packer
{
	/// <summary>
	/// About dialog showing a web page, with an option to upgrade mp3packer.exe.
	/// </summary>
	public class AboutMP3PackerForm : System.Windows.Forms.Form
	{
		private AxSHDocVw.AxWebBrowser axWebBrowser1;
		private System.Windows.Forms.Panel pnlUpgrade;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Label lblGPL;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutMP3PackerForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Reading returns the browser's current location; writing starts navigation with every
		/// optional argument left empty.
		/// </summary>
		public string URL { 
			get { return axWebBrowser1.LocationURL; }
			set {
				object o = null;
				axWebBrowser1.Navigate(value, ref o, ref o, ref o, ref o);
			}
		}
		public bool AboutEXE 
		{ 
			// Assigning any value, true or false, retitles the dialog and shows both the GPL label
			// and the upgrade panel; nothing in this form hides them again.
			set { 
				this.Text = "About mp3packer"; 
				lblGPL.Visible = true; 
				this.pnlUpgrade.Visible = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) 
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutMP3PackerForm));
			this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
			this.lblGPL = new System.Windows.Forms.Label();
			this.pnlUpgrade = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.label3 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit();
			this.pnlUpgrade.SuspendLayout();
			this.SuspendLayout();
			this.axWebBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.axWebBrowser1.Enabled = true;
			this.axWebBrowser1.Location = new System.Drawing.Point(2, 34);
			this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser1.OcxState")));
			this.axWebBrowser1.Size = new System.Drawing.Size(852, 377);
			this.axWebBrowser1.TabIndex = 0;
			this.lblGPL.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblGPL.Location = new System.Drawing.Point(2, 2);
			this.lblGPL.Name = "lblGPL";
			this.lblGPL.Size = new System.Drawing.Size(852, 16);
			this.lblGPL.TabIndex = 1;
			this.lblGPL.Text = "Note: mp3packer.exe provides the back-end processing engine for this program. Only mp3packer is released under the GPL.";
			this.lblGPL.Visible = false;
			this.pnlUpgrade.Controls.Add(this.label2);
			this.pnlUpgrade.Controls.Add(this.linkLabel1);
			this.pnlUpgrade.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlUpgrade.Location = new System.Drawing.Point(2, 18);
			this.pnlUpgrade.Name = "pnlUpgrade";
			this.pnlUpgrade.Size = new System.Drawing.Size(852, 16);
			this.pnlUpgrade.TabIndex = 3;
			this.pnlUpgrade.Visible = false;
			this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label2.Location = new System.Drawing.Point(55, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(797, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "to select a new version of the mp3packer.exe file";
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.linkLabel1.Location = new System.Drawing.Point(0, 0);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(55, 16);
			this.linkLabel1.TabIndex = 0;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Click here";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.TabIndex = 0;
			this.openFileDialog1.Filter = "MP3 Audio|*.mp3|All Files|*.*";
			this.openFileDialog1.Multiselect = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(856, 413);
			this.Controls.Add(this.axWebBrowser1);
			this.Controls.Add(this.pnlUpgrade);
			this.Controls.Add(this.lblGPL);
			this.DockPadding.All = 2;
			this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
			this.Name = "AboutMP3PackerForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About WinMP3Packer";
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit();
			this.pnlUpgrade.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Captured before any file is moved so the final report can show the version that
				// was replaced.
				string oldVersion = MainForm.MP3PackerVersion;
				// Replaces the designer's MP3 filter, so the dialog offers only files named
				// mp3packer*.exe.
				openFileDialog1.Filter = "mp3packer program (mp3packer*.exe)|mp3packer*.exe";
				if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
				{
					string fileName = openFileDialog1.FileName;
					if (File.Exists(fileName))
					{
						string backup = "";

						if (File.Exists(MainForm.LocationMP3PackerExe))
						{
							// Save the current mp3packer.exe version as mp3packer.backup-20050716-120000.exe
							backup = MainForm.LocationMP3PackerExe;
							int n = backup.LastIndexOf(".exe");
							if (n > 0)
							{
								backup = backup.Substring(0, n);
								backup = backup + ".backup-" + DateTime.Now.ToString("yyyyMMdd-HHmmss"); 
								backup += ".exe";
							}
							File.Move(MainForm.LocationMP3PackerExe, backup);
						}

						// If the chosen file vanished when the current engine was moved aside, the
						// user picked that same file, so the backup is put back instead of
						// copying.
						if (!File.Exists(fileName) && backup != "")
						{
							File.Move(backup, MainForm.LocationMP3PackerExe);
							MessageBox.Show(this, "Upgrade failed: Attempted to select the current mp3packer.exe", "Upgrade status", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
						else
						{
							// Copy without overwrite works here because the old engine has already
							// been moved away. A failed copy moves the backup back.
							try
							{
								File.Copy(fileName, MainForm.LocationMP3PackerExe);
							}
							catch
							{
								if (backup != "") File.Move(backup, MainForm.LocationMP3PackerExe);
								// The rethrow reaches the outer catch, which shows the exception
								// text to the user.
								throw;
							}
							// Read after the copy so it reflects the newly installed file.
							string newVersion = MainForm.MP3PackerVersion;
							string s = "Upgrade succeeded.";
							s += "\nOld version: " + oldVersion;
							s += "\nNew version: " + newVersion;
							if (backup != "") s += "\nThe previous version has been moved to " + backup;
							MessageBox.Show(this, s, "Upgrade status", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure shows the full exception text.
				MessageBox.Show(this, ex.ToString());	
			}
		}

	}
}
