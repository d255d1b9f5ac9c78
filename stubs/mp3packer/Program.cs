// Stand-in for the command-line engine mp3packer.exe, which no registry serves. It takes the options
// that WinMP3Packer passes and copies the input to the output without repacking any frame, printing
// "NN%" progress lines; it pauses briefly between chunks so that progress and Abort can be seen.
using System;
using System.IO;
using System.Threading;

class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.WriteLine("mp3packer stand-in 1.0 (copies, does not repack)");
			Console.WriteLine("Usage: mp3packer [-b bitrate] [-s] [-t] [-w] [-z] input output");
			return 0;
		}
		int i = 0;
		for (; i < args.Length && args[i].StartsWith("-"); i++)
		{
			int bitrate;
			if (args[i] == "-b" && i + 1 < args.Length && int.TryParse(args[i + 1], out bitrate))
			{
				Console.WriteLine("Option -b: minimum bitrate " + bitrate);
				i++;
			}
			else if (args[i] == "-s" || args[i] == "-t" || args[i] == "-w" || args[i] == "-z")
			{
				Console.WriteLine("Option " + args[i]);
			}
			else
			{
				Console.Error.WriteLine("Unknown option or missing argument: " + args[i]);
				return 2;
			}
		}
		if (args.Length - i != 2)
		{
			Console.Error.WriteLine("Expected an input and an output file.");
			return 2;
		}
		try
		{
			using (FileStream input = File.OpenRead(args[i]))
			using (FileStream output = File.Create(args[i + 1]))
			{
				byte[] buffer = new byte[Math.Max(4096, input.Length / 50)];
				int n;
				while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, n);
					Console.WriteLine(output.Length * 100 / input.Length + "%");
					Thread.Sleep(50);
				}
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Cannot pack " + args[i] + ": " + e.Message);
			return 1;
		}
		return 0;
	}
}
