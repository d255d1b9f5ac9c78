/*
 * Stores one named profile of packing options and tracks whether it has been edited since a
 * baseline. EndInit clones the current values as that baseline, and HasChanged compares the live
 * object against it through Equals, so callers call EndInit once loading or saving is done. Before
 * any EndInit the baseline is null and HasChanged reports true. The class is marked serializable,
 * so runtime serialization includes every field, the private baseline as well.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace WinMP3Packer
{
	[Serializable]
	public class Settings: ISupportInitialize, ICloneable
	{
		public Settings()
		{
		}

		/// <summary>
		/// Starts as null, unlike the string fields with text defaults; Equals treats two nulls as
		/// equal.
		/// </summary>
		private string extraParams;
		private string settingsName = "Untitled";
		private string browseFileDirectory = null;
		private string browseFolderDirectory = null;
		private bool isInputAll = false;
		/// <summary>
		/// The input flags start with automatic and CBR on and VBR and all off; the output defaults
		/// to VBR.
		/// </summary>
		private bool isInputAutomatic = true;
		private bool isInputVBR = false;
		private bool isInputCBR = true;
		private bool isOutputVBR = true;
		/// <summary>
		/// Starts at 0; no range is checked anywhere in this class.
		/// </summary>
		private int outputBitrate = 0;
		private string appendText = "-vbr";
		private bool isStrippingStartEnabled = false;
		private bool isStrippingEndEnabled = false;
		private bool isOverwritingExistingFilesEnabled = false;
		private bool isOutputFolderSameAsInput = true;
		private string customOutputFolder = null;
		private bool isRecreatingSubFoldersEnabled = true;
		private bool isCopyingUnprocessedFilesEnabled = true;
		private bool isOptionWEnabled = false;
		private bool isOptionZEnabled = false;
		private string versionModified = null;

		/// <summary>
		/// Baseline taken by EndInit; it is a separate clone, so later edits to this object do not
		/// reach it.
		/// </summary>
		private Settings original = null;

		public string SettingsName { get { return settingsName; } set { settingsName = value; } }

		public string BrowseFileDirectory { get { return browseFileDirectory; } set { browseFileDirectory = value; } }
		public string BrowseFolderDirectory { get { return browseFolderDirectory; } set { browseFolderDirectory = value; } }
		public bool IsInputAll { get { return isInputAll; } set { isInputAll = value; } }
		public bool IsInputAutomatic { get { return isInputAutomatic; } set { isInputAutomatic = value; } }
		public bool IsInputVBR { get { return isInputVBR; } set { isInputVBR = value; } }
		public bool IsInputCBR { get { return isInputCBR; } set { isInputCBR = value; } }
		public bool IsOutputVBR { get { return isOutputVBR; } set { isOutputVBR = value; } }
		public int OutputBitrate { get { return outputBitrate; } set { outputBitrate = value; } }
		public string AppendText { get { return appendText; } set { appendText = value; } }
		public bool IsStrippingStartEnabled { get { return isStrippingStartEnabled; } set { isStrippingStartEnabled = value; } }
		public bool IsStrippingEndEnabled { get { return isStrippingEndEnabled; } set { isStrippingEndEnabled = value; } }
		public bool IsOverwritingExistingFilesEnabled { get { return isOverwritingExistingFilesEnabled; } set { isOverwritingExistingFilesEnabled = value; } }
		public bool IsOutputFolderSameAsInput { get { return isOutputFolderSameAsInput; } set { isOutputFolderSameAsInput = value; } }
		public string CustomOutputFolder { get { return customOutputFolder; } set { customOutputFolder = value; } }
		public bool IsRecreatingSubFoldersEnabled { get { return isRecreatingSubFoldersEnabled; } set { isRecreatingSubFoldersEnabled = value; } }
		public bool IsCopyingUnprocessedFilesEnabled { get { return isCopyingUnprocessedFilesEnabled; } set { isCopyingUnprocessedFilesEnabled = value; } }
		public bool IsOptionWEnabled { get { return isOptionWEnabled; } set { isOptionWEnabled = value; } }
		public bool IsOptionZEnabled { get { return isOptionZEnabled; } set { isOptionZEnabled = value; } }
		public string VersionModified { get { return versionModified; } set { versionModified = value; } }

		/// <summary>
		/// Always true and read-only; Equals and Clone leave it out because it has no backing
		/// field.
		/// </summary>
		public bool UseThoroughDetection { get { return true; } }
		public string ExtraParams { get { return extraParams; } set { extraParams = value; } }

		public override string ToString()
		{
			return settingsName;
		}

		/// <summary>
		/// Compares the name, the browse folders, the input, output, stripping and option flags,
		/// the bitrate, the append text and the extra parameters. It skips versionModified, so
		/// changing only that leaves HasChanged false. String fields compare ordinally and
		/// case-sensitively.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Any argument that is not a Settings, including null, is unequal; this is what makes
			// HasChanged true before a baseline exists.
			if (obj is Settings)
			{
				Settings s = (Settings)obj;
				if (settingsName != s.settingsName) return false; 
				if (browseFileDirectory != s.browseFileDirectory) return false;
				if (browseFolderDirectory != s.browseFolderDirectory) return false;
				if (isInputAll != s.isInputAll) return false;
				if (isInputAutomatic != s.isInputAutomatic) return false;
				if (isInputVBR != s.isInputVBR) return false;
				if (isInputCBR != s.isInputCBR) return false;
				if (isOutputVBR != s.isOutputVBR) return false;
				if (outputBitrate != s.outputBitrate) return false;
				if (appendText != s.appendText) return false;
				if (isStrippingStartEnabled != s.isStrippingStartEnabled) return false;
				if (isStrippingEndEnabled != s.isStrippingEndEnabled) return false;
				if (isOverwritingExistingFilesEnabled != s.isOverwritingExistingFilesEnabled) return false;
				if (isOutputFolderSameAsInput != s.isOutputFolderSameAsInput) return false; 
				if (customOutputFolder != s.customOutputFolder) return false;
				if (isRecreatingSubFoldersEnabled != s.isRecreatingSubFoldersEnabled) return false; 
				if (isCopyingUnprocessedFilesEnabled != s.isCopyingUnprocessedFilesEnabled) return false;
				if (isOptionWEnabled != s.isOptionWEnabled) return false;
				if (isOptionZEnabled != s.isOptionZEnabled) return false;
				if (extraParams != s.extraParams) return false;
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Hashes the name alone, which stays consistent with Equals because equal profiles always
		/// have identical names.
		/// </summary>
		public override int GetHashCode()
		{
			return settingsName.GetHashCode();
		}

		/// <summary>
		/// Example: after EndInit, changing OutputBitrate from 0 to 128 makes this true, and
		/// setting it back to 0 makes it false again.
		/// </summary>
		public bool HasChanged()
		{
			return !Equals(original);
		}

		#region ISupportInitialize Members

		/// <summary>
		/// Does nothing; only EndInit matters for change tracking.
		/// </summary>
		public void BeginInit()
		{
		}

		/// <summary>
		/// Calling this again after a save moves the baseline to the current values, so HasChanged
		/// becomes false.
		/// </summary>
		public void EndInit()
		{
			original = (Settings)Clone();
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Copies every field. The clone's own snapshot is null until EndInit is called on it.
		/// </summary>
		public object Clone()
		{
			Settings result = new Settings();
			// Every field except original is assigned from this object; strings share references,
			// and since strings are immutable, edits to either object cannot affect the other.
			result.appendText = appendText;
			result.settingsName = settingsName;
			result.browseFileDirectory = browseFileDirectory;
			result.browseFolderDirectory = browseFolderDirectory;
			result.isInputAll = isInputAll;
			result.isInputAutomatic = isInputAutomatic;
			result.isInputVBR = isInputVBR;
			result.isInputCBR = isInputCBR;
			result.isOutputVBR = isOutputVBR;
			result.outputBitrate = outputBitrate;
			result.isStrippingStartEnabled = isStrippingStartEnabled;
			result.isStrippingEndEnabled = isStrippingEndEnabled;
			result.isOverwritingExistingFilesEnabled = isOverwritingExistingFilesEnabled;
			result.isOutputFolderSameAsInput = isOutputFolderSameAsInput;
			result.customOutputFolder = customOutputFolder;
			result.isRecreatingSubFoldersEnabled = isRecreatingSubFoldersEnabled;
			result.isCopyingUnprocessedFilesEnabled = isCopyingUnprocessedFilesEnabled;
			result.versionModified = versionModified;
			result.isOptionWEnabled = isOptionWEnabled;
			result.isOptionZEnabled = isOptionZEnabled;
			result.extraParams = extraParams;
			return result;
		}

		#endregion
	}
}
