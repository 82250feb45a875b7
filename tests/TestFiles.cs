using System;
using System.IO;
using System.Text;
using JamManClassicLib;

namespace JamManClassicTests
{
	// Writes the WAV files, libraries and JamMan folders that the tests work on, in a temporary folder.
	public static class TestFiles
	{
		public const string LoopXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><JamManLoopSetup><LoopMode>{0}</LoopMode><Tempo>{1}</Tempo>"
			+ "<TimeSignature>3</TimeSignature><RhythmType>4</RhythmType><StopMode>Fade</StopMode></JamManLoopSetup>";

		public static string NewFolder()
		{
			// A fresh GUID per call keeps each test's files apart.
			string dir = Path.Combine(Path.GetTempPath(), "jmc-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// A PCM WAV whose sample for (frame, channel) is level(frame, channel) in -1..1; a LIST chunk first where asked.
		public static string WriteWav(string file, short bits, short channels, int rate, int frames, Func<int, int, double> level, bool withListChunk = false)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			int bytes = bits / 8;
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				int dataSize = frames * channels * bytes;
				w.Write(Encoding.ASCII.GetBytes("RIFF"));
				// 36 counts WAVE, the fmt chunk and the data header. The LIST chunk adds 14: an
				// 8-byte header, 5 bytes and 1 pad byte.
				w.Write(36 + dataSize + (withListChunk ? 14 : 0));
				w.Write(Encoding.ASCII.GetBytes("WAVE"));
				if (withListChunk)
				{
					w.Write(Encoding.ASCII.GetBytes("LIST"));
					w.Write(5); // odd size: one pad byte follows
					// Six bytes: the five counted in the chunk size, then the pad byte that keeps
					// the fmt chunk on an even offset.
					w.Write(Encoding.ASCII.GetBytes("INFO!\0"));
				}
				w.Write(Encoding.ASCII.GetBytes("fmt "));
				w.Write(16);
				w.Write((short)1);
				w.Write(channels);
				w.Write(rate);
				w.Write(rate * channels * bytes);
				w.Write((short)(channels * bytes));
				w.Write(bits);
				w.Write(Encoding.ASCII.GetBytes("data"));
				w.Write(dataSize);
				for (int frame = 0; frame < frames; frame++)
				{
					for (int channel = 0; channel < channels; channel++)
					{
						// Full scale is 2^(bits-1), so at 16 bits a level of 0.5 becomes 16384.
						int value = (int)Math.Round(level(frame, channel) * (1 << (bits - 1)));
						if (bits == 8)
						{
							// 8-bit PCM is unsigned, so silence is stored as 128.
							w.Write((byte)(value + 128));
						}
						else
						{
							for (int b = 0; b < bytes; b++)
							{
								// Little-endian, low byte first; negative values keep their
								// two's-complement bytes.
								w.Write((byte)(value >> (8 * b)));
							}
						}
					}
				}
			}
			return file;
		}

		public static string WriteTone(string file, double hertz, int frames)
		{
			return WriteWav(file, 16, 1, 44100, frames, (f, c) => 0.5 * Math.Sin(2 * Math.PI * hertz * f / 44100));
		}

		// A pedal loop folder: LOOP.WAV (where wanted) and LOOP.XML with the given loop mode and tempo.
		public static void WriteLoop(string jamManDir, int slot, double hertz, string loopMode, int tempo, bool withWav = true)
		{
			string dir = Path.Combine(jamManDir, string.Format("LOOP{0:00}", slot));
			Directory.CreateDirectory(dir);
			if (withWav)
			{
				// 4410 frames per slot number, so each slot's loop is 0.1 s longer than the one
				// before: slot 3 lasts 0.3 s.
				WriteTone(Path.Combine(dir, "LOOP.WAV"), hertz, 4410 * slot);
			}
			File.WriteAllText(Path.Combine(dir, "LOOP.XML"), string.Format(LoopXml, loopMode, tempo));
		}

		// An empty library saved and loaded as MainWindow creates one.
		public static JMCLibrary NewLibrary(string dir, string name, bool convertToMono)
		{
			JMCLibrary library = new JMCLibrary();
			library.LibraryInfo.LibraryId = Guid.NewGuid().ToString();
			library.LibraryInfo.Name = name;
			library.LibraryInfo.Author = "Tester";
			library.LibraryInfo.ConvertWAVToMono = convertToMono;
			string file = Path.Combine(dir, "JMCLibrary.xml");
			library.SaveLibrary(file, false);
			library.Load(file);
			return library;
		}

		public static void NoStatus(string message, double percentComplete)
		{
		}
	}
}
