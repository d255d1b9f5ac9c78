using System;
using System.IO;
using System.Xml.Serialization;

namespace WinMP3Packer
{
	/// <summary>
	/// All settings profiles, written to and read from one XML settings file.
	/// </summary>
	public class SettingsGroup
	{
		private SettingsCollection settingsCollection = new SettingsCollection();
		public SettingsCollection SettingsCollection { get { return settingsCollection; } }

		/// <summary>
		/// Reads the group from the file, or gives one default profile when there is no file.
		/// </summary>
		public static SettingsGroup Load(string fileName)
		{
			SettingsGroup group = new SettingsGroup();
			if (File.Exists(fileName))
			{
				using (FileStream stream = File.OpenRead(fileName))
				{
					group = (SettingsGroup)new XmlSerializer(typeof(SettingsGroup)).Deserialize(stream);
				}
			}
			else
			{
				group.SettingsCollection.Add(new Settings());
			}
			foreach (Settings settings in group.SettingsCollection) settings.EndInit();
			return group;
		}

		public void Save(string fileName, string version)
		{
			foreach (Settings settings in settingsCollection) settings.VersionModified = version;
			using (FileStream stream = File.Create(fileName))
			{
				new XmlSerializer(typeof(SettingsGroup)).Serialize(stream, this);
			}
			foreach (Settings settings in settingsCollection) settings.EndInit();
		}

		public bool HasChanged()
		{
			foreach (Settings settings in settingsCollection)
			{
				if (settings.HasChanged()) return true;
			}
			return false;
		}
	}
}
