/*
 * Exercises the JamManClassicLib classes directly, with no window involved. SetUp gives each test
 * a fresh folder from TestFiles.NewFolder, and TearDown deletes that folder recursively, so no
 * files carry over from one test to the next. Most tests build a library in mDir/lib through
 * NewLibrary and write WAVs or LOOPnn folders with the TestFiles helpers. They then drive
 * JMCLibrary, JamManConnectInfo, WAVFile, AudioHelper or JMCSettings and check the objects and
 * files left behind. A JamMan is represented by a plain folder handed to SetJamManFullPath, so the
 * import, sync and save paths run against ordinary files.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using JamManClassicLib;
using NUnit.Framework;

namespace JamManClassicTests
{
	[TestFixture]
	public class LibraryTests
	{
		/// <summary>
		/// Per-test root folder; everything a test writes goes under it so TearDown's recursive
		/// delete removes it all.
		/// </summary>
		private string mDir;

		[SetUp]
		public void SetUp()
		{
			mDir = TestFiles.NewFolder();
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(mDir, true);
		}

		/// <summary>
		/// Lives in the same mDir/lib folder that NewLibrary fills, so a library saved here can be
		/// reloaded by path later in the same test.
		/// </summary>
		private string LibraryFile => Path.Combine(mDir, "lib", "JMCLibrary.xml");

		private JMCLibrary NewLibrary(bool convertToMono)
		{
			// CreateDirectory does nothing when the folder exists, so a test may call NewLibrary
			// more than once, as the sync test does to get a second library.
			Directory.CreateDirectory(Path.Combine(mDir, "lib"));
			return TestFiles.NewLibrary(Path.Combine(mDir, "lib"), "Loops", convertToMono);
		}

		/// <summary>
		/// Only points the connection at a folder; nothing is read or imported until a library
		/// method is given this connection.
		/// </summary>
		private JamManConnectInfo Connect(string jamManDir)
		{
			JamManConnectInfo connection = new JamManConnectInfo();
			connection.SetJamManFullPath(jamManDir);
			return connection;
		}

		[Test]
		public void NewLibrarySavedUnloadedLoadsAgainWithItsInfo()
		{
			JMCLibrary library = new JMCLibrary();
			library.LibraryInfo.LibraryId = "lib-1";
			// The ampersand, quotes and angle brackets check that the name survives the XML round
			// trip escaped and unescaped.
			library.LibraryInfo.Name = "Rock & \"Roll\" <Loops>";
			library.LibraryInfo.Author = "Sam";
			library.LibraryInfo.ConvertWAVToMono = true;
			Directory.CreateDirectory(Path.GetDirectoryName(LibraryFile));
			Assert.IsTrue(library.SaveLibrary(LibraryFile, false));
			// The first call wrote the file for a library that was never loaded; passing true
			// instead makes the same call return false for it.
			Assert.IsFalse(library.SaveLibrary(LibraryFile, true), "an unloaded library is saved only when asked to");

			JMCLibrary loaded = new JMCLibrary();
			Assert.IsTrue(loaded.Load(LibraryFile));
			// Version was never set above, yet "1.0" comes back, so saving writes its own version
			// value.
			Assert.AreEqual("1.0", loaded.LibraryInfo.Version);
			Assert.AreEqual("Rock & \"Roll\" <Loops>", loaded.LibraryInfo.Name);
			Assert.AreEqual("Sam", loaded.LibraryInfo.Author);
			Assert.IsTrue(loaded.LibraryInfo.ConvertWAVToMono);
			Assert.AreEqual("lib-1", loaded.LibraryInfo.LibraryId);
		}

		[Test]
		public void LoadRefusesALibraryWithoutNameOrId()
		{
			// The info element carries a version and a name but no id attribute, which is enough
			// for Load to refuse it.
			File.WriteAllText(Path.Combine(mDir, "JMCLibrary.xml"), "<JMCLibrary><JMCLibraryInfo version=\"1.0\" name=\"x\" /></JMCLibrary>");
			JMCLibrary library = new JMCLibrary();
			Assert.IsFalse(library.Load(Path.Combine(mDir, "JMCLibrary.xml")));
			// A refused file leaves the library unloaded rather than half-filled.
			Assert.IsFalse(library.IsLoaded);
		}

		[Test]
		public void ImportConvertsTo16BitMono44100WhenTheLibrarySaysSo()
		{
			// left at +0.5, right at 0: the mono copy sits at +0.25
			string wav = TestFiles.WriteWav(Path.Combine(mDir, "in", "Stereo Groove.wav"), 8, 2, 22050, 22050, (f, c) => c == 0 ? 0.5 : 0);
			// True turns on ConvertWAVToMono, which decides whether imports are resampled or
			// copied unchanged.
			JMCLibrary library = NewLibrary(true);

			Assert.IsTrue(library.AddFilesToLibrary(new[] { wav }, TestFiles.NoStatus));

			JMCLibraryItem item = library.LibraryItems.Single();
			Assert.AreEqual("Stereo Groove", item.Name);
			// The true argument asks for the full path of the library's own copy of the item's
			// WAV.
			string copy = library.GetAudioFileFullPath(item.Id, true);
			WAVFile result = new WAVFile();
			// Open reports success as an empty string and failure as a message; the format fields
			// are checked after Close.
			Assert.AreEqual("", result.Open(copy, WAVFile.WAVFileMode.READ));
			result.Close();
			Assert.AreEqual(16, result.BitsPerSample);
			Assert.AreEqual(1, result.NumChannels);
			Assert.AreEqual(44100, result.SampleRateHz);
			byte[] bytes = File.ReadAllBytes(copy);
			// 44 header bytes plus 44100 mono samples at 2 bytes each is 88244 bytes, so the
			// 22050-frame input at 22050 Hz still lasts one second.
			Assert.AreEqual(44 + 44100 * 2, bytes.Length, "one second in, one second out");
			// Byte offset 44 + 2000 is mono sample 1000; 0.25 of full scale is 0.25 × 32768 =
			// 8192, with a tolerance of 1 for rounding.
			Assert.AreEqual(8192, BitConverter.ToInt16(bytes, 44 + 2 * 1000), 1);

			// saved and loaded again, the item keeps its name and a default loop
			Assert.IsTrue(library.SaveLibrary(LibraryFile, true));
			Assert.IsTrue(library.Load(LibraryFile));
			Assert.AreEqual("Stereo Groove", library.LibraryItems.Single().Name);
			// Tempo 22050 is the default an imported item gets; with 44100 samples per second,
			// 44100 × 60 / 22050 = 120 beats per minute.
			Assert.AreEqual(22050, library.LibraryItems.Single().LoopInfo.Tempo);
		}

		[Test]
		public void ImportCopiesTheFileAsItIsWhenConversionIsOff()
		{
			// 1000 stereo frames, left at 0 and right at 0.1, imported with conversion off.
			string wav = TestFiles.WriteWav(Path.Combine(mDir, "in", "beat.wav"), 8, 2, 22050, 1000, (f, c) => 0.1 * c);
			JMCLibrary library = NewLibrary(false);

			Assert.IsTrue(library.AddFilesToLibrary(new[] { wav }, TestFiles.NoStatus));

			string copy = library.GetAudioFileFullPath(library.LibraryItems.Single().Id, true);
			// With ConvertWAVToMono false the library copy must match the source byte for byte.
			CollectionAssert.AreEqual(File.ReadAllBytes(wav), File.ReadAllBytes(copy));
		}

		[Test]
		public void ImportFromUnmanagedDeviceFillsSlotsByLoopFolderName()
		{
			string jamMan = Path.Combine(mDir, "JAMMAN");
			TestFiles.WriteLoop(jamMan, 3, 660, "Single", 30000);
			// The trailing false leaves this folder without a LOOP.WAV, and slot 2 is asserted
			// empty below; the other folders get their audio.
			TestFiles.WriteLoop(jamMan, 2, 550, "Loop", 20000, false);
			TestFiles.WriteLoop(jamMan, 1, 440, "Loop", 22050);
			TestFiles.WriteLoop(jamMan, 6, 770, "Loop", 25000);
			// A folder not named LOOPnn, which must not become a slot or an item.
			Directory.CreateDirectory(Path.Combine(jamMan, "Backup"));
			JMCLibrary library = NewLibrary(false);
			JamManConnectInfo connection = Connect(jamMan);

			Assert.IsTrue(library.ImportFromUnmanagedDevice(connection, TestFiles.NoStatus));

			// The connection always shows 99 slots, whatever number of folders the card holds.
			Assert.AreEqual(99, connection.SlotCount);
			// Slot numbers map to indexes minus one: LOOP06 lands at index 5 and the missing
			// LOOP05 leaves index 4 empty.
			Assert.IsTrue(connection.SlotFromIndex(4).IsEmpty, "no LOOP05 folder");
			Assert.AreEqual(25000, connection.SlotFromIndex(5).LoopInfo.Tempo);
			Assert.AreEqual("LOOP06", library.FindItem(connection.SlotFromIndex(5).LibraryId).Name);
			JamManSlotInfo slot1 = connection.SlotFromIndex(0);
			JamManSlotInfo slot3 = connection.SlotFromIndex(2);
			Assert.IsFalse(slot1.IsEmpty);
			Assert.IsTrue(connection.SlotFromIndex(1).IsEmpty);
			Assert.IsFalse(slot3.IsEmpty);
			Assert.AreEqual("LOOP01", library.FindItem(slot1.LibraryId).Name);
			Assert.AreEqual(22050, slot1.LoopInfo.Tempo);
			// Loop mode comes from the folder's LOOP.XML ("Single"); the stop mode asserted as
			// Fade is not passed in by this test.
			Assert.AreEqual(JamManLoopMode.Single, slot3.LoopInfo.LoopModeType);
			Assert.AreEqual(JamManStopMode.Fade, slot3.LoopInfo.StopModeType);
			// The imported item's WAV is a plain copy of the pedal's LOOP.WAV, since this library
			// does not convert.
			CollectionAssert.AreEqual(File.ReadAllBytes(Path.Combine(jamMan, "LOOP03", "LOOP.WAV")),
				File.ReadAllBytes(library.GetAudioFileFullPath(slot3.LibraryId, true)));
			// Importing writes the pedal's sync file, after which this library is recognised as
			// the one that owns the pedal.
			Assert.IsTrue(connection.HasJMCSyncFile);
			Assert.IsTrue(library.IsSameLibraryAsJamMan(connection));
		}

		[Test]
		public void ImportFromUnmanagedDeviceFillsAllNinetyNineSlotsOfAFullCard()
		{
			string jamMan = Path.Combine(mDir, "JAMMAN");
			for (int slot = 1; slot <= 99; slot++)
			{
				// Each folder is written without audio and then given a short tone, so all 99
				// slots hold a loop; "LOOP{0:00}" yields LOOP01 through LOOP99.
				TestFiles.WriteLoop(jamMan, slot, 440, "Loop", 22050, false);
				TestFiles.WriteTone(Path.Combine(jamMan, string.Format("LOOP{0:00}", slot), "LOOP.WAV"), 440, 10);
			}
			JMCLibrary library = NewLibrary(false);
			JamManConnectInfo connection = Connect(jamMan);

			Assert.IsTrue(library.ImportFromUnmanagedDevice(connection, TestFiles.NoStatus));

			Assert.AreEqual(99, library.LibraryItems.Count);
			// Index 98 is slot 99, the last folder name the two-digit format produces.
			Assert.AreEqual("LOOP99", library.FindItem(connection.SlotFromIndex(98).LibraryId).Name);
		}

		[Test]
		public void ImportFromLooperToolsTakesItsLoopNames()
		{
			string jamMan = Path.Combine(mDir, "JAMMAN");
			TestFiles.WriteLoop(jamMan, 1, 440, "Loop", 22050);
			TestFiles.WriteLoop(jamMan, 2, 550, "Loop", 22050);
			// Three loop entries: the first has an escaped ampersand and a source path, the second
			// an empty description, the third has no LOOP03 folder to match.
			File.WriteAllText(Path.Combine(jamMan, "LooperTools.xml"),
				"<root><loops><loop desc=\"Funky &amp; Slow\" srcpath=\"C:\\loops\\funk.wav\" size=\"8864\" /><loop desc=\"\" /><loop desc=\"Gone\" /></loops></root>");
			JMCLibrary library = NewLibrary(false);
			JamManConnectInfo connection = Connect(jamMan);
			Assert.IsTrue(connection.HasLooperToolsFile);

			Assert.IsTrue(library.ImportFromLooperTools(connection, TestFiles.NoStatus));

			// "&amp;" in the file becomes "&" in the item name, and srcpath becomes
			// OrigSourceFile.
			Assert.AreEqual("Funky & Slow", library.FindItem(connection.SlotFromIndex(0).LibraryId).Name);
			Assert.AreEqual(@"C:\loops\funk.wav", library.FindItem(connection.SlotFromIndex(0).LibraryId).OrigSourceFile);
			// An empty description falls back to a generated "NEW LOOP" name rather than an empty
			// one.
			StringAssert.StartsWith("NEW LOOP", library.FindItem(connection.SlotFromIndex(1).LibraryId).Name);
			Assert.IsTrue(connection.SlotFromIndex(2).IsEmpty, "no LOOP03 folder on the pedal");
			// The third entry adds no item, so the count is two, not three.
			Assert.AreEqual(2, library.LibraryItems.Count);
			Assert.IsTrue(connection.HasJMCSyncFile);
		}

		[Test]
		public void SaveToJamManThenReconnectImportsLoopsMadeOnTheRoad()
		{
			string jamMan = Path.Combine(mDir, "JAMMAN");
			Directory.CreateDirectory(jamMan);
			JMCLibrary library = NewLibrary(false);
			library.AddFilesToLibrary(new[] { TestFiles.WriteTone(Path.Combine(mDir, "in", "A.wav"), 220, 4410),
				TestFiles.WriteTone(Path.Combine(mDir, "in", "B.wav"), 330, 8820) }, TestFiles.NoStatus);
			JMCLibraryItem a = library.LibraryItems[0];
			JMCLibraryItem b = library.LibraryItems[1];
			b.LoopInfo.Tempo = 30000;
			JamManConnectInfo connection = Connect(jamMan);
			// Slots are set by number (1 and 3), and IsModified is raised by hand because SetSlot
			// alone is not relied on to raise it here.
			connection.SetSlot(new JamManSlotInfo { SlotNumber = 1, IsEmpty = false, LibraryId = a.Id, LoopInfo = a.LoopInfo });
			connection.SetSlot(new JamManSlotInfo { SlotNumber = 3, IsEmpty = false, LibraryId = b.Id, LoopInfo = b.LoopInfo });
			connection.IsModified = true;
			string error;
			// The error text from the out parameter becomes the assertion message when a save
			// fails.
			Assert.IsTrue(library.SaveJamManSyncFile(connection, out error), error);
			Assert.IsTrue(library.SaveAllToJamMan(connection, out error, TestFiles.NoStatus), error);
			// A successful SaveAllToJamMan clears IsModified.
			Assert.IsFalse(connection.IsModified);
			Assert.IsTrue(library.SaveLibrary(LibraryFile, true));

			CollectionAssert.AreEqual(File.ReadAllBytes(library.GetAudioFileFullPath(a.Id, true)), File.ReadAllBytes(Path.Combine(jamMan, "LOOP01", "LOOP.WAV")));
			Assert.AreEqual(30000, JamManLoopInfo.FromXML(File.ReadAllText(Path.Combine(jamMan, "LOOP03", "LOOP.XML"))).Tempo);
			// No folder is made for the empty slot 2.
			Assert.IsFalse(Directory.Exists(Path.Combine(jamMan, "LOOP02")));

			// on the road: a loop recorded into slot 2, slot 3's tempo changed
			TestFiles.WriteLoop(jamMan, 2, 880, "Loop", 22050);
			// TestFiles.LoopXml is filled with the loop mode and tempo, here changing slot 3's
			// tempo from 30000 to 25000 on the pedal.
			File.WriteAllText(Path.Combine(jamMan, "LOOP03", "LOOP.XML"), string.Format(TestFiles.LoopXml, "Loop", 25000));

			JMCLibrary reopened = new JMCLibrary();
			Assert.IsTrue(reopened.Load(LibraryFile));
			JamManConnectInfo again = Connect(jamMan);
			// The reopened library matches the pedal by the sync file written above, before any
			// slots are read.
			Assert.IsTrue(reopened.IsSameLibraryAsJamMan(again));
			Assert.IsTrue(reopened.LoadFromJMCSync(again, new JMCSettings(), TestFiles.NoStatus));

			// Slots 1 and 3 still point at the original A and B ids after reloading from the sync
			// file.
			Assert.AreEqual(a.Id, again.SlotFromIndex(0).LibraryId);
			Assert.AreEqual(b.Id, again.SlotFromIndex(2).LibraryId);
			JMCLibraryItem recorded = reopened.FindItem(again.SlotFromIndex(1).LibraryId);
			StringAssert.StartsWith("NEW LOOP", recorded.Name);
			// The changed slot 3 shows up as a new item appended last, named after B with
			// "(Revised", carrying the pedal's tempo 25000.
			JMCLibraryItem revised = reopened.LibraryItems.Last();
			StringAssert.StartsWith("B (Revised", revised.Name);
			Assert.AreEqual(25000, revised.LoopInfo.Tempo);
			// A and B plus the recorded loop and the revised copy make four items.
			Assert.AreEqual(4, reopened.LibraryItems.Count);

			// A freshly made library does not match the pedal's sync file.
			Assert.IsFalse(NewLibrary(false).IsSameLibraryAsJamMan(again), "another library's pedal is refused");
		}

		[Test]
		public void DeletingAnItemRemovesItsWavAndEmptiesItsSlots()
		{
			JMCLibrary library = NewLibrary(false);
			library.AddFilesToLibrary(new[] { TestFiles.WriteTone(Path.Combine(mDir, "in", "A.wav"), 220, 441) }, TestFiles.NoStatus);
			JMCLibraryItem item = library.LibraryItems.Single();
			string wav = library.GetAudioFileFullPath(item.Id, true);
			JamManConnectInfo connection = Connect(mDir);
			connection.SetSlot(new JamManSlotInfo { SlotNumber = 5, IsEmpty = false, LibraryId = item.Id });

			// The slots are emptied before DeleteItem; the connection holds only the id, so the
			// two objects are updated separately.
			connection.MakeEmptySlots(item.Id);
			Assert.IsTrue(library.DeleteItem(item));

			Assert.IsTrue(connection.SlotFromIndex(4).IsEmpty);
			// An emptied slot has its library id reset to an empty string, not null.
			Assert.AreEqual("", connection.SlotFromIndex(4).LibraryId);
			Assert.IsTrue(connection.IsModified);
			Assert.IsFalse(File.Exists(wav));
			Assert.AreEqual(0, library.LibraryItems.Count);
		}

		[Test]
		public void SwappingMovesItemsAndSlotsKeepingSlotNumbersInOrder()
		{
			JMCLibrary library = NewLibrary(false);
			library.AddFilesToLibrary(new[] { TestFiles.WriteTone(Path.Combine(mDir, "in", "A.wav"), 220, 441),
				TestFiles.WriteTone(Path.Combine(mDir, "in", "B.wav"), 220, 441), TestFiles.WriteTone(Path.Combine(mDir, "in", "C.wav"), 220, 441) }, TestFiles.NoStatus);
			// SwapUp(2) exchanges index 2 with index 1: A,B,C becomes A,C,B; SwapDown(0) then
			// exchanges indexes 0 and 1.
			library.SwapUp(2);
			Assert.AreEqual(new[] { "A", "C", "B" }, library.LibraryItems.Select(i => i.Name).ToArray());
			library.SwapDown(0);
			Assert.AreEqual(new[] { "C", "A", "B" }, library.LibraryItems.Select(i => i.Name).ToArray());

			JamManConnectInfo connection = Connect(mDir);
			connection.SetSlot(new JamManSlotInfo { SlotNumber = 1, IsEmpty = false, LibraryId = "one" });
			// Swapping moves the slot's contents, while SlotNumber stays tied to position: index 0
			// is numbered 1 and index 1 is numbered 2.
			connection.SwapDown(0);
			Assert.AreEqual("one", connection.SlotFromIndex(1).LibraryId);
			Assert.AreEqual(2, connection.SlotFromIndex(1).SlotNumber);
			Assert.AreEqual(1, connection.SlotFromIndex(0).SlotNumber);
			Assert.IsTrue(connection.IsModified);
			connection.SwapUp(1);
			Assert.AreEqual("one", connection.SlotFromIndex(0).LibraryId);
			Assert.AreEqual(1, connection.SlotFromIndex(0).SlotNumber);
		}

		[Test]
		public void BothReportsAreWrittenAsXmlWithTheirTextEscaped()
		{
			JMCLibrary library = NewLibrary(false);
			library.AddFilesToLibrary(new[] { TestFiles.WriteTone(Path.Combine(mDir, "in", "A.wav"), 220, 441) }, TestFiles.NoStatus);
			// The ampersand and angle brackets must come out escaped, or the XmlDocument loads
			// below would fail.
			library.LibraryItems[0].Name = "Drums & Bass";
			library.LibraryItems[0].Desc = "<live> take";
			JamManConnectInfo connection = Connect(mDir);
			connection.SetSlot(new JamManSlotInfo { SlotNumber = 2, IsEmpty = false, LibraryId = library.LibraryItems[0].Id });

			string libraryReport = Path.Combine(mDir, "library.html");
			string slotReport = Path.Combine(mDir, "slots.html");
			Assert.IsTrue(library.GenerateLibraryReport(libraryReport));
			Assert.IsTrue(library.GenerateJamManReport(connection, slotReport));

			XmlDocument doc = new XmlDocument();
			doc.Load(libraryReport);
			// The library report embeds each item's loop setup XML inside a textarea; 22050 is the
			// default tempo.
			Assert.AreEqual("22050", doc.SelectSingleNode("//textarea/JamManLoopSetup/Tempo").InnerText);
			// tr[1] is the heading row, so tr[2] is the first item; its name is in a link and its
			// description in the third cell.
			Assert.AreEqual("Drums & Bass", doc.SelectSingleNode("//tr[2]//a").InnerText);
			Assert.AreEqual("<live> take", doc.SelectSingleNode("//tr[2]/td[3]").InnerText);
			doc.Load(slotReport);
			// The slot report lists all 99 slots, empty or not, after one heading row.
			Assert.AreEqual(100, doc.SelectNodes("//tr").Count, "a heading row and 99 slots");
			// Slot 2 is the third row; its link points into the LOOP02 folder.
			StringAssert.Contains("LOOP02", doc.SelectSingleNode("//tr[3]//a").Attributes["href"].Value);
			Assert.AreEqual("Drums & Bass", doc.SelectSingleNode("//tr[3]//a").InnerText);
			Assert.AreEqual("<live> take", doc.SelectSingleNode("//tr[3]/td[3]").InnerText);
		}

		[Test]
		public void SettingsAreSavedAndLoadedFromTheUsersConfigFolder()
		{
			string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			// Settings are read from and written under XDG_CONFIG_HOME, so pointing it at mDir
			// keeps the test away from the real config folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mDir);
			try
			{
				JMCSettings settings = new JMCSettings();
				settings.Load();
				// Defaults of a first load with no settings file: detection and slot-copy
				// confirmation on, about box not yet displayed.
				Assert.IsTrue(settings.DetectAndImportModifiedSlots && settings.ConfirmSlotCopy && !settings.AboutBoxDisplayed, "defaults");

				settings.LibraryPath = Path.Combine(mDir, "lib");
				settings.RecentJamManDeviceLocation = "/media/JAMMAN & co";
				settings.ConfirmSlotCopy = false;
				settings.AboutBoxDisplayed = true;
				settings.Save();
				// The file lands in a program-named subfolder of the config folder.
				Assert.IsTrue(File.Exists(Path.Combine(mDir, "JamManClassicLooperManager", "JMCSettings.xml")));

				JMCSettings loaded = new JMCSettings();
				loaded.Load();
				// LibraryFile is derived from LibraryPath by adding JMCLibrary.xml.
				Assert.AreEqual(Path.Combine(mDir, "lib", "JMCLibrary.xml"), loaded.LibraryFile);
				Assert.AreEqual("/media/JAMMAN & co", loaded.RecentJamManDeviceLocation);
				Assert.IsTrue(loaded.DetectAndImportModifiedSlots);
				Assert.IsFalse(loaded.ConfirmSlotCopy);
				Assert.IsTrue(loaded.AboutBoxDisplayed);
				// The path is only detected as a library once NewLibrary has set one up in
				// mDir/lib.
				Assert.IsFalse(loaded.IsExistingLibraryDetectedFromPath(loaded.LibraryPath));
				NewLibrary(false);
				Assert.IsTrue(loaded.IsExistingLibraryDetectedFromPath(loaded.LibraryPath));
			}
			finally
			{
				// The finally block restores the variable even when an assertion fails, so later
				// tests see the real config folder.
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
			}
		}

		[Test]
		public void AudioHelperReadsTheFormatAndConvertsOnlyUpTo16Bits()
		{
			// One second of 16-bit stereo at 48000 Hz with both channels at 0.25.
			string stereo = TestFiles.WriteWav(Path.Combine(mDir, "stereo.wav"), 16, 2, 48000, 48000, (f, c) => 0.25, true);
			AudioHelper audio = new AudioHelper();
			Assert.IsTrue(audio.Init(stereo, false), audio.LastError);
			Assert.AreEqual(16, audio.BitsPerSample);
			Assert.AreEqual(48000, audio.SampleRate);
			Assert.AreEqual("Stereo", audio.ChannelsAsString);

			string converted = Path.Combine(mDir, "mono.wav");
			string error;
			// 48000 Hz stereo in gives 44100 Hz mono out: 44 + 44100 × 2 = 88244 bytes for the
			// same one second.
			Assert.IsTrue(audio.ConvertTo44100Mono(converted, out error, null), error);
			WAVFormat format = WAVFile.GetAudioFormat(converted);
			Assert.AreEqual(44100, format.SampleRateHz);
			Assert.IsFalse(format.IsStereo);
			Assert.AreEqual(44 + 44100 * 2, new FileInfo(converted).Length);

			// 100 frames of 24-bit mono; Init accepts it, but conversion refuses anything above 16
			// bits.
			string deep = TestFiles.WriteWav(Path.Combine(mDir, "deep.wav"), 24, 1, 44100, 100, (f, c) => -0.5);
			Assert.IsTrue(audio.Init(deep, false), audio.LastError);
			Assert.AreEqual(24, audio.BitsPerSample);
			Assert.IsFalse(audio.ConvertTo44100Mono(converted, out error, null));
			// The refusal is reported through the error text, which names the 16-bit limit.
			StringAssert.Contains("16-bit", error);
		}

		[Test]
		public void WavFileRefusesWhatIsNotAPcmWav()
		{
			string text = Path.Combine(mDir, "notes.wav");
			// Plain text under a .wav name, with no RIFF header at all.
			File.WriteAllText(text, "these are not samples");
			WAVFile wav = new WAVFile();
			Assert.AreNotEqual("", wav.Open(text, WAVFile.WAVFileMode.READ));

			string noData = Path.Combine(mDir, "nodata.wav");
			byte[] header = File.ReadAllBytes(TestFiles.WriteTone(Path.Combine(mDir, "tone.wav"), 440, 10));
			// The first 36 bytes of a standard 44-byte PCM header are the RIFF and fmt chunks;
			// cutting there leaves no data chunk.
			File.WriteAllBytes(noData, header.Take(36).ToArray());
			Assert.AreNotEqual("", wav.Open(noData, WAVFile.WAVFileMode.READ));

			AudioHelper audio = new AudioHelper();
			Assert.IsFalse(audio.Init(text, false));
			// Assert.Throws requires exactly System.Exception here, not a subclass.
			Assert.Throws<Exception>(() => WAVFile.CopyAndConvert(text, Path.Combine(mDir, "out.wav"), 16, false, 1.0, null));
		}
	}
}
