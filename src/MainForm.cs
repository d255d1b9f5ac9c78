/*
 * Lets the user list MP3 files and folders, keep option sets as named profiles in WinMP3Packer.xml
 * beside the program, and pack each file with mp3packer.exe from the same folder. Option values
 * move between the controls and the current Settings object through LoadSettings and
 * StoreSettings, so StoreSettings runs before a profile is switched, cloned, saved, checked for
 * changes or processed. Processing builds a queue on the UI thread, then a background thread
 * passes each item through ProcessItem, which reads its header, picks pack, copy or skip, and may
 * run the engine. The worker and Abort share aborted and engineProcess under abortLock, so a batch
 * can stop between items or during an engine run.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace WinMP3Packer
{
	/// <summary>
	/// The main window: the input list, the settings profiles and their options, and the batch.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// RunBatch counts Copied together with Skipped, so the totals have three buckets, not
		/// four.
		/// </summary>
		public enum ItemResult { Processed, Skipped, Copied, Failed }

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.MenuItem miAboutMP3Packer;
		private System.Windows.Forms.GroupBox gbInputFiles;
		private System.Windows.Forms.ListBox lbInput;
		private System.Windows.Forms.Button btAddFiles;
		private System.Windows.Forms.Button btAddFolder;
		private System.Windows.Forms.Button btClear;
		private System.Windows.Forms.Label lblProfile;
		private System.Windows.Forms.ComboBox cbProfile;
		private System.Windows.Forms.Button btNewProfile;
		private System.Windows.Forms.Button btSave;
		private System.Windows.Forms.GroupBox gbInputKind;
		private System.Windows.Forms.RadioButton rbInputAll;
		private System.Windows.Forms.RadioButton rbInputAutomatic;
		private System.Windows.Forms.RadioButton rbInputOnly;
		private System.Windows.Forms.CheckBox cbInputVBR;
		private System.Windows.Forms.CheckBox cbInputCBR;
		private System.Windows.Forms.GroupBox gbOutputKind;
		private System.Windows.Forms.RadioButton rbOutputVBR;
		private System.Windows.Forms.RadioButton rbOutputCBR;
		private System.Windows.Forms.ComboBox cbBitrate;
		private System.Windows.Forms.Label lblAppendText;
		private System.Windows.Forms.TextBox tbAppendText;
		private System.Windows.Forms.GroupBox gbOptions;
		private System.Windows.Forms.CheckBox cbStripStart;
		private System.Windows.Forms.CheckBox cbStripEnd;
		private System.Windows.Forms.CheckBox cbOptionW;
		private System.Windows.Forms.CheckBox cbOptionZ;
		private System.Windows.Forms.Label lblExtraParams;
		private System.Windows.Forms.TextBox tbExtraParams;
		private System.Windows.Forms.GroupBox gbOutputFolder;
		private System.Windows.Forms.RadioButton rbSameFolder;
		private System.Windows.Forms.RadioButton rbCustomFolder;
		private System.Windows.Forms.TextBox tbCustomFolder;
		private System.Windows.Forms.Button btBrowseOutput;
		private System.Windows.Forms.CheckBox cbRecreateSubFolders;
		private System.Windows.Forms.CheckBox cbCopyUnprocessed;
		private System.Windows.Forms.CheckBox cbOverwrite;
		private System.Windows.Forms.Button btProcess;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The profile shown in the controls; it stays null until the first SelectedIndexChanged,
		/// which the constructor raises.
		/// </summary>
		private SettingsGroup settingsGroup;
		private Settings currentSettings = null;
		private Thread workerThread = null;
		/// <summary>
		/// Set only while an engine run is in progress, and always read or written under abortLock
		/// so Abort can kill it.
		/// </summary>
		private Process engineProcess = null;
		/// <summary>
		/// Volatile because the UI thread writes it while the worker thread and the engine's output
		/// callbacks read it.
		/// </summary>
		private volatile bool aborted = false;
		private object abortLock = new object();

		public static string LocationMP3PackerExe { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mp3packer.exe"); } }
		public static string SettingsFileName { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinMP3Packer.xml"); } }

		/// <summary>
		/// The first line that the engine prints when run with no arguments, or an empty string
		/// when there is no engine.
		/// </summary>
		public static string MP3PackerVersion
		{
			get
			{
				if (!File.Exists(LocationMP3PackerExe)) return "";
				ProcessStartInfo info = new ProcessStartInfo(LocationMP3PackerExe);
				info.UseShellExecute = false;
				info.CreateNoWindow = true;
				info.RedirectStandardOutput = true;
				// Each get starts the engine and waits for it, so the call blocks until the engine
				// exits.
				using (Process engine = Process.Start(info))
				{
					string line = engine.StandardOutput.ReadLine();
					// Draining the rest of the output lets the engine finish writing before
					// WaitForExit; only the first line is kept.
					engine.StandardOutput.ReadToEnd();
					engine.WaitForExit();
					return line == null ? "" : line;
				}
			}
		}

		/// <summary>
		/// Windows Forms and its common dialogs need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Boxed ints, so LoadSettings can select an entry by value and StoreSettings can cast
			// the selection back to int.
			cbBitrate.Items.AddRange(new object[] { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 });
			settingsGroup = SettingsGroup.Load(SettingsFileName);
			foreach (Settings settings in settingsGroup.SettingsCollection) cbProfile.Items.Add(settings);
			// This raises cbProfile_SelectedIndexChanged, which loads the first profile; it needs
			// at least one loaded profile.
			cbProfile.SelectedIndex = 0;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.miAboutMP3Packer = new System.Windows.Forms.MenuItem();
			this.gbInputFiles = new System.Windows.Forms.GroupBox();
			this.lbInput = new System.Windows.Forms.ListBox();
			this.btAddFiles = new System.Windows.Forms.Button();
			this.btAddFolder = new System.Windows.Forms.Button();
			this.btClear = new System.Windows.Forms.Button();
			this.lblProfile = new System.Windows.Forms.Label();
			this.cbProfile = new System.Windows.Forms.ComboBox();
			this.btNewProfile = new System.Windows.Forms.Button();
			this.btSave = new System.Windows.Forms.Button();
			this.gbInputKind = new System.Windows.Forms.GroupBox();
			this.rbInputAll = new System.Windows.Forms.RadioButton();
			this.rbInputAutomatic = new System.Windows.Forms.RadioButton();
			this.rbInputOnly = new System.Windows.Forms.RadioButton();
			this.cbInputVBR = new System.Windows.Forms.CheckBox();
			this.cbInputCBR = new System.Windows.Forms.CheckBox();
			this.gbOutputKind = new System.Windows.Forms.GroupBox();
			this.rbOutputVBR = new System.Windows.Forms.RadioButton();
			this.rbOutputCBR = new System.Windows.Forms.RadioButton();
			this.cbBitrate = new System.Windows.Forms.ComboBox();
			this.lblAppendText = new System.Windows.Forms.Label();
			this.tbAppendText = new System.Windows.Forms.TextBox();
			this.gbOptions = new System.Windows.Forms.GroupBox();
			this.cbStripStart = new System.Windows.Forms.CheckBox();
			this.cbStripEnd = new System.Windows.Forms.CheckBox();
			this.cbOptionW = new System.Windows.Forms.CheckBox();
			this.cbOptionZ = new System.Windows.Forms.CheckBox();
			this.lblExtraParams = new System.Windows.Forms.Label();
			this.tbExtraParams = new System.Windows.Forms.TextBox();
			this.gbOutputFolder = new System.Windows.Forms.GroupBox();
			this.rbSameFolder = new System.Windows.Forms.RadioButton();
			this.rbCustomFolder = new System.Windows.Forms.RadioButton();
			this.tbCustomFolder = new System.Windows.Forms.TextBox();
			this.btBrowseOutput = new System.Windows.Forms.Button();
			this.cbRecreateSubFolders = new System.Windows.Forms.CheckBox();
			this.cbCopyUnprocessed = new System.Windows.Forms.CheckBox();
			this.cbOverwrite = new System.Windows.Forms.CheckBox();
			this.btProcess = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.gbInputFiles.SuspendLayout();
			this.gbInputKind.SuspendLayout();
			this.gbOutputKind.SuspendLayout();
			this.gbOptions.SuspendLayout();
			this.gbOutputFolder.SuspendLayout();
			this.SuspendLayout();
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.miHelp });
			this.miHelp.Index = 0;
			this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.miAbout, this.miAboutMP3Packer });
			this.miHelp.Text = "&Help";
			this.miAbout.Index = 0;
			this.miAbout.Text = "&About...";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			this.miAboutMP3Packer.Index = 1;
			this.miAboutMP3Packer.Text = "About &mp3packer...";
			this.miAboutMP3Packer.Click += new System.EventHandler(this.miAbout_Click);
			this.gbInputFiles.Controls.Add(this.lbInput);
			this.gbInputFiles.Controls.Add(this.btAddFiles);
			this.gbInputFiles.Controls.Add(this.btAddFolder);
			this.gbInputFiles.Controls.Add(this.btClear);
			this.gbInputFiles.Location = new System.Drawing.Point(8, 8);
			this.gbInputFiles.Name = "gbInputFiles";
			this.gbInputFiles.Size = new System.Drawing.Size(544, 160);
			this.gbInputFiles.TabIndex = 0;
			this.gbInputFiles.TabStop = false;
			this.gbInputFiles.Text = "Input files and folders";
			this.lbInput.HorizontalScrollbar = true;
			this.lbInput.Location = new System.Drawing.Point(8, 16);
			this.lbInput.Name = "lbInput";
			this.lbInput.Size = new System.Drawing.Size(440, 134);
			this.lbInput.TabIndex = 0;
			this.btAddFiles.Location = new System.Drawing.Point(456, 16);
			this.btAddFiles.Name = "btAddFiles";
			this.btAddFiles.Size = new System.Drawing.Size(80, 24);
			this.btAddFiles.TabIndex = 1;
			this.btAddFiles.Text = "Add &files...";
			this.btAddFiles.Click += new System.EventHandler(this.btAddFiles_Click);
			this.btAddFolder.Location = new System.Drawing.Point(456, 48);
			this.btAddFolder.Name = "btAddFolder";
			this.btAddFolder.Size = new System.Drawing.Size(80, 24);
			this.btAddFolder.TabIndex = 2;
			this.btAddFolder.Text = "Add f&older...";
			this.btAddFolder.Click += new System.EventHandler(this.btAddFolder_Click);
			this.btClear.Location = new System.Drawing.Point(456, 80);
			this.btClear.Name = "btClear";
			this.btClear.Size = new System.Drawing.Size(80, 24);
			this.btClear.TabIndex = 3;
			this.btClear.Text = "C&lear";
			this.btClear.Click += new System.EventHandler(this.btClear_Click);
			this.lblProfile.Location = new System.Drawing.Point(8, 180);
			this.lblProfile.Name = "lblProfile";
			this.lblProfile.Size = new System.Drawing.Size(48, 16);
			this.lblProfile.TabIndex = 1;
			this.lblProfile.Text = "Profile:";
			this.cbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbProfile.Location = new System.Drawing.Point(56, 176);
			this.cbProfile.Name = "cbProfile";
			this.cbProfile.Size = new System.Drawing.Size(328, 21);
			this.cbProfile.TabIndex = 2;
			this.cbProfile.SelectedIndexChanged += new System.EventHandler(this.cbProfile_SelectedIndexChanged);
			this.btNewProfile.Location = new System.Drawing.Point(392, 174);
			this.btNewProfile.Name = "btNewProfile";
			this.btNewProfile.Size = new System.Drawing.Size(72, 24);
			this.btNewProfile.TabIndex = 3;
			this.btNewProfile.Text = "&New...";
			this.btNewProfile.Click += new System.EventHandler(this.btNewProfile_Click);
			this.btSave.Location = new System.Drawing.Point(472, 174);
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size(80, 24);
			this.btSave.TabIndex = 4;
			this.btSave.Text = "&Save";
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.gbInputKind.Controls.Add(this.rbInputAll);
			this.gbInputKind.Controls.Add(this.rbInputAutomatic);
			this.gbInputKind.Controls.Add(this.rbInputOnly);
			this.gbInputKind.Controls.Add(this.cbInputVBR);
			this.gbInputKind.Controls.Add(this.cbInputCBR);
			this.gbInputKind.Location = new System.Drawing.Point(8, 208);
			this.gbInputKind.Name = "gbInputKind";
			this.gbInputKind.Size = new System.Drawing.Size(176, 104);
			this.gbInputKind.TabIndex = 5;
			this.gbInputKind.TabStop = false;
			this.gbInputKind.Text = "Process input files";
			this.rbInputAll.Location = new System.Drawing.Point(8, 16);
			this.rbInputAll.Name = "rbInputAll";
			this.rbInputAll.Size = new System.Drawing.Size(160, 24);
			this.rbInputAll.TabIndex = 0;
			this.rbInputAll.Text = "&All";
			this.rbInputAutomatic.Location = new System.Drawing.Point(8, 40);
			this.rbInputAutomatic.Name = "rbInputAutomatic";
			this.rbInputAutomatic.Size = new System.Drawing.Size(160, 24);
			this.rbInputAutomatic.TabIndex = 1;
			this.rbInputAutomatic.Text = "A&utomatic";
			this.rbInputOnly.Location = new System.Drawing.Point(8, 64);
			this.rbInputOnly.Name = "rbInputOnly";
			this.rbInputOnly.Size = new System.Drawing.Size(56, 24);
			this.rbInputOnly.TabIndex = 2;
			this.rbInputOnly.Text = "Onl&y";
			this.cbInputVBR.Location = new System.Drawing.Point(64, 64);
			this.cbInputVBR.Name = "cbInputVBR";
			this.cbInputVBR.Size = new System.Drawing.Size(48, 24);
			this.cbInputVBR.TabIndex = 3;
			this.cbInputVBR.Text = "VBR";
			this.cbInputCBR.Location = new System.Drawing.Point(112, 64);
			this.cbInputCBR.Name = "cbInputCBR";
			this.cbInputCBR.Size = new System.Drawing.Size(56, 24);
			this.cbInputCBR.TabIndex = 4;
			this.cbInputCBR.Text = "CBR";
			this.gbOutputKind.Controls.Add(this.rbOutputVBR);
			this.gbOutputKind.Controls.Add(this.rbOutputCBR);
			this.gbOutputKind.Controls.Add(this.cbBitrate);
			this.gbOutputKind.Controls.Add(this.lblAppendText);
			this.gbOutputKind.Controls.Add(this.tbAppendText);
			this.gbOutputKind.Location = new System.Drawing.Point(192, 208);
			this.gbOutputKind.Name = "gbOutputKind";
			this.gbOutputKind.Size = new System.Drawing.Size(360, 104);
			this.gbOutputKind.TabIndex = 6;
			this.gbOutputKind.TabStop = false;
			this.gbOutputKind.Text = "Output";
			this.rbOutputVBR.Location = new System.Drawing.Point(8, 16);
			this.rbOutputVBR.Name = "rbOutputVBR";
			this.rbOutputVBR.Size = new System.Drawing.Size(160, 24);
			this.rbOutputVBR.TabIndex = 0;
			this.rbOutputVBR.Text = "&VBR";
			this.rbOutputCBR.Location = new System.Drawing.Point(8, 40);
			this.rbOutputCBR.Name = "rbOutputCBR";
			this.rbOutputCBR.Size = new System.Drawing.Size(144, 24);
			this.rbOutputCBR.TabIndex = 1;
			this.rbOutputCBR.Text = "&CBR at bitrate (kbps):";
			this.cbBitrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbBitrate.Location = new System.Drawing.Point(152, 42);
			this.cbBitrate.Name = "cbBitrate";
			this.cbBitrate.Size = new System.Drawing.Size(64, 21);
			this.cbBitrate.TabIndex = 2;
			this.lblAppendText.Location = new System.Drawing.Point(8, 74);
			this.lblAppendText.Name = "lblAppendText";
			this.lblAppendText.Size = new System.Drawing.Size(144, 16);
			this.lblAppendText.TabIndex = 3;
			this.lblAppendText.Text = "Append to file names:";
			this.tbAppendText.Location = new System.Drawing.Point(152, 72);
			this.tbAppendText.Name = "tbAppendText";
			this.tbAppendText.Size = new System.Drawing.Size(120, 20);
			this.tbAppendText.TabIndex = 4;
			this.gbOptions.Controls.Add(this.cbStripStart);
			this.gbOptions.Controls.Add(this.cbStripEnd);
			this.gbOptions.Controls.Add(this.cbOptionW);
			this.gbOptions.Controls.Add(this.cbOptionZ);
			this.gbOptions.Controls.Add(this.lblExtraParams);
			this.gbOptions.Controls.Add(this.tbExtraParams);
			this.gbOptions.Location = new System.Drawing.Point(8, 320);
			this.gbOptions.Name = "gbOptions";
			this.gbOptions.Size = new System.Drawing.Size(544, 96);
			this.gbOptions.TabIndex = 7;
			this.gbOptions.TabStop = false;
			this.gbOptions.Text = "Options";
			this.cbStripStart.Location = new System.Drawing.Point(8, 16);
			this.cbStripStart.Name = "cbStripStart";
			this.cbStripStart.Size = new System.Drawing.Size(264, 24);
			this.cbStripStart.TabIndex = 0;
			this.cbStripStart.Text = "Strip data before the first frame (-s)";
			this.cbStripEnd.Location = new System.Drawing.Point(272, 16);
			this.cbStripEnd.Name = "cbStripEnd";
			this.cbStripEnd.Size = new System.Drawing.Size(264, 24);
			this.cbStripEnd.TabIndex = 1;
			this.cbStripEnd.Text = "Strip data after the last frame (-t)";
			this.cbOptionW.Location = new System.Drawing.Point(8, 40);
			this.cbOptionW.Name = "cbOptionW";
			this.cbOptionW.Size = new System.Drawing.Size(264, 24);
			this.cbOptionW.TabIndex = 2;
			this.cbOptionW.Text = "Option -&w";
			this.cbOptionZ.Location = new System.Drawing.Point(272, 40);
			this.cbOptionZ.Name = "cbOptionZ";
			this.cbOptionZ.Size = new System.Drawing.Size(264, 24);
			this.cbOptionZ.TabIndex = 3;
			this.cbOptionZ.Text = "Option -&z";
			this.lblExtraParams.Location = new System.Drawing.Point(8, 70);
			this.lblExtraParams.Name = "lblExtraParams";
			this.lblExtraParams.Size = new System.Drawing.Size(104, 16);
			this.lblExtraParams.TabIndex = 4;
			this.lblExtraParams.Text = "Extra parameters:";
			this.tbExtraParams.Location = new System.Drawing.Point(112, 68);
			this.tbExtraParams.Name = "tbExtraParams";
			this.tbExtraParams.Size = new System.Drawing.Size(424, 20);
			this.tbExtraParams.TabIndex = 5;
			this.gbOutputFolder.Controls.Add(this.rbSameFolder);
			this.gbOutputFolder.Controls.Add(this.rbCustomFolder);
			this.gbOutputFolder.Controls.Add(this.tbCustomFolder);
			this.gbOutputFolder.Controls.Add(this.btBrowseOutput);
			this.gbOutputFolder.Controls.Add(this.cbRecreateSubFolders);
			this.gbOutputFolder.Controls.Add(this.cbCopyUnprocessed);
			this.gbOutputFolder.Controls.Add(this.cbOverwrite);
			this.gbOutputFolder.Location = new System.Drawing.Point(8, 424);
			this.gbOutputFolder.Name = "gbOutputFolder";
			this.gbOutputFolder.Size = new System.Drawing.Size(544, 120);
			this.gbOutputFolder.TabIndex = 8;
			this.gbOutputFolder.TabStop = false;
			this.gbOutputFolder.Text = "Output folder";
			this.rbSameFolder.Location = new System.Drawing.Point(8, 16);
			this.rbSameFolder.Name = "rbSameFolder";
			this.rbSameFolder.Size = new System.Drawing.Size(264, 24);
			this.rbSameFolder.TabIndex = 0;
			this.rbSameFolder.Text = "Sa&me as input";
			this.rbCustomFolder.Location = new System.Drawing.Point(8, 40);
			this.rbCustomFolder.Name = "rbCustomFolder";
			this.rbCustomFolder.Size = new System.Drawing.Size(72, 24);
			this.rbCustomFolder.TabIndex = 1;
			this.rbCustomFolder.Text = "Cus&tom:";
			this.tbCustomFolder.Location = new System.Drawing.Point(80, 42);
			this.tbCustomFolder.Name = "tbCustomFolder";
			this.tbCustomFolder.Size = new System.Drawing.Size(368, 20);
			this.tbCustomFolder.TabIndex = 2;
			this.btBrowseOutput.Location = new System.Drawing.Point(456, 40);
			this.btBrowseOutput.Name = "btBrowseOutput";
			this.btBrowseOutput.Size = new System.Drawing.Size(80, 24);
			this.btBrowseOutput.TabIndex = 3;
			this.btBrowseOutput.Text = "&Browse...";
			this.btBrowseOutput.Click += new System.EventHandler(this.btBrowseOutput_Click);
			this.cbRecreateSubFolders.Location = new System.Drawing.Point(8, 68);
			this.cbRecreateSubFolders.Name = "cbRecreateSubFolders";
			this.cbRecreateSubFolders.Size = new System.Drawing.Size(264, 24);
			this.cbRecreateSubFolders.TabIndex = 4;
			this.cbRecreateSubFolders.Text = "&Recreate sub folders";
			this.cbCopyUnprocessed.Location = new System.Drawing.Point(8, 92);
			this.cbCopyUnprocessed.Name = "cbCopyUnprocessed";
			this.cbCopyUnprocessed.Size = new System.Drawing.Size(264, 24);
			this.cbCopyUnprocessed.TabIndex = 5;
			this.cbCopyUnprocessed.Text = "Co&py unprocessed files";
			this.cbOverwrite.Location = new System.Drawing.Point(272, 68);
			this.cbOverwrite.Name = "cbOverwrite";
			this.cbOverwrite.Size = new System.Drawing.Size(264, 24);
			this.cbOverwrite.TabIndex = 6;
			this.cbOverwrite.Text = "Overwrite &existing files";
			this.btProcess.Location = new System.Drawing.Point(472, 552);
			this.btProcess.Name = "btProcess";
			this.btProcess.Size = new System.Drawing.Size(80, 32);
			this.btProcess.TabIndex = 9;
			this.btProcess.Text = "&Process";
			this.btProcess.Click += new System.EventHandler(this.btProcess_Click);
			this.openFileDialog1.Filter = "MP3 Audio|*.mp3|All Files|*.*";
			this.openFileDialog1.Multiselect = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(560, 592);
			this.Controls.Add(this.gbInputFiles);
			this.Controls.Add(this.lblProfile);
			this.Controls.Add(this.cbProfile);
			this.Controls.Add(this.btNewProfile);
			this.Controls.Add(this.btSave);
			this.Controls.Add(this.gbInputKind);
			this.Controls.Add(this.gbOutputKind);
			this.Controls.Add(this.gbOptions);
			this.Controls.Add(this.gbOutputFolder);
			this.Controls.Add(this.btProcess);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "WinMP3Packer";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.gbInputFiles.ResumeLayout(false);
			this.gbInputKind.ResumeLayout(false);
			this.gbOutputKind.ResumeLayout(false);
			this.gbOptions.ResumeLayout(false);
			this.gbOutputFolder.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the current profile's options in the controls.
		/// </summary>
		private void LoadSettings()
		{
			Settings s = currentSettings;
			rbInputAll.Checked = s.IsInputAll;
			// Exactly one input button is checked, and All wins over Automatic: with both flags
			// true, All is checked.
			rbInputAutomatic.Checked = !s.IsInputAll && s.IsInputAutomatic;
			rbInputOnly.Checked = !s.IsInputAll && !s.IsInputAutomatic;
			cbInputVBR.Checked = s.IsInputVBR;
			cbInputCBR.Checked = s.IsInputCBR;
			rbOutputVBR.Checked = s.IsOutputVBR;
			rbOutputCBR.Checked = !s.IsOutputVBR;
			cbBitrate.SelectedItem = s.OutputBitrate;
			tbAppendText.Text = s.AppendText;
			cbStripStart.Checked = s.IsStrippingStartEnabled;
			cbStripEnd.Checked = s.IsStrippingEndEnabled;
			cbOptionW.Checked = s.IsOptionWEnabled;
			cbOptionZ.Checked = s.IsOptionZEnabled;
			tbExtraParams.Text = s.ExtraParams;
			rbSameFolder.Checked = s.IsOutputFolderSameAsInput;
			rbCustomFolder.Checked = !s.IsOutputFolderSameAsInput;
			tbCustomFolder.Text = s.CustomOutputFolder;
			cbRecreateSubFolders.Checked = s.IsRecreatingSubFoldersEnabled;
			cbCopyUnprocessed.Checked = s.IsCopyingUnprocessedFilesEnabled;
			cbOverwrite.Checked = s.IsOverwritingExistingFilesEnabled;
		}

		/// <summary>
		/// Writes the controls back into the current profile.
		/// </summary>
		private void StoreSettings()
		{
			Settings s = currentSettings;
			s.IsInputAll = rbInputAll.Checked;
			s.IsInputAutomatic = rbInputAutomatic.Checked;
			s.IsInputVBR = cbInputVBR.Checked;
			s.IsInputCBR = cbInputCBR.Checked;
			s.IsOutputVBR = rbOutputVBR.Checked;
			// With no entry selected the profile keeps its previous bitrate instead of being
			// overwritten.
			if (cbBitrate.SelectedItem != null) s.OutputBitrate = (int)cbBitrate.SelectedItem;
			s.AppendText = tbAppendText.Text;
			s.IsStrippingStartEnabled = cbStripStart.Checked;
			s.IsStrippingEndEnabled = cbStripEnd.Checked;
			s.IsOptionWEnabled = cbOptionW.Checked;
			s.IsOptionZEnabled = cbOptionZ.Checked;
			// An empty box keeps a profile without extra parameters or a custom folder unchanged.
			s.ExtraParams = tbExtraParams.Text == "" ? null : tbExtraParams.Text;
			s.IsOutputFolderSameAsInput = rbSameFolder.Checked;
			s.CustomOutputFolder = tbCustomFolder.Text == "" ? null : tbCustomFolder.Text;
			s.IsRecreatingSubFoldersEnabled = cbRecreateSubFolders.Checked;
			s.IsCopyingUnprocessedFilesEnabled = cbCopyUnprocessed.Checked;
			s.IsOverwritingExistingFilesEnabled = cbOverwrite.Checked;
		}

		private void cbProfile_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Saves the controls into the profile being left; it is skipped on the first
			// selection, when there is none yet.
			if (currentSettings != null) StoreSettings();
			currentSettings = (Settings)cbProfile.SelectedItem;
			LoadSettings();
		}

		private void btNewProfile_Click(object sender, System.EventArgs e)
		{
			// Storing first means the clone below copies what the controls show, not the last
			// stored values.
			StoreSettings();
			NewProfileForm form = new NewProfileForm(settingsGroup);
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				Settings settings = (Settings)currentSettings.Clone();
				settings.SettingsName = form.NewSettingsName;
				settingsGroup.SettingsCollection.Add(settings);
				cbProfile.Items.Add(settings);
				// Selecting the new profile raises SelectedIndexChanged, which stores into the old
				// profile and loads the clone.
				cbProfile.SelectedItem = settings;
			}
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			StoreSettings();
			settingsGroup.Save(SettingsFileName, Application.ProductVersion);
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Storing first lets HasChanged see edits still held only in the controls.
			StoreSettings();
			if (settingsGroup.HasChanged())
			{
				DialogResult result = MessageBox.Show(this, "The profiles have changed. Save them?", "WinMP3Packer", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				// No closes without saving; Cancel keeps the window open.
				if (result == DialogResult.Yes) settingsGroup.Save(SettingsFileName, Application.ProductVersion);
				else if (result == DialogResult.Cancel) e.Cancel = true;
			}
		}

		private void btAddFiles_Click(object sender, System.EventArgs e)
		{
			if (currentSettings.BrowseFileDirectory != null) openFileDialog1.InitialDirectory = currentSettings.BrowseFileDirectory;
			if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
			{
				lbInput.Items.AddRange(openFileDialog1.FileNames);
				// FileName is the first chosen file, and its folder is remembered in the current
				// profile for the next dialog.
				currentSettings.BrowseFileDirectory = Path.GetDirectoryName(openFileDialog1.FileName);
			}
		}

		private void btAddFolder_Click(object sender, System.EventArgs e)
		{
			if (currentSettings.BrowseFolderDirectory != null) folderBrowserDialog1.SelectedPath = currentSettings.BrowseFolderDirectory;
			if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
			{
				lbInput.Items.Add(folderBrowserDialog1.SelectedPath);
				currentSettings.BrowseFolderDirectory = folderBrowserDialog1.SelectedPath;
			}
		}

		private void btClear_Click(object sender, System.EventArgs e)
		{
			lbInput.Items.Clear();
		}

		private void btBrowseOutput_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog1.SelectedPath = tbCustomFolder.Text;
			if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
			{
				tbCustomFolder.Text = folderBrowserDialog1.SelectedPath;
				rbCustomFolder.Checked = true;
			}
		}

		/// <summary>
		/// Both Help items show the same page; the engine's item also switches the dialog to the
		/// engine's title, GPL note and upgrade link.
		/// </summary>
		private void miAbout_Click(object sender, System.EventArgs e)
		{
			AboutMP3PackerForm form = new AboutMP3PackerForm();
			if (sender == miAboutMP3Packer) form.AboutEXE = true;
			// The page is loaded from a file URI built from the program folder.
			form.URL = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "about.html")).AbsoluteUri;
			form.ShowDialog(this);
		}

		private void btProcess_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProcessFiles();
			}
			catch (DependencyException ex)
			{
				MessageBox.Show(this, ex.Message, "WinMP3Packer", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Runs the listed files and folders through the engine on a worker thread, reported to a
		/// new status window. Throws DependencyException when the engine is missing.
		/// </summary>
		public void ProcessFiles()
		{
			if (!File.Exists(LocationMP3PackerExe)) throw new DependencyException("The processing engine was not found: " + LocationMP3PackerExe);
			// Only one batch runs at a time; a click during a batch does nothing.
			if (workerThread != null && workerThread.IsAlive) return;
			StoreSettings();
			// The list is read here on the UI thread; the worker only receives the finished queue.
			ArrayList queue = BuildQueue(lbInput.Items);
			Settings settings = currentSettings;
			StatusForm status = new StatusForm(this);
			status.Show();
			// Cleared before the worker starts, so an earlier Abort doesn't stop the new batch.
			aborted = false;
			workerThread = new Thread(delegate() { RunBatch(queue, settings, status); });
			// A background thread doesn't keep the process alive after the window closes.
			workerThread.IsBackground = true;
			workerThread.Start();
		}

		/// <summary>
		/// One item for each listed file, and one for each *.mp3 file in each listed folder and its
		/// sub folders.
		/// </summary>
		public static ArrayList BuildQueue(ICollection inputs)
		{
			ArrayList queue = new ArrayList();
			foreach (string input in inputs)
			{
				// Any path that isn't an existing folder is queued as a file; if it doesn't exist,
				// that shows up while processing it.
				if (Directory.Exists(input))
				{
					string[] files = Directory.GetFiles(input, "*.mp3", SearchOption.AllDirectories);
					Array.Sort(files);
					foreach (string file in files)
					{
						PackerQueueItem item = new PackerQueueItem(file);
						// The listed folder is kept so GetOutputFileName can rebuild the path
						// below it.
						item.BaseDirectoryName = input;
						queue.Add(item);
					}
				}
				else queue.Add(new PackerQueueItem(input));
			}
			return queue;
		}

		/// <summary>
		/// Whether the profile's input choice takes this item. An unread header passes only All.
		/// </summary>
		public static bool IsSelected(PackerQueueItem item, bool headerRead, Settings settings)
		{
			if (settings.IsInputAll) return true;
			if (!headerRead) return false;
			// For example, with VBR output, a CBR file is taken (false differs from true) and a
			// VBR file is not.
			if (settings.IsInputAutomatic) return item.IsVBR != settings.IsOutputVBR;
			return item.IsVBR ? settings.IsInputVBR : settings.IsInputCBR;
		}

		/// <summary>
		/// Example: base D:\Music, input D:\Music\Rock\a.mp3, custom E:\Out, append "_p" gives
		/// E:\Out\Rock\a_p.mp3.
		/// </summary>
		public static string GetOutputFileName(PackerQueueItem item, Settings settings)
		{
			string folder = Path.GetDirectoryName(item.InputFileName);
			if (!settings.IsOutputFolderSameAsInput)
			{
				string subFolder = "";
				// Cutting the base's length off "D:\Music\Rock" leaves "\Rock", and the trim
				// leaves "Rock"; a file directly in the base folder gives an empty sub folder, so
				// the output goes straight into the custom folder.
				if (settings.IsRecreatingSubFoldersEnabled && item.BaseDirectoryName != null) subFolder = folder.Substring(item.BaseDirectoryName.Length).TrimStart(Path.DirectorySeparatorChar);
				folder = Path.Combine(settings.CustomOutputFolder, subFolder);
			}
			return Path.Combine(folder, Path.GetFileNameWithoutExtension(item.InputFileName) + settings.AppendText + Path.GetExtension(item.InputFileName));
		}

		private void RunBatch(ArrayList queue, Settings settings, StatusForm status)
		{
			int processed = 0, skipped = 0, failed = 0;
			long sizeSource = 0, sizeDestination = 0;
			// Matches the copy rule in ProcessItem, so the status window can tell whether skipped
			// items were copied.
			bool skippedWereCopied = settings.IsCopyingUnprocessedFilesEnabled && !settings.IsOutputFolderSameAsInput;
			status.SetBatchProgress(0, queue.Count);
			foreach (PackerQueueItem item in queue)
			{
				if (aborted) break;
				ItemResult result = ProcessItem(item, settings, status);
				if (result == ItemResult.Processed) processed++;
				else if (result == ItemResult.Failed) failed++;
				else skipped++;
				if (result == ItemResult.Processed || result == ItemResult.Copied)
				{
					// Sizes are read only for items that wrote an output file, after that file is
					// complete.
					sizeSource += new FileInfo(item.InputFileName).Length;
					sizeDestination += new FileInfo(item.OutputFileName).Length;
				}
				// After an abort, progress is not advanced for the item that was interrupted.
				if (!aborted) status.IncrementBatchProgress();
			}
			// Finished runs on the UI thread through BeginInvoke; the check avoids invoking on a
			// status window that has been closed.
			if (!status.IsDisposed) status.BeginInvoke(new MethodInvoker(delegate() { status.Finished(processed, skipped, failed, sizeSource, sizeDestination, skippedWereCopied); }));
		}

		/// <summary>
		/// Reads the item's header, then packs, copies or skips it as the profile says.
		/// </summary>
		public ItemResult ProcessItem(PackerQueueItem item, Settings settings, StatusForm status)
		{
			try
			{
				// Its result decides whether the VBR/CBR kind is trusted by IsSelected.
				bool headerRead = item.ReadBitrate();
				if (headerRead) status.AppendText(item + ": " + (item.IsVBR ? "VBR" : "CBR") + ", " + item.SourceBitrate + " kbps" + Environment.NewLine);
				else status.AppendText(item + ": the MP3 header could not be read." + Environment.NewLine);
				bool selected = IsSelected(item, headerRead, settings);
				// Only unselected items are copied, and only when copying is enabled and the
				// output goes to a custom folder.
				item.IsCopyOnly = !selected && settings.IsCopyingUnprocessedFilesEnabled && !settings.IsOutputFolderSameAsInput;
				if (!selected && !item.IsCopyOnly) return ItemResult.Skipped;
				item.OutputFileName = GetOutputFileName(item, settings);
				// An existing output file counts as Failed unless overwriting is enabled.
				if (File.Exists(item.OutputFileName) && !settings.IsOverwritingExistingFilesEnabled)
				{
					status.AppendError("The output file " + item.OutputFileName + " already exists." + Environment.NewLine);
					return ItemResult.Failed;
				}
				// This also creates any rebuilt sub folders; it does nothing when the folder
				// exists.
				Directory.CreateDirectory(Path.GetDirectoryName(item.OutputFileName));
				if (item.IsCopyOnly)
				{
					// Overwrite is passed as true because the existence check above has already
					// allowed it.
					File.Copy(item.InputFileName, item.OutputFileName, true);
					return ItemResult.Copied;
				}
				return RunEngine(item, settings, status) ? ItemResult.Processed : ItemResult.Failed;
			}
			catch (Exception ex)
			{
				// After an abort, errors from the killed engine or interrupted file work are not
				// reported.
				if (!aborted) status.AppendError(item + ": " + ex.Message + Environment.NewLine);
				return ItemResult.Failed;
			}
		}

		private bool RunEngine(PackerQueueItem item, Settings settings, StatusForm status)
		{
			string arguments = "";
			// Example: CBR 128 with -s and extra "-x" builds: -b 128 -s -x "in.mp3" "out.mp3".
			if (!settings.IsOutputVBR) arguments += "-b " + settings.OutputBitrate + " ";
			if (settings.IsStrippingStartEnabled) arguments += "-s ";
			if (settings.IsStrippingEndEnabled) arguments += "-t ";
			if (settings.IsOptionWEnabled) arguments += "-w ";
			if (settings.IsOptionZEnabled) arguments += "-z ";
			if (settings.ExtraParams != null && settings.ExtraParams.Trim() != "") arguments += settings.ExtraParams.Trim() + " ";
			// Both paths are wrapped in double quotes so paths with spaces reach the engine as
			// single arguments.
			arguments += "\"" + item.InputFileName + "\" \"" + item.OutputFileName + "\"";
			Process engine = new Process();
			engine.StartInfo = new ProcessStartInfo(LocationMP3PackerExe, arguments);
			engine.StartInfo.UseShellExecute = false;
			engine.StartInfo.CreateNoWindow = true;
			engine.StartInfo.RedirectStandardOutput = true;
			engine.StartInfo.RedirectStandardError = true;
			engine.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
			{
				if (e.Data == null || aborted) return;
				// A line holding only a percentage, such as "  42% ", moves the item progress bar
				// to 42 of 100; any other line is shown as text.
				Match match = Regex.Match(e.Data, @"^\s*(\d+)%\s*$");
				// Values above 100 are capped at 100.
				if (match.Success) status.SetSingleProgress(Math.Min(int.Parse(match.Groups[1].Value), 100), 100);
				else status.AppendText(e.Data + Environment.NewLine);
			};
			engine.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
			{
				if (e.Data != null && !aborted) status.AppendError(e.Data + Environment.NewLine);
			};
			// Checking aborted and publishing the process under the same lock as Abort means an
			// abort either stops the start or finds the process and kills it.
			lock (abortLock)
			{
				if (aborted) return false;
				engine.Start();
				engineProcess = engine;
			}
			// Asynchronous reading starts only after Start and keeps both pipes drained while the
			// engine runs.
			engine.BeginOutputReadLine();
			engine.BeginErrorReadLine();
			// No timeout is used; a killed engine ends the wait, and this overload also waits for
			// the redirected output events to be handled.
			engine.WaitForExit();
			lock (abortLock)
			{
				engineProcess = null;
			}
			// A killed run returns false even if it set exit code 0, so the item counts as Failed.
			return !aborted && engine.ExitCode == 0;
		}

		/// <summary>
		/// Stops the running engine and starts no further item.
		/// </summary>
		public void Abort()
		{
			lock (abortLock)
			{
				aborted = true;
				// Kill is skipped when the engine has already exited; the worker checks aborted
				// before starting the next item.
				if (engineProcess != null && !engineProcess.HasExited) engineProcess.Kill();
			}
		}
	}
}
