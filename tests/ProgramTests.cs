/*
 * Drives MainWindow end to end. SetUp points XDG_CONFIG_HOME at a fresh folder and puts a stubs
 * folder first on PATH. A 20 ms GLib timer then hands whatever dialog holds the grab to mAnswer
 * and records each answered dialog's title in mDialogs. Tests reach the window's private widgets,
 * actions and state by reflection through Field, Click, Quit and the Library, Settings and
 * Connection properties. MakeLibrary seeds a saved library and the settings that MainWindow reads
 * in its constructor. Tests that need other answers assign mAnswer before the click that opens
 * those dialogs and restore AnswerAsAPerson afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Gtk;
using JamManClassicLib;
using JamManClassicLooperManager;
using NUnit.Framework;

namespace JamManClassicTests
{
	// Runs the program's main window under X as MainClass makes it, clicking its toolbar actions;
	// every dialog it opens is answered here as a person would answer it.
	[TestFixture]
	public class ProgramTests
	{
		/// <summary>
		/// Per-test root; the config folder, libraries, pedal folders and archives are all created
		/// under it.
		/// </summary>
		private string mDir;
		private string mOldConfig;
		private string mOldPath;
		/// <summary>
		/// Id of the GLib timeout, kept so TearDown can remove it.
		/// </summary>
		private uint mTimer;
		private MainWindow mWindow;
		/// <summary>
		/// Titles of answered dialogs in the order they were answered; Click and Quit clear it so
		/// assertions see only their own call's dialogs.
		/// </summary>
		private List<string> mDialogs = new List<string>();
		/// <summary>
		/// Chooses each dialog's response; returning null leaves the dialog open and it is asked
		/// again on the next tick.
		/// </summary>
		private Func<Gtk.Dialog, ResponseType?> mAnswer;

		/// <summary>
		/// Runs once for the fixture, since the window and dialogs need GTK initialised before any
		/// widget is made.
		/// </summary>
		[TestFixtureSetUp]
		public void StartGtk()
		{
			Application.Init();
		}

		[SetUp]
		public void SetUp()
		{
			mDir = TestFiles.NewFolder();
			mOldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			mOldPath = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(mDir, "config"));
			// Prepending the stubs folder to PATH means any program the window starts by name is
			// found there before the system's own.
			Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs")) + ":" + mOldPath);
			mDialogs.Clear();
			mAnswer = AnswerAsAPerson;
			// Modal dialogs run their own main loop, so this timer keeps firing while the window
			// waits on one; returning true keeps it repeating.
			mTimer = GLib.Timeout.Add(20, AnswerDialogs);
		}

		[TearDown]
		public void TearDown()
		{
			// Removing the timer first stops it from answering dialogs of a window being torn down
			// or of the next test.
			GLib.Source.Remove(mTimer);
			if (mWindow != null)
			{
				mWindow.Destroy();
				mWindow = null;
			}
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfig);
			Environment.SetEnvironmentVariable("PATH", mOldPath);
			Directory.Delete(mDir, true);
		}

		// The dialog that the program runs holds the grab, as a modal dialog does.
		private bool AnswerDialogs()
		{
			Gtk.Dialog dialog = Gtk.Grab.Current as Gtk.Dialog;
			if (dialog != null)
			{
				ResponseType? answer = mAnswer(dialog);
				// A null answer is not recorded, so a dialog that needs several ticks appears in
				// mDialogs once.
				if (answer.HasValue)
				{
					// The title is read before Respond, which may end the dialog.
					mDialogs.Add(dialog.Title);
					dialog.Respond(answer.Value);
				}
			}
			return true;
		}

		// OK to the About box, Yes to every question; a chooser gets mChosenFiles (the first one once selected), or mChosenFolder,
		// once it has loaded its folder (null: not yet, ask again).
		private string mChosenFolder;
		/// <summary>
		/// Either this or mChosenFolder is used; when set, the files win and the folder is ignored.
		/// </summary>
		private string[] mChosenFiles;

		private ResponseType? AnswerAsAPerson(Gtk.Dialog dialog)
		{
			FileChooserDialog chooser = dialog as FileChooserDialog;
			if (chooser != null)
			{
				// Folder choosers get a one-element array, so wanted[0] is the single target
				// either way.
				string[] wanted = mChosenFiles ?? new[] { mChosenFolder };
				// Selection takes effect asynchronously: the first tick selects and returns null,
				// and a later tick sees Filename match and accepts.
				if (chooser.Filename == wanted[0])
				{
					return ResponseType.Accept;
				}
				foreach (string file in wanted)
				{
					chooser.SelectFilename(file);
				}
				return null;
			}
			// The About box is answered Ok and every other dialog Yes.
			return dialog is JamManClassicLooperManager.AboutDialog ? ResponseType.Ok : ResponseType.Yes;
		}

		private static T Field<T>(object owner, string name)
		{
			// Looks up a private instance field on the object's runtime type; a misspelt name
			// makes GetField return null and GetValue throw.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		private void Click(string actionName)
		{
			mDialogs.Clear();
			// Activating the action runs the same handler a toolbar click does, including any
			// modal dialogs, before returning.
			Field<Gtk.Action>(mWindow, actionName).Activate();
		}

		// What closing the main window runs: true where the program goes on to quit.
		private bool Quit()
		{
			mDialogs.Clear();
			// Calls the window's private shutdown handler directly, so the window is not destroyed
			// by the test.
			return (bool)typeof(MainWindow).GetMethod("HandleShutDownApp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mWindow, null);
		}

		private JMCLibrary Library => Field<JMCLibrary>(mWindow, "mLibrary");
		private JMCSettings Settings => Field<JMCSettings>(mWindow, "mSettings");
		private JamManConnectInfo Connection => Field<JamManConnectInfo>(mWindow, "mJamManConnectionInfo");

		private string[] LibraryRowNames()
		{
			List<string> names = new List<string>();
			// Walks the tree's current model, so a filtered view yields only visible rows; column
			// 0 holds the JMCLibraryItem, and returning false continues the walk.
			Field<TreeView>(mWindow, "ctrlLibraryTree").Model.Foreach((model, path, iter) => { names.Add(((JMCLibraryItem)model.GetValue(iter, 0)).Name); return false; });
			return names.ToArray();
		}

		// A library with the given loops, set as the last library opened.
		private string MakeLibrary(params string[] loopNames)
		{
			string dir = Path.Combine(mDir, "Loops");
			Directory.CreateDirectory(dir);
			// True turns on conversion, so every imported file becomes 16-bit 44100 Hz mono, as
			// the detail label checks expect.
			JMCLibrary library = TestFiles.NewLibrary(dir, "My Loops", true);
			library.AddFilesToLibrary(loopNames.Select(n => TestFiles.WriteTone(Path.Combine(mDir, "in", n + ".wav"), 440, 4410)).ToArray(), TestFiles.NoStatus);
			// Saved so that the next MainWindow can reload it from disk.
			library.SaveLibrary(Path.Combine(dir, "JMCLibrary.xml"), true);
			JMCSettings settings = new JMCSettings();
			settings.LibraryPath = dir;
			settings.ConfirmSlotCopy = false;
			// Written to the test's config folder, which the window reads at construction to
			// reopen this library.
			settings.Save();
			return dir;
		}

		private void SelectLibraryRow(int row)
		{
			TreeView tree = Field<TreeView>(mWindow, "ctrlLibraryTree");
			// Setting the cursor on column 1 selects the row the way a click would, which the
			// window's selection-based actions read.
			tree.SetCursor(new TreePath(new[] { row }), tree.Columns[1], false);
		}

		[Test]
		public void StartReopensTheLastLibraryBehindTheAboutBox()
		{
			MakeLibrary("Groove", "Funk");

			mWindow = new MainWindow();

			// The About box is the only dialog at start, and the library loads behind it.
			CollectionAssert.AreEqual(new[] { "About" }, mDialogs);
			CollectionAssert.AreEqual(new[] { "Groove", "Funk" }, LibraryRowNames());
			Assert.AreEqual("My Loops", Field<Label>(mWindow, "ctrlLibraryNameLabel").Text);
			StringAssert.StartsWith("16 bit, 44100Hz Mono", Field<Label>(mWindow, "ctrlFileInfoDetailsLabel").Text);
			// Answering the About box with OK alone leaves AboutBoxDisplayed false, so it will
			// show again next start.
			Assert.IsFalse(Settings.AboutBoxDisplayed);
		}

		[Test]
		public void DonatingEndsTheAboutBoxAtStart()
		{
			mAnswer = dialog =>
			{
				// Clicking Donate runs the browser command, which sets AboutBoxDisplayed; the
				// version and build-date labels are checked on the same dialog.
				Field<Button>(dialog, "ctrlDonate").Click();
				StringAssert.StartsWith("1.0", Field<Label>(dialog, "ctrlSoftwareVersion").Text);
				Assert.AreEqual(DateTime.Now.Year, DateTime.Parse(Field<Label>(dialog, "ctrlSoftwareBuildDate").Text).Year);
				return ResponseType.Ok;
			};
			mWindow = new MainWindow();
			Assert.IsTrue(Settings.AboutBoxDisplayed, "the donation link reached the browser");
			// Nothing is pending, so the shutdown handler lets the program quit.
			Assert.IsTrue(Quit());

			mAnswer = AnswerAsAPerson;
			mDialogs.Clear();
			mWindow.Destroy();
			mWindow = new MainWindow();
			// With AboutBoxDisplayed saved, a new window opens without any dialog.
			CollectionAssert.IsEmpty(mDialogs);
		}

		[Test]
		public void CreateNewLibraryMakesItsFolderAndOpensIt()
		{
			mWindow = new MainWindow();
			mAnswer = dialog =>
			{
				// The About box still appears first and gets the default answer.
				if (!(dialog is CreateNewLibraryDialog))
				{
					return AnswerAsAPerson(dialog);
				}
				Field<Entry>(dialog, "ctrlLibraryName").Text = "Live Set";
				Field<Entry>(dialog, "ctrlLibraryAuthor").Text = "Sam";
				Field<FileChooserButton>(dialog, "ctrlLibraryLocation").SetCurrentFolder(mDir);
				// The target folder is the chosen location plus the library name.
				Assert.AreEqual(Path.Combine(mDir, "Live Set"), ((CreateNewLibraryDialog)dialog).TargetLibraryDirectory);
				return ResponseType.Yes;
			};
			Click("ctrlCreateNewLibrary");

			Assert.IsTrue(Library.IsLoaded);
			Assert.AreEqual("Live Set", Library.LibraryInfo.Name);
			Assert.IsTrue(Library.LibraryInfo.ConvertWAVToMono);
			Assert.AreEqual(Path.Combine(mDir, "Live Set"), Settings.LibraryPath);
			Assert.IsTrue(File.Exists(Path.Combine(mDir, "Live Set", "JMCLibrary.xml")));
			// Once a library is open the create action is disabled.
			Assert.IsFalse(Field<Gtk.Action>(mWindow, "ctrlCreateNewLibrary").Sensitive, "one library open at a time");
		}

		[Test]
		public void ImportedFilesJoinTheLibraryList()
		{
			MakeLibrary("Groove");
			mWindow = new MainWindow();
			// 0.1 seconds of 48000 Hz stereo, chosen in the file dialog and converted on import.
			mChosenFiles = new[] { TestFiles.WriteWav(Path.Combine(mDir, "in", "Stereo.wav"), 16, 2, 48000, 4800, (f, c) => 0.1) };

			Click("ctrlImportMultipleFiles");

			CollectionAssert.AreEqual(new[] { "Groove", "Stereo" }, LibraryRowNames());
			SelectLibraryRow(1);
			StringAssert.StartsWith("16 bit, 44100Hz Mono", Field<Label>(mWindow, "ctrlFileInfoDetailsLabel").Text);

			// a file manager drops its files as a uri list, each line ending in CR LF
			Clipboard clipboard = Clipboard.Get(Gdk.Atom.Intern("JAMMAN_TEST_DROP", false));
			// Spaces are sent as %20, and the row below shows the decoded name "Bass Line".
			clipboard.Text = "file://" + TestFiles.WriteTone(Path.Combine(mDir, "in", "Bass Line.wav"), 110, 4410).Replace(" ", "%20") + "\r\n";
			SelectionData dropped = clipboard.WaitForContents(Gdk.Atom.Intern("UTF8_STRING", false));
			typeof(MainWindow).GetMethod("OnLibraryTreeDragDataReceived", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(mWindow, new object[] { null, new DragDataReceivedArgs { Args = new object[] { null, 0, 0, dropped, 0u, 0u } } });
			CollectionAssert.AreEqual(new[] { "Groove", "Stereo", "Bass Line" }, LibraryRowNames());
		}

		[Test]
		public void PlayAndStopTheSelectedItem()
		{
			MakeLibrary("Groove");
			mWindow = new MainWindow();
			Click("ctrlPlayLibraryItem");
			CollectionAssert.IsEmpty(mDialogs, "no failure message");
			Assert.IsTrue(Field<Gtk.Action>(mWindow, "ctrlStopLibraryItem").Sensitive);
			// While playing, Play is disabled and Stop enabled; stopping enables Play again.
			Assert.IsFalse(Field<Gtk.Action>(mWindow, "ctrlPlayLibraryItem").Sensitive);
			Click("ctrlStopLibraryItem");
			Assert.IsTrue(Field<Gtk.Action>(mWindow, "ctrlPlayLibraryItem").Sensitive);
		}

		[Test]
		public void FilterShowsOnlyMatchingItemsUntilCleared()
		{
			MakeLibrary("Slow Groove", "Fast Funk", "Blues");
			mWindow = new MainWindow();

			Field<Entry>(mWindow, "ctrlFilterSearchLibrary").Text = "funk blues";
			// Each space-separated word is matched on its own and case is ignored: "funk" finds
			// Fast Funk and "blues" finds Blues, in library order.
			CollectionAssert.AreEqual(new[] { "Fast Funk", "Blues" }, LibraryRowNames());

			Click("ctrlFilterClearBtn");
			Assert.AreEqual(3, LibraryRowNames().Length);
		}

		[Test]
		public void ConnectEditSaveAndDisconnectAJamMan()
		{
			MakeLibrary("Groove");
			string jamMan = Path.Combine(mDir, "JAMMAN");
			TestFiles.WriteLoop(jamMan, 1, 440, "Loop", 22050);
			TestFiles.WriteLoop(jamMan, 2, 550, "Single", 30000);
			mWindow = new MainWindow();
			mChosenFolder = jamMan;

			Click("ctrlConnectToJamMan");
			// Connecting asks for the folder and then confirms the connection, answered Yes.
			CollectionAssert.AreEqual(new[] { "Select the JamMan Device or Folder.", "Connect to JamMan" }, mDialogs);
			Assert.AreEqual(jamMan, Connection.JamManFullPath);
			// The pedal has no sync file, so its loops are imported as items named after their
			// folders.
			CollectionAssert.AreEqual(new[] { "Groove", "LOOP01", "LOOP02" }, LibraryRowNames());
			Assert.AreEqual(99, Field<ListStore>(mWindow, "mJamManTreeStore").IterNChildren());

			mAnswer = dialog =>
			{
				Field<Entry>(dialog, "ctrlConnectionName").Text = "Stage Pedal";
				// The dialog's OK button is clicked to apply the name before the response closes
				// it.
				Field<Button>(dialog, "ctrlOkBtn").Click();
				return ResponseType.Ok;
			};
			Click("ctrlJamManConnectionProps");
			Assert.AreEqual("Stage Pedal", Field<Label>(mWindow, "ctrlConnectionInfoLabel").Text);
			mAnswer = AnswerAsAPerson;

			Click("ctrlMoveDownSlot"); // nothing selected: nothing moves
			TreeView slots = Field<TreeView>(mWindow, "ctrlLoopTree");
			slots.SetCursor(new TreePath(new[] { 1 }), slots.Columns[1], false);
			// Row 1 is slot 2 (tempo 30000); moving it up puts it at index 0, renumbered as slot
			// 1.
			Click("ctrlMoveUpSlot");
			Assert.AreEqual(30000, Connection.SlotFromIndex(0).LoopInfo.Tempo);
			Assert.AreEqual(1, Connection.SlotFromIndex(0).SlotNumber);
			Assert.IsTrue(Connection.IsModified);

			mAnswer = dialog => ResponseType.No;
			// A No to the pending-save question keeps the program running.
			Assert.IsFalse(Quit(), "unsaved slot changes: the person stays");
			CollectionAssert.AreEqual(new[] { "JamMan Modifications Pending Save" }, mDialogs);
			mAnswer = AnswerAsAPerson;

			Click("ctrlPrintJamManSlots");
			CollectionAssert.IsEmpty(mDialogs);
			Assert.IsTrue(File.Exists(Settings.JamManSetHtmlFullFileName));

			Click("ctrlSaveToJamMan");
			Assert.AreEqual("Confirm Save and Sync to JamMan?", mDialogs[0]);
			// The save ends with a question that, answered Yes, disconnects, so the window's
			// connection field becomes null.
			Assert.IsNull(Connection, "the save's last question closes the connection");
			// Slot 1 now holds the moved Single loop, and its LOOP.XML on the pedal says so.
			Assert.AreEqual("Single", new XmlDocument { InnerXml = File.ReadAllText(Path.Combine(jamMan, "LOOP01", "LOOP.XML")) }.SelectSingleNode("//LoopMode").InnerText);
			XmlDocument sync = new XmlDocument();
			sync.Load(Path.Combine(jamMan, "JMCSync.xml"));
			// The sync file records the save as in sync, along with the connection name set
			// earlier.
			Assert.AreEqual("True", sync.DocumentElement.GetAttribute("inSync"));
			Assert.AreEqual("Stage Pedal", sync.DocumentElement.GetAttribute("connectionName"));
		}

		private void Connect(string jamMan)
		{
			mChosenFolder = jamMan;
			Click("ctrlConnectToJamMan");
			// Guards the tests below against a connection that silently failed.
			Assert.IsNotNull(Connection, "connected to " + jamMan);
		}

		[Test]
		public void OptionsAreSavedOnOk()
		{
			string library = MakeLibrary("Groove");
			mWindow = new MainWindow();
			mAnswer = dialog =>
			{
				// Until the entry shows the saved library folder, the dialog is left open.
				if (Field<Entry>(dialog, "ctrlLibraryFolder").Text != library)
				{
					return null; // the folder button still loading
				}
				Field<CheckButton>(dialog, "ctrlDetectAndImportSlotChanges").Active = false;
				Field<Button>(dialog, "ctrlOKBtn").Click();
				return ResponseType.Ok;
			};
			Click("ctrlPreferences");

			JMCSettings saved = new JMCSettings();
			saved.Load();
			Assert.IsFalse(saved.DetectAndImportModifiedSlots);
			// OK saves the changed option without altering the library path.
			Assert.AreEqual(library, saved.LibraryPath);
		}

		[Test]
		public void CloseThenOpenAnExistingLibraryFolder()
		{
			string library = MakeLibrary("Groove");
			mWindow = new MainWindow();
			Field<Entry>(mWindow, "ctrlFilterSearchLibrary").Text = "x";
			// The filter is cleared before closing, so the empty list below is not due to
			// filtering.
			Click("ctrlFilterClearBtn");
			Click("ctrlCloseLibrary");
			Assert.IsFalse(Library.IsLoaded);
			CollectionAssert.IsEmpty(LibraryRowNames());

			mChosenFolder = mDir;
			Click("ctrlOpenExistingLibrary");
			// The folder has no JMCLibrary.xml, so opening it fails with this message and nothing
			// is loaded.
			Assert.AreEqual("Not a valid Library", mDialogs.Last(), "no JMCLibrary.xml there");
			Assert.IsFalse(Library.IsLoaded);

			mChosenFolder = library;
			Click("ctrlOpenExistingLibrary");
			CollectionAssert.AreEqual(new[] { "Groove" }, LibraryRowNames());
		}

		[Test]
		public void LibraryPropertiesRenameTheLibrary()
		{
			MakeLibrary("Groove");
			mWindow = new MainWindow();
			mAnswer = dialog =>
			{
				Field<Entry>(dialog, "ctrlLibraryName").Text = "Gig Loops";
				// Unticking convert and clicking OK writes the choice into the loaded library's
				// info.
				Field<CheckButton>(dialog, "ctrlConvertToMono").Active = false;
				Field<Button>(dialog, "ctrlOkBtn").Click();
				return ResponseType.Ok;
			};
			Click("ctrlLibraryProperties");

			Assert.AreEqual("Gig Loops", Field<Label>(mWindow, "ctrlLibraryNameLabel").Text);
			Assert.IsFalse(Library.LibraryInfo.ConvertWAVToMono);
		}

		[Test]
		public void RenamingAListRowRenamesItsItemEvenWhileFiltered()
		{
			MakeLibrary("Slow Groove", "Fast Funk");
			mWindow = new MainWindow();
			MethodInfo nameEdited = typeof(MainWindow).GetMethod("OnLibItemNameEdited", BindingFlags.NonPublic | BindingFlags.Instance);
			Field<Entry>(mWindow, "ctrlFilterSearchLibrary").Text = "funk";

			// Under the "funk" filter, row "0" is Fast Funk, so the edit goes to LibraryItems[1];
			// the row path is mapped through the filter to the real item.
			nameEdited.Invoke(mWindow, new object[] { null, new EditedArgs { Args = new object[] { "0", "Funky Intro" } } });
			Assert.AreEqual("Funky Intro", Library.LibraryItems[1].Name);
			// An empty name is replaced with "[NO NAME]".
			nameEdited.Invoke(mWindow, new object[] { null, new EditedArgs { Args = new object[] { "0", "" } } });
			Assert.AreEqual("[NO NAME]", Library.LibraryItems[1].Name);
			Assert.AreEqual("Slow Groove", Library.LibraryItems[0].Name);
		}

		[Test]
		public void MovingTheSelectedItemMovesItInListAndLibrary()
		{
			MakeLibrary("A", "B", "C");
			mWindow = new MainWindow();
			SelectLibraryRow(2);
			// Row 2 is C; up gives A,C,B and the selection stays on C, so the first down gives
			// A,B,C and the second, on the last row, moves nothing.
			Click("ctrlMoveLibaryItemUp");
			CollectionAssert.AreEqual(new[] { "A", "C", "B" }, LibraryRowNames());
			Click("ctrlMoveLibraryItemDown");
			Click("ctrlMoveLibraryItemDown");
			CollectionAssert.AreEqual(new[] { "A", "B", "C" }, LibraryRowNames());
			// The list and the library's own order stay the same.
			CollectionAssert.AreEqual(LibraryRowNames(), Library.LibraryItems.Select(i => i.Name).ToArray());
		}

		[Test]
		public void ArchiveCopiesUnderTheItemsNameWithoutOverwriting()
		{
			// The name contains a colon, which the archived file name drops.
			MakeLibrary("Intro: Take 1");
			mWindow = new MainWindow();
			string archive = Path.Combine(mDir, "archive");
			Directory.CreateDirectory(archive);
			mChosenFolder = archive;
			SelectLibraryRow(0);

			Click("ctrlArchiveSelectedLibraryItems");
			Click("ctrlArchiveSelectedLibraryItems");

			// The second archive does not overwrite the first; the new copy gets a 1 appended to
			// its name.
			CollectionAssert.AreEquivalent(new[] { "Intro Take 1.wav", "Intro Take 11.wav" }, Directory.GetFiles(archive).Select(Path.GetFileName));
			CollectionAssert.AreEqual(File.ReadAllBytes(Library.GetAudioFileFullPath(Library.LibraryItems[0].Id, true)), File.ReadAllBytes(Path.Combine(archive, "Intro Take 1.wav")));

			File.Delete(Library.GetAudioFileFullPath(Library.LibraryItems[0].Id, true));
			Click("ctrlArchiveSelectedLibraryItems");
			// With the library's WAV deleted, archiving reports a failure dialog.
			Assert.AreEqual("Archive/Copy Failed", mDialogs.Last(), "its WAV is gone from the library folder");
		}

		[Test]
		public void LibraryReportIsHandedToTheBrowser()
		{
			MakeLibrary("Groove");
			mWindow = new MainWindow();
			Click("ctrlPrintLibrary");
			CollectionAssert.IsEmpty(mDialogs, "no failure message");
			// The report is written to the settings' HTML path before the browser command runs.
			StringAssert.Contains("Groove", File.ReadAllText(Settings.JMCLibraryHtmlFullFileName));
		}

		[Test]
		public void DeletingItemsEmptiesTheirSlotsOnTheConnectedJamMan()
		{
			MakeLibrary("Groove");
			string jamMan = Path.Combine(mDir, "JAMMAN");
			TestFiles.WriteLoop(jamMan, 1, 440, "Loop", 22050);
			mWindow = new MainWindow();
			Connect(jamMan);
			// Row 1 is LOOP01, imported from the pedal when connecting.
			SelectLibraryRow(1);

			Click("ctrlDeleteLibraryItem");

			CollectionAssert.AreEqual(new[] { "Groove" }, LibraryRowNames());
			Assert.IsTrue(Connection.SlotFromIndex(0).IsEmpty);
			// Deleting marks the pedal out of sync in its sync file.
			StringAssert.Contains("inSync=\"False\"", File.ReadAllText(Path.Combine(jamMan, "JMCSync.xml")));
		}

		[Test]
		public void ClearingSlotsEmptiesTheSelectedOnesOrAll()
		{
			MakeLibrary("Groove");
			string jamMan = Path.Combine(mDir, "JAMMAN");
			TestFiles.WriteLoop(jamMan, 1, 440, "Loop", 22050);
			TestFiles.WriteLoop(jamMan, 2, 550, "Loop", 22050);
			mWindow = new MainWindow();
			Connect(jamMan);
			TreeView slots = Field<TreeView>(mWindow, "ctrlLoopTree");
			slots.SetCursor(new TreePath(new[] { 1 }), slots.Columns[1], false);

			// Only the selected slot 2 is emptied; slot 1 keeps its loop.
			Click("ctrlMakeSelectedSlotEmpty");
			Assert.IsFalse(Connection.SlotFromIndex(0).IsEmpty);
			Assert.IsTrue(Connection.SlotFromIndex(1).IsEmpty);
			Assert.IsTrue(Connection.IsModified);

			Click("ctrlSetAllSlotsEmpty");
			Assert.IsTrue(Connection.SlotFromIndex(0).IsEmpty);
			// Emptying all slots still leaves 99 rows, and the sync file no longer refers to
			// LOOP01.
			Assert.AreEqual(99, Field<ListStore>(mWindow, "mJamManTreeStore").IterNChildren());
			StringAssert.DoesNotContain("LOOP01", File.ReadAllText(Path.Combine(jamMan, "JMCSync.xml")));
		}

		[Test]
		public void DetailsWidgetWritesEditsIntoTheShownLoop()
		{
			// The details widget is used alone, with no main window behind it.
			LoopItemDetailsWidget widget = new LoopItemDetailsWidget();
			JamManSlotInfo slot = new JamManSlotInfo { SlotNumber = 4, IsEmpty = false, LibraryId = "x" };
			List<JamManSlotInfo> changed = new List<JamManSlotInfo>();
			widget.OnSlotDetailsChanged += changed.Add;

			widget.DisplaySlotSettings(slot);
			// The slot's tempo is shown as 120 BPM; setting 100 stores 44100 × 60 / 100 = 26460.
			Assert.AreEqual(120, Field<SpinButton>(widget, "ctrlTempo").Value, 0.001);
			Field<SpinButton>(widget, "ctrlTempo").Value = 100;
			// Index 1 of the stop-mode combo is Finish.
			Field<ComboBox>(widget, "ctrlStopMode").Active = 1;
			Assert.AreEqual(26460, slot.LoopInfo.Tempo);
			Assert.AreEqual(JamManStopMode.Finish, slot.LoopInfo.StopModeType);
			// Each edit raises OnSlotDetailsChanged once, passing the shown slot object itself.
			Assert.AreEqual(2, changed.Count);
			Assert.AreSame(slot, changed[0]);

			JMCLibraryItem item = new JMCLibraryItem { Name = "Groove" };
			// Showing a library item edits its LoopInfo directly, without raising the slot event.
			widget.DisplayForLibraryOnly(item, true);
			Field<SpinButton>(widget, "ctrlRhythm").Value = 7;
			Assert.AreEqual(7, item.LoopInfo.RhythmType);
			Assert.AreEqual(2, changed.Count, "a library item's edit is no slot change");

			widget.DisplaySlotSettings(null);
			// Showing a null slot hides the settings table.
			Assert.IsFalse(Field<Table>(widget, "table1").Visible);
		}
	}
}
