/*
 * Exercises settings persistence, MP3 header reading and batch packing with xUnit tests that build
 * throwaway folders and synthetic MP3 files. TempFolder creates a unique directory under the
 * system temp path, writes files into it and deletes it on disposal. Its MP3 helper produces the
 * frame data that the header and batch tests hand to PackerQueueItem. The batch tests drive
 * MainForm and StatusForm directly and run the external engine on real files. One test renames the
 * engine executable, which is why parallel test execution is switched off.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using WinMP3Packer;
using Xunit;

// The batch tests move the engine away and back, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinMP3Packer.Tests
{
	public class TempFolder : IDisposable
	{
		/// <summary>
		/// A fresh Guid per instance keeps concurrent or leftover folders from colliding.
		/// </summary>
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
		public TempFolder() { Directory.CreateDirectory(Path); }
		public string File(string name, byte[] data)
		{
			string fileName = System.IO.Path.Combine(Path, name);
			// Creating the parent lets names such as "sub/b.mp3" land in subfolders; for a
			// top-level name it is the folder itself, which already exists.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));
			System.IO.File.WriteAllBytes(fileName, data);
			return fileName;
		}
		/// <summary>
		/// The recursive delete also removes subfolders and any engine output written under the
		/// folder.
		/// </summary>
		public void Dispose() { Directory.Delete(Path, true); }

		/// <summary>
		/// Frames of the given header, each 417 bytes; a Xing tag with a 192 kbps average goes
		/// into the first frame when asked.
		/// </summary>
		public static byte[] MP3(byte version, byte bitrate, bool xing, int frames)
		{
			// Each frame takes 417 bytes with only its first three bytes set and the rest left
			// zero; for frames = 3 the array is 1251 bytes.
			byte[] data = new byte[417 * frames];
			for (int i = 0; i < frames; i++)
			{
				data[i * 417] = 0xFF; data[i * 417 + 1] = version; data[i * 417 + 2] = bitrate;
			}
			// The tag is copied at offset 36, inside the first frame and after its three header
			// bytes.
			if (xing) new byte[] { (byte)'X', (byte)'i', (byte)'n', (byte)'g', 0, 0, 0, 3, 0, 0, 0x03, 0xE8, 0, 0x09, 0x91, 0x0B }.CopyTo(data, 36);
			return data;
		}
	}

	public class SettingsGroupTests
	{
		[Fact]
		public void ProfilesSurviveSaveAndLoad()
		{
			using (TempFolder folder = new TempFolder())
			{
				string file = Path.Combine(folder.Path, "settings.xml");
				// No file exists yet, so Load yields one default profile, which the next two
				// asserts check: exactly one entry and no change reported right after loading.
				SettingsGroup first = SettingsGroup.Load(file);
				Assert.Single(first.SettingsCollection);
				Assert.False(first.HasChanged());
				Settings loud = new Settings();
				loud.SettingsName = "Loud";
				loud.IsOverwritingExistingFilesEnabled = true;
				loud.IsOptionZEnabled = true;
				loud.ExtraParams = "-x";
				first.SettingsCollection.Add(loud);
				// Save stamps each profile's VersionModified with "1.0" and calls EndInit
				// afterwards.
				first.Save(file, "1.0");

				SettingsGroup read = SettingsGroup.Load(file);
				// Profiles come back in saved order, with the default profile first.
				Assert.Equal("Untitled", read.SettingsCollection[0].SettingsName);
				Assert.True(read.SettingsCollection["Loud"].IsOverwritingExistingFilesEnabled);
				// The string indexer returns null for a name with no matching profile.
				Assert.Null(read.SettingsCollection["Quiet"]);
				// Checks that Clone carries the option values over to the copy.
				Settings copy = (Settings)read.SettingsCollection["Loud"].Clone();
				Assert.True(copy.IsOptionZEnabled);
				Assert.Equal("-x", copy.ExtraParams);
				Assert.False(read.HasChanged());
				read.SettingsCollection[1].IsOptionWEnabled = true;
				Assert.True(read.HasChanged());
				read.SettingsCollection[1].IsOptionWEnabled = false;
				// Resetting the flag is followed by an AppendText edit, so the last assert checks
				// that a string field is tracked as well.
				read.SettingsCollection[1].AppendText = "-packed";
				Assert.True(read.HasChanged());
			}
		}
	}

	public class MP3HeaderTests
	{
		/// <summary>
		/// Each row pairs the second and third header bytes with the bitrate the reader must
		/// report; each file has three frames and no Xing tag.
		/// </summary>
		[Theory]
		[InlineData(0xFB, 0x90, 128)]
		[InlineData(0xF3, 0x80, 64)]
		[InlineData(0xE3, 0x80, 64)]
		public void ConstantBitrateIsReadFromTheFirstFrame(byte version, byte bitrate, int expected)
		{
			using (TempFolder folder = new TempFolder())
			{
				PackerQueueItem item = new PackerQueueItem(folder.File("cbr.mp3", TempFolder.MP3(version, bitrate, false, 3)));
				Assert.True(item.ReadBitrate());
				Assert.False(item.IsVBR);
				Assert.Equal(expected, item.SourceBitrate);
			}
		}

		[Fact]
		public void XingTagAfterID3TagGivesVBRAverage()
		{
			using (TempFolder folder = new TempFolder())
			{
				// The tag holds a 64 kbps frame header that must be skipped with the tag.
				byte[] tag = new byte[266];
				new byte[] { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, 2, 0, 0xFF, 0xFB, 0x50 }.CopyTo(tag, 0);
				byte[] frames = TempFolder.MP3(0xFB, 0x90, true, 3);
				byte[] data = new byte[tag.Length + frames.Length];
				tag.CopyTo(data, 0);
				frames.CopyTo(data, tag.Length);
				PackerQueueItem item = new PackerQueueItem(folder.File("vbr.mp3", data));
				Assert.True(item.ReadBitrate());
				Assert.True(item.IsVBR);
				// The expected 192 comes from the Xing tag, not the 128 that the same frame header
				// gives in the constant-bitrate test.
				Assert.Equal(192, item.SourceBitrate);
			}
		}

		[Fact]
		public void FileThatIsNotMP3IsRefused()
		{
			using (TempFolder folder = new TempFolder())
			{
				// Both a file without frame data and a path that does not exist make ReadBitrate
				// return false.
				Assert.False(new PackerQueueItem(folder.File("text.mp3", System.Text.Encoding.ASCII.GetBytes("not an mp3 file"))).ReadBitrate());
				Assert.False(new PackerQueueItem(Path.Combine(folder.Path, "missing.mp3")).ReadBitrate());
			}
		}
	}

	public class BatchTests
	{
		[Fact]
		public void QueueSelectsAndNamesItemsByProfile()
		{
			using (TempFolder folder = new TempFolder())
			{
				folder.File("a.mp3", TempFolder.MP3(0xFB, 0x90, false, 2));
				folder.File("sub/b.mp3", TempFolder.MP3(0xFB, 0x90, true, 2));
				folder.File("c.mp3", new byte[100]);
				folder.File("notes.txt", new byte[10]);
				// BuildQueue must include the subfolder and keep all three .mp3 names whatever
				// their contents, leaving notes.txt out.
				ArrayList queue = MainForm.BuildQueue(new string[] { folder.Path });
				Assert.Equal(3, queue.Count);
				Settings settings = new Settings();
				string selected = "";
				// With default settings only a.mp3 is selected: b.mp3 carries a Xing tag and the
				// 100 zero bytes of c.mp3 fail ReadBitrate.
				foreach (PackerQueueItem item in queue)
				{
					Assert.Equal(folder.Path, item.BaseDirectoryName);
					if (MainForm.IsSelected(item, item.ReadBitrate(), settings)) selected += Path.GetFileName(item.InputFileName);
				}
				Assert.Equal("a.mp3", selected);
				settings.IsInputAutomatic = false;
				settings.IsInputVBR = true;
				settings.IsInputCBR = false;
				// Here the second argument is passed directly as the read outcome; queue[0] is
				// a.mp3, queue[2] is b.mp3, and queue[1] is c.mp3, which only IsInputAll admits
				// once reading fails.
				Assert.False(MainForm.IsSelected((PackerQueueItem)queue[0], true, settings));
				Assert.True(MainForm.IsSelected((PackerQueueItem)queue[2], true, settings));
				Assert.False(MainForm.IsSelected((PackerQueueItem)queue[1], false, settings));
				settings.IsInputAll = true;
				Assert.True(MainForm.IsSelected((PackerQueueItem)queue[1], false, settings));

				// The output name gets "-vbr" before the extension and keeps the subfolder
				// relative to the base directory.
				Assert.Equal(Path.Combine(folder.Path, "sub", "b-vbr.mp3"), MainForm.GetOutputFileName((PackerQueueItem)queue[2], settings));
				settings.IsOutputFolderSameAsInput = false;
				settings.CustomOutputFolder = "/out";
				// A custom folder replaces the base directory while "sub" is still recreated below
				// it.
				Assert.Equal(Path.Combine("/out", "sub", "b-vbr.mp3"), MainForm.GetOutputFileName((PackerQueueItem)queue[2], settings));
				settings.IsRecreatingSubFoldersEnabled = false;
				Assert.Equal(Path.Combine("/out", "b-vbr.mp3"), MainForm.GetOutputFileName((PackerQueueItem)queue[2], settings));
			}
		}

		[Fact]
		public void ItemIsPackedOnceThenRefusedWithoutOverwriting()
		{
			using (TempFolder folder = new TempFolder())
			using (MainForm form = new MainForm())
			using (StatusForm status = new StatusForm(form))
			{
				// Four untagged frames make the file read as constant bitrate, which default
				// settings select.
				byte[] data = TempFolder.MP3(0xFB, 0x90, false, 4);
				Settings settings = new Settings();
				settings.IsOutputFolderSameAsInput = false;
				settings.CustomOutputFolder = Path.Combine(folder.Path, "out");
				settings.IsOptionWEnabled = true;
				PackerQueueItem item = new PackerQueueItem(folder.File("a.mp3", data));
				Assert.Equal(MainForm.ItemResult.Processed, form.ProcessItem(item, settings, status));
				// The output is expected to match the input byte for byte.
				Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder.Path, "out", "a-vbr.mp3")));
				// A second run fails because the output now exists and overwriting is off.
				Assert.Equal(MainForm.ItemResult.Failed, form.ProcessItem(new PackerQueueItem(item.InputFileName), settings, status));

				settings.ExtraParams = "-x";
				settings.IsOverwritingExistingFilesEnabled = true;
				// Overwriting is on, but "-x" is not among the options the engine's argument loop
				// accepts, so the item still fails.
				Assert.Equal(MainForm.ItemResult.Failed, form.ProcessItem(new PackerQueueItem(item.InputFileName), settings, status));
				settings.IsInputAutomatic = false;
				settings.IsInputCBR = false;
				// Once CBR input is excluded, the same item yields Copied.
				Assert.Equal(MainForm.ItemResult.Copied, form.ProcessItem(new PackerQueueItem(item.InputFileName), settings, status));
			}
		}

		[Fact]
		public void AbortStopsTheRunningEngine()
		{
			using (TempFolder folder = new TempFolder())
			using (MainForm form = new MainForm())
			using (StatusForm status = new StatusForm(form))
			{
				// 2000 frames make 834000 bytes, which the engine copies in chunks of max(4096,
				// 16680) = 16680 bytes, 50 chunks at 50 ms each, about 2.5 seconds, so Abort at
				// one second lands mid-run.
				PackerQueueItem item = new PackerQueueItem(folder.File("long.mp3", TempFolder.MP3(0xFB, 0x90, false, 2000)));
				MainForm.ItemResult result = MainForm.ItemResult.Processed;
				Thread worker = new Thread(delegate() { result = form.ProcessItem(item, new Settings(), status); });
				worker.Start();
				Thread.Sleep(1000);
				form.Abort();
				Assert.True(worker.Join(2000));
				Assert.Equal(MainForm.ItemResult.Failed, result);
				Assert.True(new FileInfo(item.OutputFileName).Length < new FileInfo(item.InputFileName).Length);
			}
		}

		[Fact]
		public void ProcessWithoutEngineThrowsDependencyException()
		{
			string moved = MainForm.LocationMP3PackerExe + ".moved";
			// Moving the engine away must make ProcessFiles throw; the finally block restores it
			// so later tests still find it.
			File.Move(MainForm.LocationMP3PackerExe, moved);
			try
			{
				using (MainForm form = new MainForm())
				{
					Assert.Throws<DependencyException>(delegate() { form.ProcessFiles(); });
				}
				Assert.Equal("", MainForm.MP3PackerVersion);
			}
			finally
			{
				File.Move(moved, MainForm.LocationMP3PackerExe);
			}
		}

		[Fact]
		public void MP3PackerVersionIsTheEnginesFirstLine()
		{
			// The expected text is the first line the engine prints when started without
			// arguments.
			Assert.Equal("mp3packer stand-in 1.0 (copies, does not repack)", MainForm.MP3PackerVersion);
		}

		[Fact]
		public void StatusTitleShowsBatchPercentage()
		{
			using (StatusForm status = new StatusForm())
			{
				// With four items and the first half done, (0 + 50/100) / 4 = 12.5%, shown as 12%;
				// after one increment and a finished item, (1 + 1) / 4 = 50%.
				status.SetBatchProgress(0, 4);
				status.SetSingleProgress(50, 100);
				Assert.Equal("12% Complete.", status.Text);
				status.IncrementBatchProgress();
				status.SetSingleProgress(100, 100);
				Assert.Equal("50% Complete.", status.Text);
			}
		}
	}
}
