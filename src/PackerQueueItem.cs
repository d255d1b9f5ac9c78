/*
 * Holds the state of one input file as it moves through the packing queue: its paths, bitrate
 * limits and flags set by the scheduling code, plus values read from the file itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace WinMP3Packer
{
	/// <summary>
	/// Represents an item in the packer pipeline.
	/// </summary>
	public class PackerQueueItem
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="inputFileName"></param>
		public PackerQueueItem(string inputFileName)
		{
			this.inputFileName = inputFileName;
		}

		/// <summary>
		/// Reads the MP3 header of the input file; only on success are IsVBR and SourceBitrate
		/// overwritten, so a failed read leaves their earlier values, which start as false and 0.
		/// </summary>
		public bool ReadBitrate()
		{
			MP3Header mp3header = new MP3Header();
			bool result = mp3header.ReadMP3Information(inputFileName);
			if (result)
			{
				isVBR = mp3header.IsVBR;
				sourceBitrate = mp3header.intBitRate;
			}
			return result;
		}

		private string inputFileName;
		public string InputFileName { get { return inputFileName; } }

		/// <summary>
		/// Starts empty rather than null, as does OutputString.
		/// </summary>
		private string outputFileName = "";
		public string OutputFileName { get { return outputFileName; } set { outputFileName = value; } }

		private int maximumBitrate = 0;
		public int MaximumBitrate { get { return maximumBitrate; } set { maximumBitrate = value; } }

		/// <summary>
		/// Unlike the other strings here, this starts as null until a caller sets it.
		/// </summary>
		private string baseDirectoryName = null;
		public string BaseDirectoryName { get { return baseDirectoryName; } set { baseDirectoryName = value; } }

		private int minimumBitrate = 0;
		public int MinimumBitrate { get { return minimumBitrate; } set { minimumBitrate = value; } }

		private int sourceBitrate = 0;
		public int SourceBitrate { get { return sourceBitrate; } set { sourceBitrate = value; } }

		private bool isVBR = false;
		public bool IsVBR { get { return isVBR; } set { isVBR = value; } }

		private bool isDefinite = false;
		public bool IsDefinite { get { return isDefinite; } set { isDefinite = value; } }

		/// <summary>
		/// Returns the input path, so a list control showing these items displays that path.
		/// </summary>
		public override string ToString()
		{
			return inputFileName;
		}

		private int processCount = 0;
		public int ProcessCount { get { return processCount; } set { processCount = value; } }

		private bool lastInDirectory = false;
		public bool LastInDirectory { get { return lastInDirectory; } set { lastInDirectory = value; } }

		private string outputString = "";
		public string OutputString { get { return outputString; } set { outputString = value; } }

		/// <summary>
		/// Only a getter is exposed: callers add to and read from this same untyped list, and
		/// FrameBitrateList works the same way with ints.
		/// </summary>
		private ArrayList targetBitrateList = new ArrayList();
		public ArrayList TargetBitrateList { get { return targetBitrateList; } }

		/// <summary>
		/// Array containing each frame's individual bitrate for this MP3 file
		/// </summary>
		private List<int> frameBitrateList = new List<int>();
		/// <summary>
		/// Gets the array containing each frame's individual bitrate for this MP3 file
		/// </summary>
		public List<int> FrameBitrateList { get { return frameBitrateList; } }

		private bool isPreParsing = false;
		public bool IsPreParsing { get { return isPreParsing; } set { isPreParsing = value; } }

		/// <summary>
		/// Defaults to true, while every other flag in this class defaults to false.
		/// </summary>
		private bool isInBatch = true;
		public bool IsInBatch { get { return isInBatch; } set { isInBatch = value; } }

		private bool isCopyOnly = false;
		public bool IsCopyOnly { get { return isCopyOnly; } set { isCopyOnly = value; } }

		private bool twoPass = false;
		public bool TwoPass { get { return twoPass; } set { twoPass = value; } }
	}
}
