/*
 * Asks for a new profile name and, when the user presses OK, refuses to close while the trimmed
 * name matches a profile already in the SettingsGroup given to the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WinMP3Packer
{
	/// <summary>
	/// Dialog asking for the name of a new settings profile.
	/// </summary>
	public class NewProfileForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbSettingsName;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		private SettingsGroup sg;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public NewProfileForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Use this constructor whenever the dialog can close with OK, since the closing check
		/// reads the stored group.
		/// </summary>
		public NewProfileForm(SettingsGroup sg) : this()
		{
			this.sg = sg;
		}

		/// <summary>
		/// After an accepted OK the text has been trimmed, so a name typed as "  Rock  " comes back
		/// as "Rock".
		/// </summary>
		public string NewSettingsName { 
			get { return tbSettingsName.Text; } 
			set { tbSettingsName.Text = value; }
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NewProfileForm));
			this.label1 = new System.Windows.Forms.Label();
			this.tbSettingsName = new System.Windows.Forms.TextBox();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(2, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter a new name for the settings profile below:";
			this.tbSettingsName.Dock = System.Windows.Forms.DockStyle.Top;
			this.tbSettingsName.Location = new System.Drawing.Point(2, 18);
			this.tbSettingsName.Name = "tbSettingsName";
			this.tbSettingsName.Size = new System.Drawing.Size(288, 20);
			this.tbSettingsName.TabIndex = 1;
			this.tbSettingsName.Text = "Untitled";
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(152, 48);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(64, 32);
			this.btOK.TabIndex = 2;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(224, 48);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(64, 32);
			this.btCancel.TabIndex = 3;
			this.btCancel.Text = "Cancel";
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(292, 85);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.tbSettingsName);
			this.Controls.Add(this.label1);
			this.DockPadding.All = 2;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
			this.MaximizeBox = false;
			this.Name = "NewProfileForm";
			this.Text = "Create new profile";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.NewProfileForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// OK closes the dialog through its DialogResult; the name check happens in
		/// NewProfileForm_Closing.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
		
		}

		private void NewProfileForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.DialogResult == DialogResult.OK)
			{
				tbSettingsName.Text = tbSettingsName.Text.Trim();
				Settings s = sg.SettingsCollection[tbSettingsName.Text];
				if (s != null)
				{
					MessageBox.Show(this, "A profile named " + tbSettingsName.Text + " already exists. Please enter a different one.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					// A non-null lookup means the name is taken: the close is cancelled so the
					// user can edit the name, and the result is reset so OK is not reported.
					e.Cancel = true;
					DialogResult = DialogResult.Cancel;
				}
			}
		}
	}
}
