using System;
using System.Collections;

namespace WinMP3Packer
{
	/// <summary>
	/// A typed collection of settings profiles.
	/// </summary>
	public class SettingsCollection : CollectionBase
	{
		public void Add(Settings settings)
		{
			List.Add(settings);
		}

		public Settings this[int index] { get { return (Settings)List[index]; } }

		/// <summary>
		/// The profile with this SettingsName, or null when there is none.
		/// </summary>
		public Settings this[string settingsName]
		{
			get
			{
				foreach (Settings settings in List)
				{
					if (settings.SettingsName == settingsName) return settings;
				}
				return null;
			}
		}
	}
}
