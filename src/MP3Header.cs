using System;
using System.IO;

namespace WinMP3Packer
{
	/// <summary>
	/// Reads the kind (VBR or CBR) and the bitrate of an MP3 file from its first Layer III frame.
	/// </summary>
	public class MP3Header
	{
		private static readonly int[] bitratesMPEG1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
		private static readonly int[] bitratesMPEG2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
		private static readonly int[] sampleRatesMPEG1 = { 44100, 48000, 32000 };

		private bool isVBR = false;
		public bool IsVBR { get { return isVBR; } }

		private int bitRate = 0;
		public int intBitRate { get { return bitRate; } }

		/// <summary>
		/// Skips an ID3v2 tag, then reads the first valid frame header and its Xing, Info or VBRI
		/// tag. Returns false when no frame header is found or the file can't be read.
		/// </summary>
		public bool ReadMP3Information(string fileName)
		{
			byte[] data = new byte[65536];
			int length;
			try
			{
				using (FileStream stream = File.OpenRead(fileName))
				{
					length = stream.Read(data, 0, 10);
					if (length == 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
					{
						// The tag size is stored in four bytes of seven bits each, after a ten-byte
						// header and before an optional ten-byte footer.
						int tagSize = (data[6] << 21) | (data[7] << 14) | (data[8] << 7) | data[9];
						stream.Seek(10 + tagSize + ((data[5] & 0x10) != 0 ? 10 : 0), SeekOrigin.Begin);
						length = 0;
					}
					length += stream.Read(data, length, data.Length - length);
				}
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			for (int i = 0; i + 4 <= length; i++)
			{
				if (data[i] != 0xFF || (data[i + 1] & 0xE0) != 0xE0) continue;
				int version = (data[i + 1] >> 3) & 3;
				int layer = (data[i + 1] >> 1) & 3;
				int bitrateIndex = data[i + 2] >> 4;
				int sampleRateIndex = (data[i + 2] >> 2) & 3;
				// Version 1 is reserved; layer 1 means Layer III.
				if (version == 1 || layer != 1 || bitrateIndex == 0 || bitrateIndex == 15 || sampleRateIndex == 3) continue;
				bool isMPEG1 = version == 3;
				bool isMono = (data[i + 3] >> 6) == 3;
				bitRate = (isMPEG1 ? bitratesMPEG1 : bitratesMPEG2)[bitrateIndex];
				// MPEG 2 halves the MPEG 1 sample rates and MPEG 2.5 quarters them.
				int sampleRate = sampleRatesMPEG1[sampleRateIndex] / (isMPEG1 ? 1 : version == 2 ? 2 : 4);
				int samplesPerFrame = isMPEG1 ? 1152 : 576;
				int sideInfo = isMPEG1 ? (isMono ? 17 : 32) : (isMono ? 9 : 17);
				long frames = 0, bytes = 0;
				if (HasTag(data, length, i + 4 + sideInfo, "Xing"))
				{
					isVBR = true;
					int flags = ReadInt(data, i + 8 + sideInfo);
					int position = i + 12 + sideInfo;
					if ((flags & 1) != 0 && position + 4 <= length) { frames = (uint)ReadInt(data, position); position += 4; }
					if ((flags & 2) != 0 && position + 4 <= length) bytes = (uint)ReadInt(data, position);
				}
				else if (HasTag(data, length, i + 36, "VBRI") && i + 54 <= length)
				{
					isVBR = true;
					bytes = (uint)ReadInt(data, i + 46);
					frames = (uint)ReadInt(data, i + 50);
				}
				if (frames > 0 && bytes > 0) bitRate = (int)(bytes * 8 * sampleRate / (frames * samplesPerFrame * 1000));
				return true;
			}
			return false;
		}

		private static bool HasTag(byte[] data, int length, int position, string tag)
		{
			if (position + 8 > length) return false;
			for (int i = 0; i < 4; i++)
			{
				if (data[position + i] != tag[i]) return false;
			}
			return true;
		}

		private static int ReadInt(byte[] data, int position)
		{
			return (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
		}
	}
}
