/*
 * Drives the main window of a loop librarian: a library of WAV loops on the left and the slots of
 * a connected looper device folder on the right. The constructor calls Build to create widgets and
 * actions, WireEvents to attach thin On* handlers that forward to Handle* methods, and SafeInit to
 * load settings, set up tree columns and open the last library. Shared state is the loaded library
 * (mLibrary), the device connection (mJamManConnectionInfo, null while nothing is connected), the
 * two list stores behind the trees, and the filter model with its mIsFilteringLibrary flag.
 * Library rows are dragged onto slots as a comma-separated id list, and saving writes a sync file
 * before copying loops to the device. Failures are reported through the modal MessagePopup and
 * Confirm dialogs rather than rethrown.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Gtk;
using Gdk;
using Mono.Unix;
using JamManClassicLooperManager;
using JamManClassicLib;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Environment = System.Environment;
using Process = System.Diagnostics.Process;

/// <summary>
/// Top-level window; all library and device operations run synchronously on the GTK thread, with
/// PercentDoneMessage pumping events so the UI repaints during long steps.
/// </summary>
public class MainWindow: Gtk.Window
{	
	/// <summary>
	/// The widget and action fields below are assigned in Build, so WireEvents and every handler
	/// depend on Build having run first, which the constructor guarantees by calling it first.
	/// </summary>
	private global::Gtk.UIManager UIManager;
	private global::Gtk.Action ctrlHelpAbout;
	private global::Gtk.Action ctrlCreateNewLibrary;
	private global::Gtk.Action ctrlOpenExistingLibrary;
	private global::Gtk.Action ctrlLibraryProperties;
	private global::Gtk.Action ctrlCloseLibrary;
	private global::Gtk.Action ctrlPreferences;
	private global::Gtk.Action ctrlPlayLibraryItem;
	private global::Gtk.Action ctrlStopLibraryItem;
	private global::Gtk.Action saveAction;
	private global::Gtk.Action ctrlSyncToJamMan;
	private global::Gtk.Action mediaStopAction1;
	private global::Gtk.Action ctrlConnectToJamMan;
	private global::Gtk.Action ctrlJamManConnectionProps;
	private global::Gtk.Action ctrlSaveToJamMan;
	private global::Gtk.Action ctrlCloseJamMan;
	private global::Gtk.Action ctrlMoveUpSlot;
	private global::Gtk.Action ctrlMoveDownSlot;
	private global::Gtk.Action ctrlMakeSelectedSlotEmpty;
	private global::Gtk.Action ctrlSetAllSlotsEmpty;
	private global::Gtk.Action ctrlPrintJamManSlots;
	private global::Gtk.Action ctrlMoveLibaryItemUp;
	private global::Gtk.Action ctrlMoveLibraryItemDown;
	private global::Gtk.Action ctrlDeleteLibraryItem;
	private global::Gtk.Action ctrlPrintLibrary;
	private global::Gtk.Action ctrlArchiveSelectedLibraryItems;
	private global::Gtk.Action ctrlFilterClearBtn;
	private global::Gtk.Action ctrlImportMultipleFiles;
	private global::Gtk.VBox mainVBox;
	private global::Gtk.HBox middleHBox;
	private global::Gtk.Table leftLibTable;
	private global::Gtk.Toolbar ctrlLibEditToolBar;
	private global::Gtk.Label ctrlLibraryNameLabel;
	private global::Gtk.Toolbar ctrlLibraryToolbar;
	private global::Gtk.ScrolledWindow GtkScrolledWindow;
	private global::Gtk.TreeView ctrlLibraryTree;
	private global::Gtk.Table rightSlotArea;
	private global::Gtk.Label ctrlConnectionInfoLabel;
	private global::Gtk.Toolbar ctrlJamManSlotToolbar;
	private global::Gtk.Toolbar ctrlJamManToolbar;
	private global::Gtk.ScrolledWindow GtkScrolledWindow1;
	private global::Gtk.TreeView ctrlLoopTree;
	private global::JamManClassicLooperManager.LoopItemDetailsWidget ctrlLoopitemDetailsWidget;
	private global::Gtk.Table lowerOptionsTable;
	private global::Gtk.Label ctrlFileInfoDetailsLabel;
	private global::Gtk.Entry ctrlFilterSearchLibrary;
	private global::Gtk.Toolbar ctrlFilterToolbar;
	private global::Gtk.Label ctrlLabelSpacer;
	private global::Gtk.Label ctrlFeedback;
	private global::Gtk.ProgressBar ctrlProgressBar;
	
	// Important to keep these named objects as member variables
	protected AudioHelper mLibraryAudioHelper = new AudioHelper();
	/// <summary>
	/// Settings object: SafeInit loads it, and it supplies the library path and file, the recent
	/// device location, the confirmation switch and the report file names used throughout.
	/// </summary>
	protected JMCSettings mSettings = new JMCSettings();
	protected JMCLibrary mLibrary = new JMCLibrary();
	/// <summary>
	/// Single-column store of library item objects; every library renderer and selection helper
	/// reads column 0 and casts it to JMCLibraryItem, so nothing else may be appended here.
	/// </summary>
	protected ListStore mLibraryTreeStore = new ListStore(typeof(JMCLibraryItem));
	/// <summary>
	/// Single-column store of slot objects for the loop tree, rebuilt from the connection by
	/// ReloadJamManSlots and cleared when the connection closes.
	/// </summary>
	protected ListStore mJamManTreeStore = new ListStore(typeof(JamManSlotInfo));
	/// <summary>
	/// Stays null until InitTreeViews creates it over mLibraryTreeStore, so RedisplayLibraryWithUI
	/// and HandleFilterLibraryTextChanged must not run before tree setup.
	/// </summary>
	protected TreeModelFilter mLibraryTreeFilter = null;
	/// <summary>
	/// Null means no device is connected; most slot handlers return early or warn on null, and
	/// shutdown only touches the sync file when this is set.
	/// </summary>
	protected JamManConnectInfo mJamManConnectionInfo = null;
	/// <summary>
	/// True while the filter entry holds text; tree paths then refer to the filter model, so edit
	/// handlers resolve rows through the filter and import, archive, delete and move actions refuse
	/// to run.
	/// </summary>
	protected bool mIsFilteringLibrary = false;

    /// <summary>
    /// Order matters: Build creates the widgets WireEvents subscribes to, and SafeInit loads
    /// settings before the about box checks the stored AboutBoxDisplayed flag.
    /// </summary>
    public MainWindow(): base (Gtk.WindowType.Toplevel)
    {
		Build ();
		WireEvents ();
		
		SafeInit();
		
		if( ! mSettings.AboutBoxDisplayed )
		{
			ShowAboutBox();
		}
	}
	
	/// <summary>
	/// Connects every toolbar action to its handler and sets up drag and drop: the library tree
	/// accepts dropped file lists and acts as a drag source for its selected rows, and the loop
	/// tree accepts those library rows.
	/// </summary>
	protected void WireEvents ()
	{
		DeleteEvent += new DeleteEventHandler (OnDeleteEvent);
		SizeRequested += new SizeRequestedHandler (OnSizeRequested);
		ctrlHelpAbout.Activated += new EventHandler (OnCtrlHelpAboutActivated);
		ctrlCreateNewLibrary.Activated += new EventHandler (OnCtrlCreateNewLibraryActivated);
		ctrlOpenExistingLibrary.Activated += new EventHandler (OnCtrlOpenExistingLibraryActivated);
		ctrlLibraryProperties.Activated += new EventHandler (OnCtrlLibraryPropertiesActivated);
		ctrlCloseLibrary.Activated += new EventHandler (OnCtrlCloseLibraryActivated);
		ctrlPreferences.Activated += new EventHandler (OnCtrlSettingsActivated);
		ctrlPlayLibraryItem.Activated += new EventHandler (OnPlayLibraryItemActivated);
		ctrlStopLibraryItem.Activated += new EventHandler (OnCtrlStopLibraryItemActivated);
		ctrlMoveLibaryItemUp.Activated += new EventHandler (OnMoveLibraryItemUp);
		ctrlMoveLibraryItemDown.Activated += new EventHandler (OnMoveLibraryItemDown);
		ctrlDeleteLibraryItem.Activated += new EventHandler (OnDeleteSelectedLibraryItem);
		ctrlArchiveSelectedLibraryItems.Activated += new EventHandler (OnArchiveSelectedLibraryItems);
		ctrlImportMultipleFiles.Activated += new EventHandler (OnImportMultipleFiles);
		ctrlPrintLibrary.Activated += new EventHandler (OnCtrlPrintLibraryActivated);
		ctrlConnectToJamMan.Activated += new EventHandler (OnJamManConnect);
		ctrlJamManConnectionProps.Activated += new EventHandler (OnCtrlJamManConnectionPropsActivated);
		ctrlSaveToJamMan.Activated += new EventHandler (OnCtrlSaveToJamManActivated);
		ctrlCloseJamMan.Activated += new EventHandler (OnCtrlCloseJamManConnectionActivated);
		ctrlMoveUpSlot.Activated += new EventHandler (OnCtrlMoveUpSlotActivated);
		ctrlMoveDownSlot.Activated += new EventHandler (OnCtrlMoveDownSlotActivated);
		ctrlMakeSelectedSlotEmpty.Activated += new EventHandler (OnCtrlClearSlotActivated);
		ctrlSetAllSlotsEmpty.Activated += new EventHandler (OnCtrlSetAllSlotsEmptyActivated);
		ctrlPrintJamManSlots.Activated += new EventHandler (OnCtrlPrintJamManSlotsActivated);
		ctrlFilterSearchLibrary.Changed += new EventHandler (OnFilterTextChanged);
		ctrlFilterClearBtn.Activated += new EventHandler (OnFilterClearPressEvent);
		
		// Both trees allow several selected rows; the single-item helpers further down use only
		// the first selected path.
		ctrlLibraryTree.Selection.Mode = Gtk.SelectionMode.Multiple;
		ctrlLoopTree.Selection.Mode = Gtk.SelectionMode.Multiple;
		
		// Targets for drops onto the library tree: offering both a text/plain and a STRING entry
		// lets file lists from outside the window arrive in either form and reach
		// HandleImportMultipleFilesOnDrag.
		List<Gtk.TargetEntry> targetEntryList = new System.Collections.Generic.List<TargetEntry>();
		TargetEntry libToJamManCopy = new TargetEntry();
		libToJamManCopy.Info = 4; // still unclear what this value is used for...
		libToJamManCopy.Target = "text/plain";
		targetEntryList.Add(libToJamManCopy);
		Gtk.TargetEntry tegAutoDetect = new TargetEntry();
		tegAutoDetect.Info = 1;
		tegAutoDetect.Target = "STRING";
		targetEntryList.Add(tegAutoDetect);
		// Define DragDest and SourceDrag
		ctrlLibraryTree.EnableModelDragDest(targetEntryList.ToArray(), Gdk.DragAction.Copy);
		Gtk.TargetList dragTargetList = new TargetList(targetEntryList.ToArray());
		Gtk.Drag.DestSetTargetList(ctrlLibraryTree, dragTargetList);
		ctrlLibraryTree.DragDataReceived += OnLibraryTreeDragDataReceived;
		
		// define the library as a source for drag and copy to loop
		List<Gtk.TargetEntry> sourceEntryList = new System.Collections.Generic.List<TargetEntry>();
		TargetEntry libDrag = new TargetEntry();
		libDrag.Info = 2; // still unclear what this value is used for...
		libDrag.Target = "text/plain";
		sourceEntryList.Add(libDrag);
		Gtk.TargetList sourceDragTargetList = new TargetList(sourceEntryList.ToArray());
		// Drags start with the primary mouse button and are offered as copies; the payload is
		// produced by OnLibraryTreeDragDataGet.
		Gtk.Drag.SourceSet(ctrlLibraryTree, Gdk.ModifierType.Button1Mask, sourceEntryList.ToArray(), Gdk.DragAction.Copy);
		ctrlLibraryTree.DragDataGet += OnLibraryTreeDragDataGet;
		
		// define the loop tree as a destination for drag and drop from library
		ctrlLoopTree.EnableModelDragDest(sourceEntryList.ToArray(), Gdk.DragAction.Copy);
		Gtk.Drag.DestSetTargetList(ctrlLoopTree, sourceDragTargetList);
		ctrlLoopTree.DragDataReceived += OnLoopTreeDragDataReceived;
		
		// handle the jamman slot info changed
		ctrlLoopitemDetailsWidget.OnSlotDetailsChanged += OnSelectedSlotDetailsChanged;
	}

	/// <summary>
	/// Builds the drag payload as a fixed prefix followed by comma-joined item ids; for selected
	/// ids a and b the text becomes the prefix plus "a,b". With no device connected it returns
	/// without setting any data, so a drop onto the slots has nothing to act on.
	/// </summary>
	private void OnLibraryTreeDragDataGet(object o, Gtk.DragDataGetArgs args)
	{
		if( mJamManConnectionInfo == null )
		{
			return;
		}
		JMCLibraryItem[] selectedItems = GetSelectedLibraryItems();
		if( selectedItems == null || selectedItems.Length == 0 )
		{
			// An empty selection sends empty text, which the loop tree handler rejects because the
			// prefix is missing.
			args.SelectionData.Text = string.Empty;
			return;
		}
		// The ids are comma-separated and the receiver splits on commas, so an id containing a
		// comma would be broken into two.
		string libraryIdList = "";
		foreach( JMCLibraryItem libItem in selectedItems )
		{
			if( libraryIdList.Length > 0 )
			{
				// add a delimiter if this is not the first entry
				libraryIdList += ",";
			}
			libraryIdList += libItem.Id;
		}
		// HandleLoopTreeDragDataReceived looks for exactly this prefix and strips it, so the two
		// strings must stay identical.
		args.SelectionData.Text = "DROPACTION-COPY-LIB-ITEMS-FROM-DELIMITED-LIST::" + libraryIdList;
	}
	
	/// <summary>
	/// Setting the text raises the entry's Changed event, which runs HandleFilterLibraryTextChanged
	/// and switches the tree back to the unfiltered store.
	/// </summary>
	private void OnFilterClearPressEvent(object sender, EventArgs e)
	{
		ctrlFilterSearchLibrary.Text = "";
	}

	/// <summary>
	/// Drops onto the library tree are treated as file lists to import, whatever target they
	/// arrived with.
	/// </summary>
	private void OnLibraryTreeDragDataReceived(object o, Gtk.DragDataReceivedArgs args)
	{
		HandleImportMultipleFilesOnDrag(args);
		
	}
	
	private void OnLoopTreeDragDataReceived(object o, Gtk.DragDataReceivedArgs args)
	{
		HandleLoopTreeDragDataReceived (args);
	}

    /// <summary>
    /// Attached to CursorChanged in InitTreeViews rather than in WireEvents, so it fires both for
    /// user clicks and for SetCursor calls made by code.
    /// </summary>
    private void OnLibraryTreeSelectionChanged(object sender, EventArgs e)
    {
		HandleLibrarySelectionChanged(sender);
    }
	
	private void OnLoopTreeSelectionChanged(object sender, EventArgs e)
	{
		HandleLoopSelectionChanged(sender);
	}

	protected void OnCtrlCreateNewLibraryActivated (object sender, EventArgs e)
	{
		HandleCreateNewLibraryRequest();
	}

	protected void OnSettingsActionActivated (object sender, System.EventArgs e)
	{
		ShowSettings();
	}

	protected void OnCtrlSettingsActivated (object sender, EventArgs e)
	{
		ShowSettings();
	}

	protected void OnPlayLibraryItemActivated (object sender, EventArgs e)
	{
		HandlePlayLibraryItemRequest();
	}

	protected void OnCtrlStopLibraryItemActivated (object sender, EventArgs e)
	{
		HandleStopLibraryItemRequest();
	}
	
	protected void OnDeleteSelectedLibraryItem (object sender, EventArgs e)
	{
		HandleDeleteLibraryItemRequest();
	}

	protected void OnMoveLibraryItemUp (object sender, EventArgs e)
	{
		HandleMoveLibraryItemUp();
	}

	protected void OnMoveLibraryItemDown (object sender, EventArgs e)
	{
		HandleMoveLibraryItemDown();
	}
	
	protected void OnJamManConnect (object sender, EventArgs e)
	{
		HandleJamManConnectRequest();
	}

	protected void OnCtrlCloseLibraryActivated (object sender, EventArgs e)
	{
		HandleCloseLibraryRequest();
	}
	
	protected void OnCtrlCloseJamManConnectionActivated (object sender, EventArgs e)
	{
		HandleCloseJamManConnectionRequest();			
	}

	protected void OnCtrlOpenExistingLibraryActivated (object sender, EventArgs e)
	{
		HandleOpenExistingLibraryRequest();
	}

	protected void OnCtrlClearSlotActivated (object sender, EventArgs e)
	{
		HandleClearSelectedJamManSlotRequest();
	}

	protected void OnCtrlMoveUpSlotActivated (object sender, EventArgs e)
	{
		HandleMoveJamManSlotUp();
	}

	protected void OnCtrlMoveDownSlotActivated (object sender, EventArgs e)
	{
		HandleMoveJamManSlotDown();
	}

	protected void OnCtrlSaveToJamManActivated (object sender, EventArgs e)
	{
		HandleSaveAllToJamManDevice();
	}

	protected void OnCtrlSetAllSlotsEmptyActivated (object sender, EventArgs e)
	{
		HandleSetAllJamManSlotsEmpty();
	}
	
	protected void OnImportMultipleFiles(object sender, EventArgs e)
	{
		HandleImportMultipleFiles();
	}

	protected void OnArchiveSelectedLibraryItems (object sender, EventArgs e)
	{
		HandleArchiveSelectedLibraryItems();
	}

	protected void OnCtrlPrintLibraryActivated (object sender, EventArgs e)
	{
		HandlePrintLibraryReport();
	}
	
	protected void OnCtrlPrintJamManSlotsActivated (object sender, EventArgs e)
	{
		HandlePrintJamManReport();
	}
	
	protected void OnCtrlHelpAboutActivated (object sender, EventArgs e)
	{
		ShowAboutBox();
	}
	
	protected void OnCtrlLibraryPropertiesActivated (object sender, EventArgs e)
	{
		HandleShowLibraryProperties();
	}
	
	protected void OnCtrlJamManConnectionPropsActivated (object sender, EventArgs e)
	{
		HandleShowConnectionOptions();
	}

	protected void OnFilterTextChanged (object sender, EventArgs e)
	{
		HandleFilterLibraryTextChanged();
	}

	/// <summary>
	/// RetVal is true on both paths so GTK does not destroy the window by itself; when
	/// HandleShutDownApp allows it, Application.Quit ends the main loop, otherwise the window
	/// simply stays open.
	/// </summary>
	protected void OnDeleteEvent (object o, Gtk.DeleteEventArgs args)
	{
		if( HandleShutDownApp() )
		{
			Application.Quit ();
			args.RetVal = true;
		}
		else
		{
			args.RetVal = true;
		}
	}
	
	/// <summary>
	/// Splits the window width between the two trees on every size request: at the default width of
	/// 873, integer division gives 436, so each tree requests 376 pixels.
	/// </summary>
	protected void OnSizeRequested (object o, Gtk.SizeRequestedArgs args)
	{
		int width = 0;
		int height = 0;
		GetSize(out width, out height);
		int halfWidth = width / 2;
		
		ctrlLibraryTree.WidthRequest = halfWidth - 60;
		ctrlLoopTree.WidthRequest = halfWidth - 60;
	}

    /// <summary>
    /// Builds the whole window: one action group holding the toolbar actions, four toolbars defined
    /// by UI XML strings, and a vertical box containing the library and slot tables side by side,
    /// the details widget, a lower row with file info and filter, the status label and the progress
    /// bar.
    /// </summary>
    protected virtual void Build () 
    {
    // Stetic's initialization must run before icons are loaded through Stetic.IconLoader further
    // down.
    Stetic.Gui.Initialize (this);
    // Widget MainWindow
    this.UIManager = new global::Gtk.UIManager ();
    // Every action name added to this group must match an action attribute in the UI XML strings
    // below, otherwise UIManager cannot resolve the tool item.
    global::Gtk.ActionGroup w1 = new global::Gtk.ActionGroup ("MainWindowCoreFunctions");
    this.ctrlHelpAbout = new global::Gtk.Action ("ctrlHelpAbout", global::Mono.Unix.Catalog.GetString ("About"), global::Mono.Unix.Catalog.GetString ("About Box"), "gtk-dialog-info");
    this.ctrlHelpAbout.ShortLabel = global::Mono.Unix.Catalog.GetString ("About");
    w1.Add (this.ctrlHelpAbout, null);
    this.ctrlCreateNewLibrary = new global::Gtk.Action ("ctrlCreateNewLibrary", null, global::Mono.Unix.Catalog.GetString ("Create new library."), "gtk-new");
    w1.Add (this.ctrlCreateNewLibrary, null);
    this.ctrlOpenExistingLibrary = new global::Gtk.Action ("ctrlOpenExistingLibrary", null, global::Mono.Unix.Catalog.GetString ("Open existing library."), "gtk-open");
    w1.Add (this.ctrlOpenExistingLibrary, null);
    this.ctrlLibraryProperties = new global::Gtk.Action ("ctrlLibraryProperties", null, global::Mono.Unix.Catalog.GetString ("Edit library properties."), "gtk-properties");
    w1.Add (this.ctrlLibraryProperties, null);
    this.ctrlCloseLibrary = new global::Gtk.Action ("ctrlCloseLibrary", global::Mono.Unix.Catalog.GetString ("Close"), global::Mono.Unix.Catalog.GetString ("Close current library."), "gtk-no");
    this.ctrlCloseLibrary.ShortLabel = global::Mono.Unix.Catalog.GetString ("Close");
    w1.Add (this.ctrlCloseLibrary, null);
    this.ctrlPreferences = new global::Gtk.Action ("ctrlPreferences", global::Mono.Unix.Catalog.GetString ("Options"), global::Mono.Unix.Catalog.GetString ("Edit application preferences."), "gtk-preferences");
    this.ctrlPreferences.ShortLabel = global::Mono.Unix.Catalog.GetString ("Options");
    w1.Add (this.ctrlPreferences, null);
    this.ctrlPlayLibraryItem = new global::Gtk.Action ("ctrlPlayLibraryItem", null, global::Mono.Unix.Catalog.GetString ("Play selected library item."), "gtk-media-play");
    w1.Add (this.ctrlPlayLibraryItem, null);
    this.ctrlStopLibraryItem = new global::Gtk.Action ("ctrlStopLibraryItem", null, global::Mono.Unix.Catalog.GetString ("Stop selected library item."), "gtk-media-stop");
    w1.Add (this.ctrlStopLibraryItem, null);
    this.saveAction = new global::Gtk.Action ("saveAction", null, null, "gtk-save");
    w1.Add (this.saveAction, null);
    this.ctrlSyncToJamMan = new global::Gtk.Action ("ctrlSyncToJamMan", global::Mono.Unix.Catalog.GetString ("Sync"), global::Mono.Unix.Catalog.GetString ("Sync selected library item to selected JamMan slot."), "gtk-go-forward");
    this.ctrlSyncToJamMan.ShortLabel = global::Mono.Unix.Catalog.GetString ("Sync");
    w1.Add (this.ctrlSyncToJamMan, null);
    this.mediaStopAction1 = new global::Gtk.Action ("mediaStopAction1", null, null, "gtk-media-stop");
    w1.Add (this.mediaStopAction1, null);
    this.ctrlConnectToJamMan = new global::Gtk.Action ("ctrlConnectToJamMan", null, global::Mono.Unix.Catalog.GetString ("Connect to JamMan device folder."), "gtk-connect");
    w1.Add (this.ctrlConnectToJamMan, null);
    this.ctrlJamManConnectionProps = new global::Gtk.Action ("ctrlJamManConnectionProps", null, global::Mono.Unix.Catalog.GetString ("Edit JamMan connection properties."), "gtk-properties");
    w1.Add (this.ctrlJamManConnectionProps, null);
    this.ctrlSaveToJamMan = new global::Gtk.Action ("ctrlSaveToJamMan", null, global::Mono.Unix.Catalog.GetString ("Save all loops and settings to JamMan."), "gtk-save");
    w1.Add (this.ctrlSaveToJamMan, null);
    this.ctrlCloseJamMan = new global::Gtk.Action ("ctrlCloseJamMan", null, global::Mono.Unix.Catalog.GetString ("Disconnect JamMan device."), "gtk-disconnect");
    w1.Add (this.ctrlCloseJamMan, null);
    this.ctrlMoveUpSlot = new global::Gtk.Action ("ctrlMoveUpSlot", null, global::Mono.Unix.Catalog.GetString ("Move selected slot up."), "gtk-go-up");
    w1.Add (this.ctrlMoveUpSlot, null);
    this.ctrlMoveDownSlot = new global::Gtk.Action ("ctrlMoveDownSlot", null, global::Mono.Unix.Catalog.GetString ("Move selected slot down."), "gtk-go-down");
    w1.Add (this.ctrlMoveDownSlot, null);
    this.ctrlMakeSelectedSlotEmpty = new global::Gtk.Action ("ctrlMakeSelectedSlotEmpty", null, global::Mono.Unix.Catalog.GetString ("Make selected slot(s) empty."), "gtk-clear");
    w1.Add (this.ctrlMakeSelectedSlotEmpty, null);
    this.ctrlSetAllSlotsEmpty = new global::Gtk.Action ("ctrlSetAllSlotsEmpty", null, global::Mono.Unix.Catalog.GetString ("Make all slots empty."), "gtk-justify-fill");
    w1.Add (this.ctrlSetAllSlotsEmpty, null);
    this.ctrlPrintJamManSlots = new global::Gtk.Action ("ctrlPrintJamManSlots", null, global::Mono.Unix.Catalog.GetString ("Print slot listing to an HTML report."), "gtk-print-preview");
    w1.Add (this.ctrlPrintJamManSlots, null);
    this.ctrlMoveLibaryItemUp = new global::Gtk.Action ("ctrlMoveLibaryItemUp", null, global::Mono.Unix.Catalog.GetString ("Move selected library item up."), "gtk-go-up");
    w1.Add (this.ctrlMoveLibaryItemUp, null);
    this.ctrlMoveLibraryItemDown = new global::Gtk.Action ("ctrlMoveLibraryItemDown", null, global::Mono.Unix.Catalog.GetString ("Move selected library item down."), "gtk-go-down");
    w1.Add (this.ctrlMoveLibraryItemDown, null);
    this.ctrlDeleteLibraryItem = new global::Gtk.Action ("ctrlDeleteLibraryItem", null, global::Mono.Unix.Catalog.GetString ("Remove selected item from library."), "gtk-cut");
    w1.Add (this.ctrlDeleteLibraryItem, null);
    this.ctrlPrintLibrary = new global::Gtk.Action ("ctrlPrintLibrary", null, global::Mono.Unix.Catalog.GetString ("Print library details to an HTML report."), "gtk-print-preview");
    w1.Add (this.ctrlPrintLibrary, null);
    this.ctrlArchiveSelectedLibraryItems = new global::Gtk.Action ("ctrlArchiveSelectedLibraryItems", null, global::Mono.Unix.Catalog.GetString ("Copy selected library items to an archive folder."), "gtk-index");
    w1.Add (this.ctrlArchiveSelectedLibraryItems, null);
    this.ctrlFilterClearBtn = new global::Gtk.Action ("ctrlFilterClearBtn", null, global::Mono.Unix.Catalog.GetString ("Clear search filter."), "gtk-clear");
    w1.Add (this.ctrlFilterClearBtn, null);
    this.ctrlImportMultipleFiles = new global::Gtk.Action ("ctrlImportMultipleFiles", null, null, "gtk-add");
    w1.Add (this.ctrlImportMultipleFiles, null);
    // The group has to be inserted before AddUiFromString is called so the toolbar items can find
    // their actions by name.
    this.UIManager.InsertActionGroup (w1, 0);
    this.AddAccelGroup (this.UIManager.AccelGroup);
    this.Name = "MainWindow";
    this.Title = global::Mono.Unix.Catalog.GetString ("JamMan \"Classic\" Looper Manager");
    this.Icon = Stetic.IconLoader.LoadIcon (this, "gtk-properties", global::Gtk.IconSize.Menu);
    // The window position and the orientation, style, icon-size and attach settings below are set
    // by casting integer values to the GTK enum types.
    this.WindowPosition = ((global::Gtk.WindowPosition)(3));
    this.AllowShrink = true;
    // Container child MainWindow.Gtk.Container+ContainerChild
    this.mainVBox = new global::Gtk.VBox ();
    this.mainVBox.Name = "mainVBox";
    this.mainVBox.Spacing = 6;
    // Container child mainVBox.Gtk.Box+BoxChild
    this.middleHBox = new global::Gtk.HBox ();
    this.middleHBox.Name = "middleHBox";
    this.middleHBox.Spacing = 6;
    // Container child middleHBox.Gtk.Box+BoxChild
    this.leftLibTable = new global::Gtk.Table (((uint)(3)), ((uint)(2)), false);
    this.leftLibTable.Name = "leftLibTable";
    this.leftLibTable.RowSpacing = ((uint)(6));
    this.leftLibTable.ColumnSpacing = ((uint)(6));
    // Container child leftLibTable.Gtk.Table+TableChild
    this.UIManager.AddUiFromString ("<ui><toolbar name='ctrlLibEditToolBar'><toolitem name='ctrlImportMultipleF" +
            "iles' action='ctrlImportMultipleFiles'/><toolitem name='ctrlMoveLibaryItemUp' " +
            "action='ctrlMoveLibaryItemUp'/><toolitem name='ctrlMoveLibraryItemDown' action=" +
            "'ctrlMoveLibraryItemDown'/><toolitem name='ctrlDeleteLibraryItem' action='ctrlDel" +
            "eteLibraryItem'/><toolitem name='ctrlArchiveSelectedLibraryItems' action='ctrlAr" +
            "chiveSelectedLibraryItems'/><toolitem name='ctrlPrintLibrary' action='ctrlPrintL" +
            "ibrary'/></toolbar></ui>");
    this.ctrlLibEditToolBar = ((global::Gtk.Toolbar)(this.UIManager.GetWidget ("/ctrlLibEditToolBar")));
    this.ctrlLibEditToolBar.WidthRequest = 50;
    this.ctrlLibEditToolBar.Name = "ctrlLibEditToolBar";
    this.ctrlLibEditToolBar.Orientation = ((global::Gtk.Orientation)(1));
    this.ctrlLibEditToolBar.ShowArrow = false;
    this.ctrlLibEditToolBar.ToolbarStyle = ((global::Gtk.ToolbarStyle)(0));
    this.ctrlLibEditToolBar.IconSize = ((global::Gtk.IconSize)(4));
    this.leftLibTable.Add (this.ctrlLibEditToolBar);
    // Each TableChild's attach values place the widget in a cell; unset attach values keep their
    // defaults of column 0 to 1 and row 0 to 1.
    global::Gtk.Table.TableChild w4 = ((global::Gtk.Table.TableChild)(this.leftLibTable [this.ctrlLibEditToolBar]));
    w4.TopAttach = ((uint)(2));
    w4.BottomAttach = ((uint)(3));
    w4.XOptions = ((global::Gtk.AttachOptions)(4));
    // Container child leftLibTable.Gtk.Table+TableChild
    this.ctrlLibraryNameLabel = new global::Gtk.Label ();
    this.ctrlLibraryNameLabel.TooltipMarkup = "The library name.";
    this.ctrlLibraryNameLabel.Name = "ctrlLibraryNameLabel";
    this.ctrlLibraryNameLabel.Xalign = 0F;
    this.ctrlLibraryNameLabel.LabelProp = global::Mono.Unix.Catalog.GetString ("[No Library Open]");
    this.ctrlLibraryNameLabel.SingleLineMode = true;
    this.leftLibTable.Add (this.ctrlLibraryNameLabel);
    global::Gtk.Table.TableChild w5 = ((global::Gtk.Table.TableChild)(this.leftLibTable [this.ctrlLibraryNameLabel]));
    w5.LeftAttach = ((uint)(1));
    w5.RightAttach = ((uint)(2));
    w5.XOptions = ((global::Gtk.AttachOptions)(4));
    w5.YOptions = ((global::Gtk.AttachOptions)(0));
    // Container child leftLibTable.Gtk.Table+TableChild
    this.UIManager.AddUiFromString ("<ui><toolbar name='ctrlLibraryToolbar'><toolitem name='ctrlHelpAbout' action=" +
            "'ctrlHelpAbout'/><toolitem name='ctrlPreferences' action='ctrlPreferences'/><sep" +
            "arator/><toolitem name='ctrlCreateNewLibrary' action='ctrlCreateNewLibrary'/><to" +
            "olitem name='ctrlOpenExistingLibrary' action='ctrlOpenExistingLibrary'/><toolite" +
            "m name='ctrlLibraryProperties' action='ctrlLibraryProperties'/><toolitem name='" +
            "ctrlCloseLibrary' action='ctrlCloseLibrary'/><separator/><toolitem name='ctrlPlay" +
            "LibraryItem' action='ctrlPlayLibraryItem'/><toolitem name='ctrlStopLibraryItem' a" +
            "ction='ctrlStopLibraryItem'/></toolbar></ui>");
    this.ctrlLibraryToolbar = ((global::Gtk.Toolbar)(this.UIManager.GetWidget ("/ctrlLibraryToolbar")));
    this.ctrlLibraryToolbar.Name = "ctrlLibraryToolbar";
    this.ctrlLibraryToolbar.ShowArrow = false;
    this.ctrlLibraryToolbar.ToolbarStyle = ((global::Gtk.ToolbarStyle)(0));
    this.ctrlLibraryToolbar.IconSize = ((global::Gtk.IconSize)(3));
    this.leftLibTable.Add (this.ctrlLibraryToolbar);
    global::Gtk.Table.TableChild w6 = ((global::Gtk.Table.TableChild)(this.leftLibTable [this.ctrlLibraryToolbar]));
    w6.TopAttach = ((uint)(1));
    w6.BottomAttach = ((uint)(2));
    w6.LeftAttach = ((uint)(1));
    w6.RightAttach = ((uint)(2));
    w6.XOptions = ((global::Gtk.AttachOptions)(4));
    w6.YOptions = ((global::Gtk.AttachOptions)(4));
    // Container child leftLibTable.Gtk.Table+TableChild
    this.GtkScrolledWindow = new global::Gtk.ScrolledWindow ();
    this.GtkScrolledWindow.Name = "GtkScrolledWindow";
    this.GtkScrolledWindow.ShadowType = ((global::Gtk.ShadowType)(1));
    // Container child GtkScrolledWindow.Gtk.Container+ContainerChild
    this.ctrlLibraryTree = new global::Gtk.TreeView ();
    // This initial width request is replaced by OnSizeRequested once the window is sized.
    this.ctrlLibraryTree.WidthRequest = 350;
    this.ctrlLibraryTree.CanFocus = true;
    this.ctrlLibraryTree.Name = "ctrlLibraryTree";
    this.GtkScrolledWindow.Add (this.ctrlLibraryTree);
    this.leftLibTable.Add (this.GtkScrolledWindow);
    global::Gtk.Table.TableChild w8 = ((global::Gtk.Table.TableChild)(this.leftLibTable [this.GtkScrolledWindow]));
    w8.TopAttach = ((uint)(2));
    w8.BottomAttach = ((uint)(3));
    w8.LeftAttach = ((uint)(1));
    w8.RightAttach = ((uint)(2));
    w8.XOptions = ((global::Gtk.AttachOptions)(4));
    this.middleHBox.Add (this.leftLibTable);
    global::Gtk.Box.BoxChild w9 = ((global::Gtk.Box.BoxChild)(this.middleHBox [this.leftLibTable]));
    w9.Position = 0;
    // Container child middleHBox.Gtk.Box+BoxChild
    this.rightSlotArea = new global::Gtk.Table (((uint)(3)), ((uint)(2)), false);
    this.rightSlotArea.Name = "rightSlotArea";
    this.rightSlotArea.RowSpacing = ((uint)(6));
    this.rightSlotArea.ColumnSpacing = ((uint)(6));
    // Container child rightSlotArea.Gtk.Table+TableChild
    this.ctrlConnectionInfoLabel = new global::Gtk.Label ();
    this.ctrlConnectionInfoLabel.TooltipMarkup = "The JamMan location.";
    this.ctrlConnectionInfoLabel.Name = "ctrlConnectionInfoLabel";
    this.ctrlConnectionInfoLabel.Xalign = 0F;
    this.ctrlConnectionInfoLabel.LabelProp = global::Mono.Unix.Catalog.GetString ("[No JamMan Connection]");
    this.ctrlConnectionInfoLabel.SingleLineMode = true;
    this.rightSlotArea.Add (this.ctrlConnectionInfoLabel);
    global::Gtk.Table.TableChild w10 = ((global::Gtk.Table.TableChild)(this.rightSlotArea [this.ctrlConnectionInfoLabel]));
    w10.XOptions = ((global::Gtk.AttachOptions)(4));
    w10.YOptions = ((global::Gtk.AttachOptions)(0));
    // Container child rightSlotArea.Gtk.Table+TableChild
    this.UIManager.AddUiFromString ("<ui><toolbar name='ctrlJamManSlotToolbar'><toolitem name='ctrlMoveUpSlot' acti" +
            "on='ctrlMoveUpSlot'/><toolitem name='ctrlMoveDownSlot' action='ctrlMoveDownSlot'" +
            "/><toolitem name='ctrlMakeSelectedSlotEmpty' action='ctrlMakeSelectedSlotEmpty'/" +
            "><toolitem name='ctrlSetAllSlotsEmpty' action='ctrlSetAllSlotsEmpty'/><toolitem " +
            "name='ctrlPrintJamManSlots' action='ctrlPrintJamManSlots'/></toolbar></ui>");
    this.ctrlJamManSlotToolbar = ((global::Gtk.Toolbar)(this.UIManager.GetWidget ("/ctrlJamManSlotToolbar")));
    this.ctrlJamManSlotToolbar.WidthRequest = 50;
    this.ctrlJamManSlotToolbar.Name = "ctrlJamManSlotToolbar";
    this.ctrlJamManSlotToolbar.Orientation = ((global::Gtk.Orientation)(1));
    this.ctrlJamManSlotToolbar.ShowArrow = false;
    this.ctrlJamManSlotToolbar.ToolbarStyle = ((global::Gtk.ToolbarStyle)(0));
    this.ctrlJamManSlotToolbar.IconSize = ((global::Gtk.IconSize)(4));
    this.rightSlotArea.Add (this.ctrlJamManSlotToolbar);
    global::Gtk.Table.TableChild w11 = ((global::Gtk.Table.TableChild)(this.rightSlotArea [this.ctrlJamManSlotToolbar]));
    w11.TopAttach = ((uint)(2));
    w11.BottomAttach = ((uint)(3));
    w11.LeftAttach = ((uint)(1));
    w11.RightAttach = ((uint)(2));
    w11.XOptions = ((global::Gtk.AttachOptions)(0));
    // Container child rightSlotArea.Gtk.Table+TableChild
    this.UIManager.AddUiFromString ("<ui><toolbar name='ctrlJamManToolbar'><toolitem name='ctrlConnectToJamMan' " +
            "action='ctrlConnectToJamMan'/><toolitem name='ctrlJamManConnectionProps' action" +
            "='ctrlJamManConnectionProps'/><toolitem name='ctrlSaveToJamMan' action='ctrlSave" +
            "ToJamMan'/><toolitem name='ctrlCloseJamMan' action='ctrlCloseJamMan'/></toolbar>" +
            "</ui>");
    this.ctrlJamManToolbar = ((global::Gtk.Toolbar)(this.UIManager.GetWidget ("/ctrlJamManToolbar")));
    this.ctrlJamManToolbar.Name = "ctrlJamManToolbar";
    this.ctrlJamManToolbar.ShowArrow = false;
    this.ctrlJamManToolbar.ToolbarStyle = ((global::Gtk.ToolbarStyle)(0));
    this.ctrlJamManToolbar.IconSize = ((global::Gtk.IconSize)(3));
    this.rightSlotArea.Add (this.ctrlJamManToolbar);
    global::Gtk.Table.TableChild w12 = ((global::Gtk.Table.TableChild)(this.rightSlotArea [this.ctrlJamManToolbar]));
    w12.TopAttach = ((uint)(1));
    w12.BottomAttach = ((uint)(2));
    w12.XOptions = ((global::Gtk.AttachOptions)(4));
    w12.YOptions = ((global::Gtk.AttachOptions)(0));
    // Container child rightSlotArea.Gtk.Table+TableChild
    this.GtkScrolledWindow1 = new global::Gtk.ScrolledWindow ();
    this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
    this.GtkScrolledWindow1.ShadowType = ((global::Gtk.ShadowType)(1));
    // Container child GtkScrolledWindow1.Gtk.Container+ContainerChild
    this.ctrlLoopTree = new global::Gtk.TreeView ();
    this.ctrlLoopTree.WidthRequest = 350;
    this.ctrlLoopTree.CanFocus = true;
    this.ctrlLoopTree.Name = "ctrlLoopTree";
    this.GtkScrolledWindow1.Add (this.ctrlLoopTree);
    this.rightSlotArea.Add (this.GtkScrolledWindow1);
    global::Gtk.Table.TableChild w14 = ((global::Gtk.Table.TableChild)(this.rightSlotArea [this.GtkScrolledWindow1]));
    w14.TopAttach = ((uint)(2));
    w14.BottomAttach = ((uint)(3));
    w14.XOptions = ((global::Gtk.AttachOptions)(4));
    w14.YOptions = ((global::Gtk.AttachOptions)(4));
    this.middleHBox.Add (this.rightSlotArea);
    global::Gtk.Box.BoxChild w15 = ((global::Gtk.Box.BoxChild)(this.middleHBox [this.rightSlotArea]));
    w15.Position = 1;
    this.mainVBox.Add (this.middleHBox);
    global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.mainVBox [this.middleHBox]));
    w16.Position = 0;
    // Container child mainVBox.Gtk.Box+BoxChild
    this.ctrlLoopitemDetailsWidget = new global::JamManClassicLooperManager.LoopItemDetailsWidget ();
    this.ctrlLoopitemDetailsWidget.Events = ((global::Gdk.EventMask)(256));
    this.ctrlLoopitemDetailsWidget.Name = "ctrlLoopitemDetailsWidget";
    this.mainVBox.Add (this.ctrlLoopitemDetailsWidget);
    global::Gtk.Box.BoxChild w17 = ((global::Gtk.Box.BoxChild)(this.mainVBox [this.ctrlLoopitemDetailsWidget]));
    w17.Position = 1;
    w17.Expand = false;
    w17.Fill = false;
    // Container child mainVBox.Gtk.Box+BoxChild
    this.lowerOptionsTable = new global::Gtk.Table (((uint)(1)), ((uint)(4)), false);
    this.lowerOptionsTable.Name = "lowerOptionsTable";
    this.lowerOptionsTable.RowSpacing = ((uint)(6));
    this.lowerOptionsTable.ColumnSpacing = ((uint)(6));
    // Container child lowerOptionsTable.Gtk.Table+TableChild
    this.ctrlFileInfoDetailsLabel = new global::Gtk.Label ();
    this.ctrlFileInfoDetailsLabel.WidthRequest = 222;
    this.ctrlFileInfoDetailsLabel.Name = "ctrlFileInfoDetailsLabel";
    this.ctrlFileInfoDetailsLabel.Xalign = 0F;
    this.ctrlFileInfoDetailsLabel.Selectable = true;
    this.lowerOptionsTable.Add (this.ctrlFileInfoDetailsLabel);
    global::Gtk.Table.TableChild w18 = ((global::Gtk.Table.TableChild)(this.lowerOptionsTable [this.ctrlFileInfoDetailsLabel]));
    w18.LeftAttach = ((uint)(1));
    w18.RightAttach = ((uint)(2));
    w18.XOptions = ((global::Gtk.AttachOptions)(4));
    w18.YOptions = ((global::Gtk.AttachOptions)(4));
    // Container child lowerOptionsTable.Gtk.Table+TableChild
    this.ctrlFilterSearchLibrary = new global::Gtk.Entry ();
    this.ctrlFilterSearchLibrary.TooltipMarkup = "Enter search filters for the library.";
    this.ctrlFilterSearchLibrary.WidthRequest = 160;
    this.ctrlFilterSearchLibrary.CanFocus = true;
    this.ctrlFilterSearchLibrary.Name = "ctrlFilterSearchLibrary";
    this.ctrlFilterSearchLibrary.IsEditable = true;
    this.ctrlFilterSearchLibrary.InvisibleChar = '•';
    this.lowerOptionsTable.Add (this.ctrlFilterSearchLibrary);
    global::Gtk.Table.TableChild w19 = ((global::Gtk.Table.TableChild)(this.lowerOptionsTable [this.ctrlFilterSearchLibrary]));
    w19.LeftAttach = ((uint)(2));
    w19.RightAttach = ((uint)(3));
    w19.XOptions = ((global::Gtk.AttachOptions)(0));
    w19.YOptions = ((global::Gtk.AttachOptions)(4));
    // Container child lowerOptionsTable.Gtk.Table+TableChild
    this.UIManager.AddUiFromString ("<ui><toolbar name='ctrlFilterToolbar'><toolitem name='ctrlFilterClearBtn' ac" +
            "tion='ctrlFilterClearBtn'/></toolbar></ui>");
    this.ctrlFilterToolbar = ((global::Gtk.Toolbar)(this.UIManager.GetWidget ("/ctrlFilterToolbar")));
    this.ctrlFilterToolbar.Name = "ctrlFilterToolbar";
    this.ctrlFilterToolbar.ShowArrow = false;
    this.ctrlFilterToolbar.ToolbarStyle = ((global::Gtk.ToolbarStyle)(0));
    this.ctrlFilterToolbar.IconSize = ((global::Gtk.IconSize)(4));
    this.lowerOptionsTable.Add (this.ctrlFilterToolbar);
    global::Gtk.Table.TableChild w20 = ((global::Gtk.Table.TableChild)(this.lowerOptionsTable [this.ctrlFilterToolbar]));
    w20.LeftAttach = ((uint)(3));
    w20.RightAttach = ((uint)(4));
    w20.XOptions = ((global::Gtk.AttachOptions)(0));
    w20.YOptions = ((global::Gtk.AttachOptions)(4));
    // Container child lowerOptionsTable.Gtk.Table+TableChild
    this.ctrlLabelSpacer = new global::Gtk.Label ();
    this.ctrlLabelSpacer.WidthRequest = 55;
    this.ctrlLabelSpacer.Name = "ctrlLabelSpacer";
    this.lowerOptionsTable.Add (this.ctrlLabelSpacer);
    global::Gtk.Table.TableChild w21 = ((global::Gtk.Table.TableChild)(this.lowerOptionsTable [this.ctrlLabelSpacer]));
    w21.XOptions = ((global::Gtk.AttachOptions)(4));
    w21.YOptions = ((global::Gtk.AttachOptions)(4));
    this.mainVBox.Add (this.lowerOptionsTable);
    global::Gtk.Box.BoxChild w22 = ((global::Gtk.Box.BoxChild)(this.mainVBox [this.lowerOptionsTable]));
    w22.Position = 2;
    w22.Expand = false;
    w22.Fill = false;
    // Container child mainVBox.Gtk.Box+BoxChild
    this.ctrlFeedback = new global::Gtk.Label ();
    this.ctrlFeedback.Name = "ctrlFeedback";
    this.ctrlFeedback.Xalign = 0F;
    this.ctrlFeedback.LabelProp = global::Mono.Unix.Catalog.GetString ("Ready.");
    this.ctrlFeedback.Selectable = true;
    this.ctrlFeedback.SingleLineMode = true;
    this.mainVBox.Add (this.ctrlFeedback);
    global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(this.mainVBox [this.ctrlFeedback]));
    w23.Position = 3;
    w23.Expand = false;
    // Container child mainVBox.Gtk.Box+BoxChild
    this.ctrlProgressBar = new global::Gtk.ProgressBar ();
    this.ctrlProgressBar.Name = "ctrlProgressBar";
    this.ctrlProgressBar.Text = "";
    this.mainVBox.Add (this.ctrlProgressBar);
    global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(this.mainVBox [this.ctrlProgressBar]));
    w24.Position = 4;
    w24.Expand = false;
    w24.Fill = false;
    this.Add (this.mainVBox);
    // The child tree is shown before the window itself so that all widgets are visible at the
    // first paint.
    if ((this.Child != null)) {
      this.Child.ShowAll ();
    }
    // Default size 873 by 600; OnSizeRequested derives the tree widths from the current size.
    this.DefaultWidth = 873;
    this.DefaultHeight = 600;
    this.Show ();
  }
  
	/// <summary>
	/// The flag that suppresses the about box at startup is set only when the dialog returns Ok and
	/// its donate button was clicked; any other answer leaves it false, so the box appears again
	/// next start. The flag is only changed in mSettings here and is not saved by this method.
	/// </summary>
	protected void ShowAboutBox()
	{
		JamManClassicLooperManager.AboutDialog dlg = new JamManClassicLooperManager.AboutDialog();
		int response = dlg.Run();
		// Read before Destroy because the dialog object is finished after that call.
		bool donateClicked = dlg.DonateClicked;
		dlg.Destroy();

		if( response == (int)ResponseType.Ok && donateClicked )
		{
			mSettings.AboutBoxDisplayed = true;
		}
		
		// we don't care about other answers, because we don't want to break the user's heart...I mean, damn.
	}
	
	/// <summary>
	/// Runs startup steps in order, recording a short stage description before each one; if a step
	/// throws, the later steps are skipped and the popup title shows the stage that failed, for
	/// example "Initializing trees.".
	/// </summary>
	protected void SafeInit()
	{
		string whatHappened = "";
		
		try
		{
			whatHappened = "Loading settings.";
			mSettings.Load();
			
			whatHappened = "Initializing trees.";
			InitTreeViews();
			
			whatHappened = "Reloading library.";
			ReloadLibrary();
		}
		catch( Exception exc )
		{
			MessagePopup(exc.Message, whatHappened, true);
		}
	}
	
	/// <summary>
	/// Returns false only when the device has unsaved slot changes and the user declines to exit.
	/// Otherwise it records the device path as the recent location, saves settings and the library,
	/// and writes the sync file when the connection is not in sync; a failed sync write only shows
	/// a warning and shutdown still proceeds.
	/// </summary>
	protected bool HandleShutDownApp()
	{
		bool jamManHasNotBeenSaved = false;
		if( mJamManConnectionInfo != null )
		{
			// Stored before mSettings.Save below so the next connect dialog opens at this device
			// folder.
			mSettings.RecentJamManDeviceLocation = mJamManConnectionInfo.JamManFullPath;
			if( mJamManConnectionInfo.IsModified )
			{
				jamManHasNotBeenSaved = true;
			}
		}

		bool doQuit = true;
		if( jamManHasNotBeenSaved )
		{
			doQuit = Confirm(
				"Your recent JamMan slot changes are currently not saved to the device.  " +
				"Your settings will be preserved, however, if you take the JamMan device " +
				"on the road now it will not be completely in sync with your current settings.  Continue exiting?",
				"JamMan Modifications Pending Save");
		}
		
		if( ! doQuit )
		{
			return false; // cancel the shutdown
		}

		mSettings.Save();
		
		mLibrary.SaveLibrary(mSettings.LibraryFile, true);
		
		string whyItFailed;
		// The sync file is written only when a device is connected and its InSync flag is false.
		if( mJamManConnectionInfo != null && ! mJamManConnectionInfo.InSync )
		{
			// save modified status
			if( ! mLibrary.SaveJamManSyncFile(mJamManConnectionInfo, out whyItFailed) )
			{
				MessagePopup("CRITICAL ERROR: failed to save JMCSync.xml. Details: " + whyItFailed, "Critial Warning", true);
			}
		}
		
		return true; // want to shutdown
	}
	
	/// <summary>
	/// Takes the first selected slot, moves the library tree cursor onto the library item the slot
	/// refers to, and then shows the slot's settings in the details widget. Moving the library
	/// cursor raises CursorChanged, which runs HandleLibrarySelectionChanged and loads that item's
	/// audio.
	/// </summary>
	protected void HandleLoopSelectionChanged(object sender)
	{
		TreeModel model;
		TreeIter iter;
		TreePath path;
		
		JamManSlotInfo slotInfo = null;
		JMCLibraryItem libItem = null;
		
		try
		{		
			if( GetSelectedSingleSlotInfoTreeIter( out iter, out path, out model ) )
			{
				slotInfo = (JamManSlotInfo)(model.GetValue(iter, 0));
				libItem = mLibrary.FindItem(slotInfo.LibraryId);
				if( libItem != null )
				{
					// find and select the item from the library
					ctrlLibraryTree.Model.Foreach(SelectLibraryItemFromSelectedLoopItem);
				}
				
				// set the details for the loop to the slot info
				if( slotInfo != null )
				{
					ctrlLoopitemDetailsWidget.DisplaySlotSettings( slotInfo );
				}
				else if( libItem != null )
				{
					// tell the widget to show the library settings
					ctrlLoopitemDetailsWidget.DisplayForLibraryOnly( libItem, true );
				}
				else
				{
					ctrlLoopitemDetailsWidget.DisplayEmptySettings();
				}
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleLoopSelectionChanged threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Formats the loaded WAV's bit depth, sample rate, channel text and size in megabytes into the
	/// file-info label; a FileSizeKB of 1536 divides by 1024 to show "1.50MB". Null input shows "No
	/// Selected File", and any exception while reading the helper shows a fallback text instead of
	/// a popup.
	/// </summary>
	protected void ShowSelectedWAVDetails( AudioHelper audioHelper )
	{
		try
		{
			if( audioHelper == null )
			{
				ctrlFileInfoDetailsLabel.Text = "No Selected File";
				return;
			}
			float fileSizeMb = audioHelper.FileSizeKB / 1024f;
			string wavFileInfo = string.Format(
				"{0} bit, {1}Hz {2}, {3:0.00}MB",
				audioHelper.BitsPerSample,
				audioHelper.SampleRate,
				audioHelper.ChannelsAsString,
				fileSizeMb);
			ctrlFileInfoDetailsLabel.Text = wavFileInfo;
		}
		catch
		{
			ctrlFileInfoDetailsLabel.Text = "Exception: Unknown File Details";
		}
	}
	
	/// <summary>
	/// Keeps play and stop mutually exclusive: while playing only Stop is sensitive, otherwise only
	/// Play is.
	/// </summary>
	protected void ShowPlaybackState( bool isPlaying )
	{
		ctrlPlayLibraryItem.Sensitive = ! isPlaying;
		ctrlStopLibraryItem.Sensitive = isPlaying;
	}

	/// <summary>
	/// For the first selected library row it stops the previous audio, loads the item's WAV into
	/// the shared audio helper and shows its format, then chooses what the details widget shows:
	/// with a device and a selected slot holding the same id, the slot settings; with a different
	/// id, the library view with false; with no device, the library view with true. With a device
	/// but no selected slot the widget is left unchanged.
	/// </summary>
	protected void HandleLibrarySelectionChanged(object sender)
	{
		bool wasAudioHelperInitialized = false;
		
		try
		{
			JMCLibraryItem libraryItem = GetSelectedSingleLibraryItem();
			if( libraryItem == null )
			{
				ShowSelectedWAVDetails( null );
				return;
			}
			// get the possibly updated WAV file
			mLibraryAudioHelper.DeInit();
			ShowPlaybackState(false);
			// An empty path means the item has no audio file, which is shown the same way as an
			// empty slot.
			string wavFullPath = mLibrary.GetAudioFileFullPath(libraryItem.Id, true);
			if( ! string.IsNullOrEmpty(wavFullPath) )
			{
				if( mLibraryAudioHelper.Init(wavFullPath, true) )
				{
					ShowSelectedWAVDetails( mLibraryAudioHelper );
					wasAudioHelperInitialized = true;
				}
				else
				{
					ShowSelectedWAVDetails( null );
				}
			}
			else
			{
				ShowSelectedWAVDetails( null ); // show empty slot info
			}
			
			// now try to match the slot on the JamMan for details
			if( mJamManConnectionInfo != null )
			{
				JamManSlotInfo slotInfo = GetSelectedSingleSlotInfo();
				if( slotInfo != null )
				{
					// for very important details that need to be sync'd later, display this as library-only because
					// we don't want to complicate the model with slot vs. library settings separation (too messy for this app).
					if( slotInfo.LibraryId != libraryItem.Id )
					{
						ctrlLoopitemDetailsWidget.DisplayForLibraryOnly(libraryItem, false);
					}
					else
					{
						// the items on the loop are identical - show the selected slot
						ctrlLoopitemDetailsWidget.DisplaySlotSettings( slotInfo );
					}
				}
			}
			else // no jamman so show the library info
			{
				ctrlLoopitemDetailsWidget.DisplayForLibraryOnly( libraryItem, true );
			}
			
			// When loading failed the helper is released again, so IsLoadedAndReady is false and
			// HandlePlayLibraryItemRequest re-initializes it before playing.
			if( ! wasAudioHelperInitialized )
			{
				// kill any junk that may remain
				mLibraryAudioHelper.DeInit();
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleLibrarySelectionChanged threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Returns the first selected row of the loop tree; with several rows selected the others are
	/// ignored. The out values are only meaningful when it returns true, and the path is relative
	/// to the tree's current model.
	/// </summary>
	protected bool GetSelectedSingleLoopTreeIter(out TreeIter iter, out TreePath path, out TreeModel model)
	{
		iter = TreeIter.Zero;
		path = null;
		model = null;
		
		TreeSelection selection = this.ctrlLoopTree.Selection;
		if( selection == null )
		{
			return false;
		}
		
		TreePath[] paths = selection.GetSelectedRows(out model);
		if( paths == null || paths.Length == 0 )
		{
			return false;
		}
		path = paths[0];
		
		return model.GetIter(out iter, path);
	}
	
	/// <summary>
	/// Same as the loop version but for the library tree; while filtering, the model is the filter,
	/// so the path holds filter positions rather than store positions, which is why the move
	/// handlers refuse to run then.
	/// </summary>
	protected bool GetSelectedSingleLibraryTreeIter(out TreeIter iter, out TreePath path, out TreeModel model)
	{
		iter = TreeIter.Zero;
		path = null;
		model = null;
		
		TreeSelection selection = this.ctrlLibraryTree.Selection;
		if( selection == null )
		{
			return false;
		}
		
		TreePath[] paths = selection.GetSelectedRows(out model);
		if( paths == null || paths.Length == 0 )
		{
			return false;
		}
		path = paths[0];
		
		return model.GetIter(out iter, path);
	}	
	
	/// <summary>
	/// Identical in behaviour to GetSelectedSingleLoopTreeIter; both read the loop tree's
	/// selection.
	/// </summary>
	protected bool GetSelectedSingleSlotInfoTreeIter(out TreeIter iter, out TreePath path, out TreeModel model)
	{
		iter = TreeIter.Zero;
		path = null;
		model = null;
		
		TreeSelection selection = this.ctrlLoopTree.Selection;
		if( selection == null )
		{
			return false;
		}
		
		TreePath[] paths = selection.GetSelectedRows(out model);
		if( paths == null || paths.Length == 0 )
		{
			return false;
		}
		path = paths[0];
		
		return model.GetIter(out iter, path);
	}	

	/// <summary>
	/// Collects every selected slot object in selection order; returns null, never an empty array,
	/// when nothing is selected or no row resolves, so callers test for both null and zero length.
	/// </summary>
	protected JamManSlotInfo[] GetSelectedSlotItems()
	{
		TreeSelection selection = this.ctrlLoopTree.Selection;
		if( selection == null )
		{
			return null;
		}
		TreeModel model;
		TreePath[] selectedPaths = this.ctrlLoopTree.Selection.GetSelectedRows(out model);
		if( selectedPaths == null )
		{
			return null;
		}
		
		List<JamManSlotInfo> jamManSlotInfoList = new System.Collections.Generic.List<JamManSlotInfo>();
		foreach( TreePath path in selectedPaths )
		{
			TreeIter iter;
			if( model.GetIter(out iter, path) )
			{
				jamManSlotInfoList.Add((JamManSlotInfo)model.GetValue(iter, 0));
			}
		}
		if( jamManSlotInfoList.Count == 0 )
		{
			return null;
		}
		return jamManSlotInfoList.ToArray();
	}
	
	/// <summary>
	/// Collects all selected library items from whichever model the tree currently shows, so while
	/// filtering it returns the visible selected items; null when nothing resolves.
	/// </summary>
	protected JMCLibraryItem[] GetSelectedLibraryItems()
	{
		TreeSelection selection = this.ctrlLibraryTree.Selection;
		if( selection == null )
		{
			return null;
		}
		TreeModel model;
		TreePath[] selectedPaths = this.ctrlLibraryTree.Selection.GetSelectedRows(out model);
		if( selectedPaths == null )
		{
			return null;
		}
		
		List<JMCLibraryItem> libraryItemList = new System.Collections.Generic.List<JMCLibraryItem>();
		foreach( TreePath path in selectedPaths )
		{
			TreeIter iter;
			if( model.GetIter(out iter, path) )
			{
				libraryItemList.Add((JMCLibraryItem)model.GetValue(iter, 0));
			}
		}
		if( libraryItemList.Count == 0 )
		{
			return null;
		}
		return libraryItemList.ToArray();
	}
	
	/// <summary>
	/// Resolves the first selected library row to its item object, or null when nothing is
	/// selected.
	/// </summary>
	protected JMCLibraryItem GetSelectedSingleLibraryItem()
	{
		TreeIter iter;
		TreePath path;
		TreeModel model;

		if( GetSelectedSingleLibraryTreeIter( out iter, out path, out model ) )
		{
			if( model.GetIter(out iter, path) )
			{
				return (JMCLibraryItem)model.GetValue(iter, 0);
			}
		}
		return null;
	}	
	
	protected JamManSlotInfo GetSelectedSingleSlotInfo()
	{
		TreePath path;
		TreeModel model;
		TreeIter iter;

		if( GetSelectedSingleSlotInfoTreeIter( out iter, out path, out model ) )
		{
			if( model.GetIter(out iter, path) )
			{
				return (JamManSlotInfo)model.GetValue(iter, 0);
			}
		}
		return null;
	}	
	
	/// <summary>
	/// Stamps the current time on the library item a slot refers to after its details were edited;
	/// it does nothing when the slot is null, has no library id, no library is loaded, or the id is
	/// not in the library.
	/// </summary>
	protected void OnSelectedSlotDetailsChanged(JamManSlotInfo slotInfo)
	{
		if( slotInfo == null || string.IsNullOrEmpty( slotInfo.LibraryId ) || ! mLibrary.IsLoaded )
		{
			return;
		}
		JMCLibraryItem libItem = mLibrary.FindItem( slotInfo.LibraryId );
		if( libItem == null )
		{
			return;
		}
		libItem.TimeStamp = DateTime.Now;
		//---because the library item is a reference, this probably is syncing correctly with the library
	}
	
	/// <summary>
	/// Foreach callback: for each library row it compares the row's item id with the currently
	/// selected slot's library id and, on a match, moves the cursor there. Returning true ends the
	/// walk, which also happens when no slot is selected or an exception is caught; false continues
	/// to the next row.
	/// </summary>
	protected bool SelectLibraryItemFromSelectedLoopItem(TreeModel libraryModel, TreePath libraryPath, TreeIter libraryIter)
	{
		JMCLibraryItem libItem;
		JamManSlotInfo slotInfo;
		
		try
		{
			slotInfo = GetSelectedSingleSlotInfo();
			if( slotInfo == null )
			{
				return true; // stop searching
			}
			libItem = (JMCLibraryItem)libraryModel.GetValue(libraryIter, 0);
			if( libItem != null && slotInfo.LibraryId == libItem.Id )
			{
				TreePath path = libraryModel.GetPath(libraryIter);
				// Columns[1] is the Action column because the hidden Id column is at index 0, so
				// the column order built in InitTreeViews must not change.
				ctrlLibraryTree.SetCursor(path, ctrlLibraryTree.Columns[1], false); //--zero based column, here (id=0 [hidden], action=1, name=2, desc=3,  )
				return true;
			}
		}
		catch
		{
			MessagePopup("BETA WARNING: SelectLibraryItemFromSelectedLoopItem threw an exception.  Some data elements may not be in sync.", "Exception Handled", true);
			return true;
		}
		return false; // keep searching
	}
	
	/// <summary>
	/// Cell data functions like this one run for each visible row whenever the tree draws, reading
	/// the object stored in column 0 rather than separate text columns.
	/// </summary>
	private void RenderLoopLibId(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		JamManSlotInfo slotInfo = (JamManSlotInfo)model.GetValue(iter, 0);
		(cell as CellRendererText).Text = slotInfo.LibraryId;
	}
	
	private void RenderLoopSlotNum(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		JamManSlotInfo slotInfo = (JamManSlotInfo)model.GetValue(iter, 0);
		(cell as CellRendererText).Text = slotInfo.SlotNumber.ToString();
	}
	
	/// <summary>
	/// Looks the name up in the library on every draw, so renaming a library item changes the name
	/// shown on every slot using it; slots whose id is not found, including empty ones, show
	/// "[EMPTY]".
	/// </summary>
	private void RenderLoopName(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		JamManSlotInfo slotInfo = (JamManSlotInfo)model.GetValue(iter, 0);
		JMCLibraryItem libItem = mLibrary.FindItem(slotInfo.LibraryId);
		if( libItem != null )
		{
			(cell as CellRendererText).Text = libItem.Name;
		}
		else
		{
			(cell as CellRendererText).Text = "[EMPTY]";
		}
	}

	private void RenderLibItemId(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		JMCLibraryItem libItem = (JMCLibraryItem)model.GetValue(iter, 0);
		(cell as CellRendererText).Text = libItem.Id;
	}
	
	/// <summary>
	/// Every library row shows the same stock Execute icon in the Action column.
	/// </summary>
	private void RenderLibActionIcon(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		(cell as CellRendererPixbuf).StockId = Gtk.Stock.Execute;
	}
	
	private void RenderLibItemName(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		JMCLibraryItem libItem = (JMCLibraryItem)model.GetValue(iter, 0);
		(cell as CellRendererText).Text = libItem.Name;
	}
	
	private void RenderLibItemDesc(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
	{
		JMCLibraryItem libItem = (JMCLibraryItem)model.GetValue(iter, 0);
		(cell as CellRendererText).Text = libItem.Desc;
	}
	
	/// <summary>
	/// The edited path comes from whichever model the tree shows, so while filtering it must be
	/// resolved through the filter to reach the right item. A name edited to an empty string is
	/// stored as "[NO NAME]".
	/// </summary>
	private void OnLibItemNameEdited(object o, EditedArgs args)
	{
		TreeIter iter;
		JMCLibraryItem libItem;
		
		if( mIsFilteringLibrary )
		{
			mLibraryTreeFilter.GetIter(out iter, new TreePath(args.Path));
			libItem = (JMCLibraryItem)mLibraryTreeFilter.GetValue(iter, 0);
		}
		else
		{
			mLibraryTreeStore.GetIter(out iter, new TreePath(args.Path));
			libItem = (JMCLibraryItem)mLibraryTreeStore.GetValue(iter, 0);
		}
		libItem.Name = args.NewText;
		if( libItem.Name.Length == 0 )
		{
			libItem.Name = "[NO NAME]";
		}
		ctrlLoopTree.Show(); // refresh loop tree as well in case name was used on JamMan'd slot
	}
	
	/// <summary>
	/// Resolves the row the same way as the name editor; unlike the name, an empty description is
	/// kept as empty.
	/// </summary>
	private void OnLibItemDescEdited(object o, EditedArgs args)
	{
		TreeIter iter;
		JMCLibraryItem libItem;
		
		if( mIsFilteringLibrary )
		{
			mLibraryTreeFilter.GetIter(out iter, new TreePath(args.Path));
			libItem = (JMCLibraryItem)mLibraryTreeFilter.GetValue(iter, 0);
		}
		else
		{
			mLibraryTreeStore.GetIter(out iter, new TreePath(args.Path));
			libItem = (JMCLibraryItem)mLibraryTreeStore.GetValue(iter, 0);
		}
		libItem.Desc = args.NewText;
	}
	/// <summary>
	/// Creates the columns for both trees, each drawn by a cell data function from the object in
	/// store column 0, creates the library filter over the store and attaches the CursorChanged
	/// selection handlers. Runs once from SafeInit; running it again would append a second set of
	/// columns.
	/// </summary>
	protected void InitTreeViews()
	{
		// ---library tree columns---
        TreeViewColumn columnId = new Gtk.TreeViewColumn { Title = "Id" };
		columnId.Visible = false;
        CellRendererText rndrLibId = new CellRendererText();
        columnId.PackStart(rndrLibId, true);		
		
		TreeViewColumn columnAction = new Gtk.TreeViewColumn { Resizable = false, Title = "Action" };
        CellRendererPixbuf rndrLibAction = new CellRendererPixbuf();
		// Fixed cell widths: 25 for the icon, 300 for the name and 100 for the description.
		rndrLibAction.Width = 25;
        columnAction.PackStart(rndrLibAction, true);

		TreeViewColumn columnName = new Gtk.TreeViewColumn { Resizable = true, Title = "Name" };
        CellRendererText rndrLibName = new CellRendererText();
		rndrLibName.Width = 300;
        rndrLibName.Editable = true;
		rndrLibName.Edited += new EditedHandler(OnLibItemNameEdited);
        columnName.PackStart(rndrLibName, true);
		
        TreeViewColumn columnDescription = new Gtk.TreeViewColumn { Title = "Description", Resizable = true };
        CellRendererText rndrLibDescription = new CellRendererText();
		rndrLibDescription.Width = 100;
        rndrLibDescription.Editable = true;
		rndrLibDescription.Edited += new EditedHandler(OnLibItemDescEdited);
        columnDescription.PackStart(rndrLibDescription, true);
  
		columnId.SetCellDataFunc(rndrLibId, new TreeCellDataFunc(RenderLibItemId));
		columnAction.SetCellDataFunc(rndrLibAction, new TreeCellDataFunc(RenderLibActionIcon));
        columnName.SetCellDataFunc(rndrLibName, new TreeCellDataFunc(RenderLibItemName));
        columnDescription.SetCellDataFunc(rndrLibDescription, new TreeCellDataFunc(RenderLibItemDesc));

        ctrlLibraryTree.AppendColumn(columnId);
        ctrlLibraryTree.AppendColumn(columnAction);
        ctrlLibraryTree.AppendColumn(columnName);
        ctrlLibraryTree.AppendColumn(columnDescription);
		
		// The null root makes the filter cover the whole store; rows are shown or hidden by
		// OnFilterLibraryTree.
		mLibraryTreeFilter = new TreeModelFilter(mLibraryTreeStore, null);
		mLibraryTreeFilter.VisibleFunc = OnFilterLibraryTree;
		
		// The tree starts on the unfiltered store; HandleFilterLibraryTextChanged switches to the
		// filter only while the entry holds text.
		ctrlLibraryTree.Model = mLibraryTreeStore;
		
		// connect the tree to the selection handler
		ctrlLibraryTree.CursorChanged += new EventHandler(OnLibraryTreeSelectionChanged);

		// ---loop tree columns---
        TreeViewColumn columnLibId = new Gtk.TreeViewColumn { Title = "Id" };
		columnLibId.Visible = false;
        CellRendererText rndrLoopLibId = new CellRendererText();
        columnLibId.PackStart(rndrLoopLibId, true);

		TreeViewColumn columnJamManSlot = new Gtk.TreeViewColumn { Title = "Slot" };
        CellRendererText rndrJamManSlot = new CellRendererText();
        columnJamManSlot.PackStart(rndrJamManSlot, true);

		TreeViewColumn columnJamManSlotName = new Gtk.TreeViewColumn { Title = "Name"};
        CellRendererText rndrSlotName = new CellRendererText();
        columnJamManSlotName.PackStart(rndrSlotName, true);
		
        columnLibId.SetCellDataFunc(rndrLoopLibId, new TreeCellDataFunc(RenderLoopLibId));
        columnJamManSlot.SetCellDataFunc(rndrJamManSlot, new TreeCellDataFunc(RenderLoopSlotNum));
        columnJamManSlotName.SetCellDataFunc(rndrSlotName, new TreeCellDataFunc(RenderLoopName));
		
		ctrlLoopTree.AppendColumn(columnLibId);
		ctrlLoopTree.AppendColumn(columnJamManSlot);
		ctrlLoopTree.AppendColumn(columnJamManSlotName);
		
		// The loop tree has no filter, so its paths index mJamManTreeStore directly.
		ctrlLoopTree.Model = mJamManTreeStore;
		
		// connect the tree to the selection handler
		ctrlLoopTree.CursorChanged += new EventHandler(OnLoopTreeSelectionChanged);
	}
	
	/// <summary>
	/// A row is visible when any space-separated word of the filter text occurs, ignoring case, in
	/// the item's name or description: with "drum slow", an item named "Slow Blues" and one
	/// described as "drum groove" both show. Blank text shows every row. The value is read from
	/// mLibraryTreeStore because the iter given to a visible function belongs to the filter's child
	/// model, which is that store.
	/// </summary>
	private bool OnFilterLibraryTree(TreeModel model, TreeIter iter)
	{
		JMCLibraryItem item = (JMCLibraryItem)mLibraryTreeStore.GetValue(iter, 0);
		
		if( ctrlFilterSearchLibrary.Text.Trim() == string.Empty )
		{
			return true;
		}
		string[] splitString = new string[]{" "};
		string[] filterStrings = ctrlFilterSearchLibrary.Text.Split(splitString, StringSplitOptions.RemoveEmptyEntries);
		if( filterStrings == null || filterStrings.Length == 0 )
		{
			// no filters, everthing goes
			return true;
		}
		bool isMatch = false;
		foreach( string filter in filterStrings )
		{
			if( item.Name.ToLower().Contains(filter.ToLower()) 
				|| item.Desc.ToLower().Contains(filter.ToLower()) )
			{
				isMatch = true;
				break;
			}
		}
		return isMatch;
	}
	
	/// <summary>
	/// Rebuilds the slot store from the connection's slots in index order and refreshes the
	/// connection label and control sensitivity first. It expects a connection to be set; with
	/// none, the loop throws and the popup is shown.
	/// </summary>
	protected void ReloadJamManSlots()
	{
		try
		{
			DisplayConnectionInfo();
			mJamManTreeStore.Clear();
			
			for( int i = 0; i < mJamManConnectionInfo.SlotCount; i++ )
			{
				JamManSlotInfo jamManSlotInfo = mJamManConnectionInfo.SlotFromIndex(i);
				mJamManTreeStore.AppendValues(jamManSlotInfo);
			}
			ctrlLoopTree.Model = mJamManTreeStore;
			ctrlLoopTree.ShowAll();
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: ReloadJamManSlots threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Opens the library named by the settings when its directory exists: a failed load or a
	/// missing library file shows a popup and clears the stored library path, so the next start
	/// does not try it again. When the path is empty or its directory is gone, only the control
	/// states are refreshed.
	/// </summary>
	private void ReloadLibrary()
	{
		// Sets control states for the library as currently loaded; after a successful load
		// RedisplayLibraryWithUI calls it again with the new state.
		ShowLibraryLoadedState();
		try
		{
			if( !string.IsNullOrEmpty(mSettings.LibraryPath) && Directory.Exists(mSettings.LibraryPath) )
			{
				if( File.Exists(mSettings.LibraryFile) )
				{
					if( ! mLibrary.Load(mSettings.LibraryFile) )
					{
						MessagePopup("Sorry, the attempt load/reload the library failed.  Hint:  the library format may have changed.  You can create a new library and compare the JMCLibrary.xml files - it may be that a required value is missing.", "Library Load Failed", true);
						mSettings.LibraryPath = string.Empty;
						return;
					}
					RedisplayLibraryWithUI();
				}
				else
				{
					string msg = string.Format("The library file {0} does not exist or was renamed. The short file name expected is {1}.", mSettings.LibraryFile, mSettings.JMCLibraryShortFileName);
					MessagePopup(msg, "Missing Library File", true);
					mSettings.LibraryPath = string.Empty;
				}
			}
		}
		catch
		{
			mSettings.LibraryPath = string.Empty;
			MessagePopup("BETA EXCEPTION: ReloadLibrary threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Stops playback, refreshes control states, resets the filter, refills the library store from
	/// mLibrary.LibraryItems and puts the cursor on the first row. Setting the cursor raises
	/// CursorChanged, so the first item's audio and details are loaded as part of the redisplay.
	/// </summary>
	protected void RedisplayLibraryWithUI()
	{
		try
		{
			mLibraryAudioHelper.DeInit(); // always kill any library playback in progress
			
			ShowLibraryLoadedState();
			ShowJamManLoadedState(mJamManConnectionInfo != null);
			mIsFilteringLibrary = false;
			// Clearing the entry raises Changed, which runs HandleFilterLibraryTextChanged and
			// puts the plain store back on the tree before it is refilled.
			ctrlFilterSearchLibrary.Text = string.Empty;
			mLibraryTreeFilter.ClearCache();
			
			mLibraryTreeStore.Clear();
			foreach( JMCLibraryItem item in mLibrary.LibraryItems )
			{
				mLibraryTreeStore.AppendValues(item);
			}
			ctrlLibraryTree.Model = mLibraryTreeStore;	
			
			TreeIter iter;
			if( mLibrary.IsLoaded && mLibraryTreeStore.GetIterFirst(out iter) )
			{
				// re-select the first item in the list
				TreePath newPath = mLibraryTreeStore.GetPath(iter);
				ctrlLibraryTree.SetCursor(newPath, ctrlLibraryTree.Columns[1], false);
			}
			ctrlLibraryTree.ShowAll();
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: RedisplayLibraryWithUI threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Requires that no library is open and that the chosen target directory does not exist yet. It
	/// creates the directory, gives the library a new GUID id plus the dialog's name, author and
	/// mono option, and saves the library file there; on success the path goes into settings and
	/// ReloadLibrary reopens the library from disk.
	/// </summary>
	protected void HandleCreateNewLibraryRequest()
	{
		if( mLibrary.IsLoaded )
		{
			MessagePopup("Please close your currently open library first.", "Library Currently Open", false);
			return;
		}
		CreateNewLibraryDialog dlg = new CreateNewLibraryDialog();
		int response = dlg.Run();
		
		// Any answer other than Yes closes the dialog without a message.
		if( response != (int)ResponseType.Yes )
		{
			dlg.Destroy();
			return;
		}
		// check for obvious errors in settings
		bool wasSuccessful = false;
		string libraryDirFile = null;
		string libraryDirectoryPath = null;
		// A Yes with an empty name or directory, or with an existing directory, skips creation;
		// wasSuccessful stays false and the generic failure message below is shown.
		if( response == (int) ResponseType.Yes
			&& !string.IsNullOrEmpty( dlg.LibraryName )
			&& !string.IsNullOrEmpty( dlg.TargetLibraryDirectory )
			&& !System.IO.Directory.Exists( dlg.TargetLibraryDirectory ) )
		{
			try
			{
				Directory.CreateDirectory( dlg.TargetLibraryDirectory );
				
				// create new library
				mLibrary.LibraryInfo.LibraryId = Guid.NewGuid().ToString();
				mLibrary.LibraryInfo.Name = dlg.LibraryName;
				mLibrary.LibraryInfo.Author = dlg.Author;
				mLibrary.LibraryInfo.ConvertWAVToMono = dlg.ConvertWavToMono;
				// The new library file is the settings' short library file name inside the target
				// directory.
				libraryDirFile = System.IO.Path.Combine( dlg.TargetLibraryDirectory, mSettings.JMCLibraryShortFileName );
				wasSuccessful = mLibrary.SaveLibrary( libraryDirFile, false );
				
				libraryDirectoryPath = dlg.TargetLibraryDirectory;
				
				if( string.IsNullOrEmpty( libraryDirectoryPath ) )
				{
					// just throw an exception, it's easier...
					throw new Exception("The target library path could not be fetched or created.");
				}				
			}
			catch( Exception exc )
			{
				// make it easy for now, if anything goes wrong show this error
				MessagePopup("BETA Exception - failure details: " + exc.Message, "Error Creating Library", true);
				wasSuccessful = false;
			}
		}
		dlg.Destroy();
		
		if( wasSuccessful )
		{
			// save the library path, set the settings to reload the library, etc.
			mSettings.LibraryPath = libraryDirectoryPath; //--reload file as a convenience, easier than checking if we do or don't have an open library since this is somewhat random and there are two paths to open it
			ReloadLibrary();
		}
		else
		{
			// error, just show a generic message
			MessagePopup("Unable to create new directory - the target library name/directory must not already exist.", "Library Create Failed or Cancelled", true);
			// close whatever is open
			mLibrary.Close();
		}
	}
	
	/// <summary>
	/// Passes whether a library and a device are open so the dialog can adjust itself; settings are
	/// written to disk only when it returns Ok.
	/// </summary>
	protected void ShowSettings()
	{
		SettingsDialog dlg = new SettingsDialog();
		dlg.DisplayWithSetings(mSettings, mLibrary.IsLoaded, mJamManConnectionInfo != null);
		int response = dlg.Run();
		
		if( response == (int)ResponseType.Ok )
		{
			// save the settings to disk
			mSettings.Save();
		}
		
		dlg.Destroy();
	}
	
	/// <summary>
	/// Copies dropped library items into consecutive slots starting at the slot under the pointer.
	/// It checks the range fits: three items dropped on slot 24 of 25 give 24 + 3 - 1 = 26, which
	/// is rejected, while slot 23 gives 25 and is accepted. Each target slot gets the item's id and
	/// loop info, its row is redrawn, and the connection is marked modified.
	/// </summary>
	protected void HandleLoopTreeDragDataReceived(Gtk.DragDataReceivedArgs args)
	{
		try
		{
			if( mJamManConnectionInfo == null 
				|| args == null
				|| args.SelectionData == null
				|| ! args.SelectionData.Text.Contains("DROPACTION-COPY-LIB-ITEMS-FROM-DELIMITED-LIST::") )
			{
				return;
			}
			
			string cleanLibraryItem = args.SelectionData.Text.Replace("DROPACTION-COPY-LIB-ITEMS-FROM-DELIMITED-LIST::", "");
			if( string.IsNullOrEmpty(cleanLibraryItem) )
			{
				return;
			}
			
			string[] splitter = new string[]{","};
			string[] libraryItems = cleanLibraryItem.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
			if( libraryItems == null || libraryItems.Length == 0 )
			{
				return;
			}
			
			// get current slot item
			TreePath path;
			// GetPathAtPos maps the drop point to the slot row; the Y coordinate is shifted by 22
			// before the lookup.
			if( ! ctrlLoopTree.GetPathAtPos(args.X, args.Y - 22, out path ) )
			{
				// the Y offset compensates roughly for the drag icon
				return;
			}
			TreeIter iter;
			// The path can be used on the store directly because the loop tree shows the store
			// without a filter.
			if( ! mJamManTreeStore.GetIter(out iter, path) )
			{
				return;
			}
			JamManSlotInfo startSlotInfo = mJamManTreeStore.GetValue(iter, 0) as JamManSlotInfo;
			if( startSlotInfo == null )
			{
				return;
			}
			if( startSlotInfo.SlotNumber + libraryItems.Length - 1 > mJamManConnectionInfo.SlotCount )
			{
				MessagePopup("Not enough remaining slots available.  Select fewer library items to copy.", "Unable to Drop to Slots", true);
				return;
			}
			
			// The confirmation prompt is skipped when the ConfirmSlotCopy setting is off.
			if( mSettings.ConfirmSlotCopy )
			{
				string promptLoop = string.Format("Do you want to copy the selected {0} library item(s) to the device starting at slot #{1}?  This action will replace the current slot information.  Continue?", libraryItems.Length, startSlotInfo.SlotNumber);
				if( ! Confirm(promptLoop, "Copy Library Items to Slots") )
				{
					return;
				}
			}
			
			foreach( string libraryItemId in libraryItems )
			{
				JMCLibraryItem libItem = mLibrary.FindItem(libraryItemId);
				startSlotInfo.IsEmpty = false;
				startSlotInfo.LibraryId = libraryItemId;
				startSlotInfo.LoopInfo = libItem.LoopInfo;
				
				// EmitRowChanged makes the renderers redraw the row, since the slot object was
				// changed in place rather than through the store.
				TreePath myPath = mJamManTreeStore.GetPath(iter);
				mJamManTreeStore.EmitRowChanged(myPath, iter);
				// Advances to the next row for the following library item; the range check above
				// keeps the items within the slot count.
				mJamManTreeStore.IterNext(ref iter);
				startSlotInfo = mJamManTreeStore.GetValue(iter, 0) as JamManSlotInfo;
			}
			mJamManConnectionInfo.IsModified = true;
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleLoopTreeDragDataReceived threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Plays the audio already loaded by HandleLibrarySelectionChanged; when the helper is not
	/// ready, it first reloads the selected item's WAV, and it stops with a warning if that reload
	/// fails.
	/// </summary>
	protected void HandlePlayLibraryItemRequest()
	{
		try
		{
			// if it's not loaded in the audio helper, grab it to playback
			if( ! mLibraryAudioHelper.IsLoadedAndReady )
			{
				//--this usually happens if the file name for the library item has changed, or the file is removed or overwritten (e.g., archived, reset scenarios)
				JMCLibraryItem libItem = GetSelectedSingleLibraryItem();
				if( libItem != null )
				{
					string wavFullPath = mLibrary.GetAudioFileFullPath(libItem.Id, true);
					if( ! string.IsNullOrEmpty(wavFullPath) )
					{
						if( ! mLibraryAudioHelper.Init(wavFullPath, true) )
						{
							MessagePopup("BETA WARNING: HandlePlayLibraryItemRequest failed to re-initialize the audio for playback. Details: " + mLibraryAudioHelper.LastError, "Unable to Play", true);
							return;
						}
					}
				}
			}
			
			// regardless, play back the audio now
			mLibraryAudioHelper.Play();
			ShowPlaybackState(true);
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandlePlayLibraryItemRequest threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
			ShowPlaybackState(false);
		}
	}
	
	/// <summary>
	/// Playback state is reset to "not playing" even when Stop throws, so the Play button becomes
	/// usable again.
	/// </summary>
	protected void HandleStopLibraryItemRequest()
	{
		try
		{
			mLibraryAudioHelper.Stop();	
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleStopLibraryItemRequest threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
		ShowPlaybackState(false);
	}
	
	/// <summary>
	/// Shows a modal message with a single Close button and blocks until it is dismissed; isWarning
	/// selects the warning or info icon.
	/// </summary>
	protected void MessagePopup(string message, string title, bool isWarning)
	{
		MessageDialog msg = new MessageDialog(this,
		                                      DialogFlags.Modal,
		                                      isWarning ? MessageType.Warning : MessageType.Info,
		                                      ButtonsType.Close,
		                                      message, "");
		msg.Title = title;
		msg.Run ();
		msg.Destroy();
	}

	
	/// <summary>
	/// Blocks on a modal Yes/No question and returns true only for Yes, so closing the dialog any
	/// other way counts as No.
	/// </summary>
	protected bool Confirm(string message, string title)
	{
		MessageDialog msg = new MessageDialog(this,
		                                      DialogFlags.Modal,
		                                      MessageType.Question,
		                                      ButtonsType.YesNo,
		                                      message, "");
		msg.Title = title;
		ResponseType response = (ResponseType)msg.Run ();
		msg.Destroy();
		bool doContinue = false;
		if( response == ResponseType.Yes )
		{
			doContinue = true;
		}
		return doContinue;
	}
	
	/// <summary>
	/// Lets the user pick several files and hands them to ImportMultipleFilesIntoLibrary; does
	/// nothing while filtering. The file names are read before Destroy because reading them needs
	/// the dialog's native handle.
	/// </summary>
	protected void HandleImportMultipleFiles()
	{
		if( mIsFilteringLibrary )
		{
			// no importing when filter is on
			return;
		}
		
		try
		{
			FileChooserDialog dlg = new FileChooserDialog("Select one or more WAV files to import.",
	             this,
	             FileChooserAction.Open,
	             "Cancel", ResponseType.Cancel,
	             "Open", ResponseType.Accept);
			dlg.SelectMultiple = true;
			List<string> selectedItems = new System.Collections.Generic.List<string>();
			bool response = false;
			string[] chosenFiles = dlg.Run() == (int)ResponseType.Accept ? GetChosenFilenames(dlg) : new string[0];
			if( chosenFiles.Length > 0 )
			{
				selectedItems.AddRange(chosenFiles);
				response = true;
			}
			dlg.Destroy();
			
			if( ! response )
			{
				// cancelled
				return;
			}
			
			ImportMultipleFilesIntoLibrary(selectedItems.ToArray());
			
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleImportMultipleFiles threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}		
	}
	
	/// <summary>
	/// Native GTK 2 and GLib entry points, named by their Linux shared library file names, used to
	/// read the chooser's selection directly.
	/// </summary>
	[DllImport("libgtk-x11-2.0.so.0")]
	private static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);
	
	[DllImport("libglib-2.0.so.0")]
	private static extern void g_slist_free(IntPtr list);
	
	// Gtk#'s FileChooser.Filenames frees the list's nodes as if they were its strings, a double free
	// that crashes the program once the list is finalized: the list is read and freed here instead.
	private static string[] GetChosenFilenames(FileChooser chooser)
	{
		List<string> files = new System.Collections.Generic.List<string>();
		IntPtr list = gtk_file_chooser_get_filenames(chooser.Handle);
		for( IntPtr node = list; node != IntPtr.Zero; node = Marshal.ReadIntPtr(node, IntPtr.Size) )
		{
			files.Add(GLib.Marshaller.PtrToStringGFree(Marshal.ReadIntPtr(node)));
		}
		g_slist_free(list);
		return files.ToArray();
	}
	
	/// <summary>
	/// Imports a batch of WAV files after checking that a library is loaded, the list is not empty
	/// and every path contains ".wav" ignoring case; one failing path rejects the whole batch.
	/// After a confirmation that states whether files will be converted to mono, AddFilesToLibrary
	/// reports progress through PercentDoneMessage, and on success the library is saved and
	/// reloaded from disk.
	/// </summary>
	protected void ImportMultipleFilesIntoLibrary(string[] wavFiles)
	{
		//--multiple strings is to support multiple selection, so we can append them
		try
		{
			if( ! mLibrary.IsLoaded )
			{
				MessagePopup("No library currently loaded.", "Cannot Import", true);
				return;
			}
			if( wavFiles == null || wavFiles.Length == 0 )
			{
				// just exit
				MessagePopup("No WAV files list was received for import.", "Cannot Import", true);
				return;
			}
			foreach( string wavPath in wavFiles )
			{
				// The check only looks for ".wav" in the lowered path, so "Loop.WAV" is accepted.
				if( ! wavPath.ToLower().Contains(".wav"))
				{
					MessagePopup("Sorry, action not currently supported.  Only WAV files are accepted at this time.", "Import Files into Library", true);
					return;
				}
			}
			string convertMessage = mLibrary.LibraryInfo.ConvertWAVToMono ? "WILL" : "will NOT";
			bool doConfirm = Confirm(
			                         string.Format("Do you want to import these {0} WAV files into the current library?  Per your library options, these imported files {1} be converted to MONO/44.1 format (only if necessary).  Continue with the import?", 
			               								wavFiles.Length,
			               								convertMessage),
			               		"Import of Files Into Library" );
			if( ! doConfirm )
			{
				return;
			}
			
			// add all the files
			if( mLibrary.AddFilesToLibrary( wavFiles, PercentDoneMessage ) )
			{
				mLibrary.SaveLibrary(mSettings.LibraryFile, true);
				ReloadLibrary();
				PercentDoneMessage("Ready.", 0);
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: ImportMultipleFilesIntoLibrary threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}		
	}
	
	protected void HandleImportMultipleFilesOnDrag(Gtk.DragDataReceivedArgs args)
	{
		if( ! mLibrary.IsLoaded )
		{
			MessagePopup("There's no library currently open - the files you are dragging cannot be imported without a library open.", "No Library Open", true);
			return;
		}
		string droppedText = String.Empty;
		try
		{
			droppedText = args.SelectionData.Text;
			if( string.IsNullOrEmpty(droppedText) )
			{
				return;
			}
			// Splits on both "\r\n" and the platform newline, so lists with either line ending
			// yield one path per line and empty lines are dropped.
			string[] spacer = new string[]{"\r\n", Environment.NewLine};
			string[] multifiles = droppedText.Split(spacer, StringSplitOptions.RemoveEmptyEntries);  
			if( multifiles == null || multifiles.Length == 0 )
			{
				return;
			}
			List<string> fileList = new System.Collections.Generic.List<string>();
			foreach( string path in multifiles )
			{
				string pathPlusFile = path.Replace("file://", "");
				pathPlusFile = HttpUtility.UrlDecode(pathPlusFile);
				FileInfo fileInfo = new FileInfo(pathPlusFile);
				if( ! File.Exists(fileInfo.FullName) 
					|| ! fileInfo.Name.ToLower().Contains(".wav") )
				{
					MessagePopup("Sorry, action not currently supported.  Only WAV files are accepted at this time.", "Import Files into Library", true);
					return;
				}
				fileList.Add(fileInfo.FullName);
			}
			if( fileList.Count == 0 )
			{
				return;
			}
			
			ImportMultipleFilesIntoLibrary(fileList.ToArray());	
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Copies the selected items' WAV files, each found as its id plus ".wav" in the library
	/// folder, into a chosen folder under a name built from the item's name; does nothing while
	/// filtering. Existing files are not overwritten: if "Blues.wav" exists the copy becomes
	/// "Blues1.wav", then "Blues2.wav". The first copy error stops the loop and shows which item
	/// failed.
	/// </summary>
	protected void HandleArchiveSelectedLibraryItems()
	{
		if( mIsFilteringLibrary )
		{
			// no export when filter is on
			return;
		}
		
		try
		{
			JMCLibraryItem[] libraryItems = GetSelectedLibraryItems();
			if( libraryItems == null || libraryItems.Length == 0 )
			{
				return;
			}
			
			FileChooserDialog dlg = new FileChooserDialog("Select destination archive folder.",
		             this,
		             FileChooserAction.SelectFolder,
		             "Cancel", ResponseType.Cancel,
		             "Open", ResponseType.Accept);
			dlg.SelectMultiple = false;
			string destinationFolder = null;
			if( dlg.Run() == (int)ResponseType.Accept )
			{
				destinationFolder = dlg.Filename;
			}
			dlg.Destroy();
			
			if( string.IsNullOrEmpty(destinationFolder) )
			{
				// cancelled
				return;
			}
			
			string promptMsg = "Do you want to copy the selected library WAV files to the archive folder?  This action will only copy the WAV files (not any of the description or loop data).  Your existing archive files will NOT be overwritten. Continue with the copy?";
			if( ! Confirm(promptMsg, "Confirm Copy Files to Archive Folder") )
			{
				return;
			}
			
			string copyErrorDetails = null;
			foreach( JMCLibraryItem item in libraryItems )
			{
				// handy hack - copy with the friendly name of the loop (to make it easy for archiving - e.g., in case the person writes over the slot the file is being archived out of...)
				// normalize off bad chars in the name of the library item
				string safeLibraryName = SafeShortFileName(item.Name);
				safeLibraryName = safeLibraryName.Replace(".wav", "");
				string destFile = System.IO.Path.Combine(destinationFolder, safeLibraryName + ".wav");
				string wavFileShortName = item.Id + ".wav";
				string wavFileSource = System.IO.Path.Combine( mSettings.LibraryPath, wavFileShortName );
				
				string wavFileDest = destFile;
				int retryCounter = 1;
				while( File.Exists(wavFileDest) )
				{
					wavFileDest = System.IO.Path.Combine( destinationFolder, safeLibraryName + retryCounter.ToString() + ".wav" );
					retryCounter++;
				}
				
				// The copy reports failure through copyErrorDetails rather than a return value, so
				// a non-empty string is what ends the loop.
				JMCLibrary.FileCopyAsync(wavFileSource, wavFileDest, PercentDoneMessage, out copyErrorDetails);
				if( ! string.IsNullOrEmpty(copyErrorDetails) )
				{
					MessagePopup("Failed to copy " + item.Name + " to: " + wavFileDest + "  Details: " + copyErrorDetails, "Archive/Copy Failed", true);
					return;
				}
			}
			MessagePopup("Success - the " + libraryItems.Length.ToString() + " selected library file(s) were copied to: " + destinationFolder, "Archive/Copy Complete", false);
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleArchiveSelectedLibraryItems threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Removes the characters * , " / [ ] : ; | = and . from a name; for example "Intro: [v2]"
	/// becomes "Intro v2". Spaces are kept, and a null or empty input returns null.
	/// </summary>
	private string SafeShortFileName( string inputName )
	{
		if( string.IsNullOrEmpty(inputName) )
		{
			return null;
		}
		
		string outputName = inputName;
		outputName = outputName.Replace("*", "");
		outputName = outputName.Replace(",", "");
		outputName = outputName.Replace("\"", "");
		outputName = outputName.Replace("/", "");
		outputName = outputName.Replace("[", "");
		outputName = outputName.Replace("]", "");
		outputName = outputName.Replace(":", "");
		outputName = outputName.Replace(";", "");
		outputName = outputName.Replace("|", "");
		outputName = outputName.Replace("=", "");
		outputName = outputName.Replace(".", "");
		
		return outputName;
		
	}
	
	/// <summary>
	/// Deletes the selected library items after a confirmation worded for whether a device is
	/// connected. With a device, every slot using each item is emptied first; the library is then
	/// saved and reloaded, and if slots changed the sync file is written and the slot tree rebuilt.
	/// A failed sync write is thrown so the catch shows its reason. Refused while filtering.
	/// </summary>
	protected void HandleDeleteLibraryItemRequest()
	{
		if( mIsFilteringLibrary )
		{
			// no delete when filter is on
			return;
		}
		
		try
		{
			JMCLibraryItem[] libraryItems = GetSelectedLibraryItems();
			if( libraryItems == null || libraryItems.Length == 0 )
			{
				return;
			}
			
			string promptMessage;
			if( mJamManConnectionInfo != null )
			{
				promptMessage = "Are you sure you want to delete the selected item(s) from the library?  Any JamMan slot(s) with these library items will also be removed from the connected device.  Continue deleting library item(s)?";
			}
			else
			{
				promptMessage = "Are you sure you want to delete the selected item(s) from the library?  Since no JamMan device is currently open, deleting library item(s) may orphan those files on the device.  When you connect, those orphaned loops will be re-imported as a newly created loops.  Continue deleting selected library item(s)?";
			}
			if( Confirm(promptMessage, "Confirmation") )
			{
				// delete it from the library.
				bool updatedDevice = false;
				foreach(JMCLibraryItem item in libraryItems)
				{
					if( mJamManConnectionInfo != null )
					{
						mJamManConnectionInfo.MakeEmptySlots(item.Id);
						updatedDevice = true;
					}
					mLibrary.DeleteItem(item);
				}
				
				// Items are removed from memory first and the file is written once at the end.
				mLibrary.SaveLibrary(mSettings.LibraryFile, true);// do last or crash could destroy list
				ReloadLibrary();
				
				if( updatedDevice )
				{
					// update the datafile
					string failedReason;
					if( ! mLibrary.SaveJamManSyncFile(mJamManConnectionInfo, out failedReason) )
					{
						throw new Exception(failedReason);
					}
					
					ReloadJamManSlots();
				}
			}
		}
		catch( Exception exc )
		{
			MessagePopup("BETA EXCEPTION: HandleDeleteLibraryItemRequest threw an exception! Not sure why or what it means, but it happened!  Details: " + exc.Message, "Exception Handled", true);
		}
	}

	
	/// <summary>
	/// Moves the first selected library row up one place in both the store and the library list so
	/// they keep the same order; for a row at index 3 the store row moves before row 2 and
	/// SwapUp(3) is called. Row 0 cannot move up. Refused while filtering because the path would
	/// hold filter positions, not store positions.
	/// </summary>
	protected void HandleMoveLibraryItemUp()
	{
		if( mIsFilteringLibrary )
		{
			// no move when filter is on
			return;
		}
		
		try
		{
			TreeIter iter;
			TreePath path;
			TreeModel model;
			if( GetSelectedSingleLibraryTreeIter( out iter, out path, out model ) )
			{
				if( path.Indices[0] > 0 )
				{
					int currentIndex = path.Indices[0];
					path.Prev();
					TreeIter destIter;
					mLibraryTreeStore.GetIter(out destIter, path);
					mLibraryTreeStore.MoveBefore(iter, destIter);
					mLibrary.SwapUp( currentIndex );
				}
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleMoveLibraryItemUp threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Mirror of HandleMoveLibraryItemUp: the last row, at index Count - 1, cannot move down, and
	/// the store move and SwapDown keep both orders in step.
	/// </summary>
	protected void HandleMoveLibraryItemDown()
	{
		if( mIsFilteringLibrary )
		{
			// no move when filter is on
			return;
		}
		
		try
		{
			TreeIter iter;
			TreePath path;
			TreeModel model;
			if( GetSelectedSingleLibraryTreeIter( out iter, out path, out model ) )
			{
				if( path.Indices[0] < ( mLibrary.LibraryItems.Count - 1 ) )
				{
					int currentIndex = path.Indices[0];
					path.Next();

					TreeIter destIter;
					mLibraryTreeStore.GetIter(out destIter, path);
					mLibraryTreeStore.MoveAfter(iter, destIter);
					mLibrary.SwapDown( currentIndex );
				}
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleMoveLibraryItemDown threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Same swap as for library rows but applied to the slot store and the connection's slot list;
	/// it returns at once when no device is connected.
	/// </summary>
	protected void HandleMoveJamManSlotUp()
	{
		try
		{
			if( mJamManConnectionInfo == null )
			{
				return;
			}
			TreeIter iter;
			TreePath path;
			TreeModel model;
			if( GetSelectedSingleLoopTreeIter( out iter, out path, out model ) )
			{
				if( path.Indices[0] > 0 )
				{
					int currentIndex = path.Indices[0];
					path.Prev();
					TreeIter destIter;
					mJamManTreeStore.GetIter(out destIter, path);
					mJamManTreeStore.MoveBefore(iter, destIter);
					mJamManConnectionInfo.SwapUp( currentIndex );
				}
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleMoveJamManSlotUp threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Moves the selected slot down; a slot at index SlotCount - 1 stays where it is.
	/// </summary>
	protected void HandleMoveJamManSlotDown()
	{
		try
		{
			if( mJamManConnectionInfo == null )
			{
				return;
			}
			TreeIter iter;
			TreePath path;
			TreeModel model;
			if( GetSelectedSingleLoopTreeIter( out iter, out path, out model ) )
			{
				if( path.Indices[0] < ( mJamManConnectionInfo.SlotCount - 1 ) )
				{
					int currentIndex = path.Indices[0];
					path.Next();

					TreeIter destIter;
					mJamManTreeStore.GetIter(out destIter, path);
					mJamManTreeStore.MoveAfter(iter, destIter);
					mJamManConnectionInfo.SwapDown( currentIndex );
				}
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: HandleMoveJamManSlotDown threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Requires an open library, then asks for the device folder, starting at the recent location
	/// when that folder still exists. The path must contain "jamman" ignoring case, so
	/// "/media/JAMMAN" passes. The folder's contents pick the route: a sync file from this tool
	/// loads and checks it, a LooperTools file offers an import, otherwise the plain WAV contents
	/// can be imported. The recent location is updated only when the chosen route succeeds.
	/// </summary>
	protected void HandleJamManConnectRequest()
	{
		if( ! mLibrary.IsLoaded )
		{
			MessagePopup("Sorry, before connecting to your JamMan device you must first have a library open.  This is to ensure that loop files/data can be be synchronized and that your original loop files are backed up (unless you remove them from the library).", "Cannot Connect to Device - No Library Open", false);
			return;
		}
		JamManConnectInfo newConnectionInfo = null;
		FileChooserDialog fileChooseDlg = new FileChooserDialog("Select the JamMan Device or Folder.",
			this,
			FileChooserAction.SelectFolder,
			"Cancel", ResponseType.Cancel,
			"Open", ResponseType.Accept);

		if( ! string.IsNullOrEmpty(mSettings.RecentJamManDeviceLocation)
			&& System.IO.Directory.Exists(mSettings.RecentJamManDeviceLocation) )
		{
			fileChooseDlg.SetFilename(mSettings.RecentJamManDeviceLocation);
		}
		
		if(fileChooseDlg.Run () == (int)ResponseType.Accept) 
		{
			newConnectionInfo = new JamManConnectInfo();
			newConnectionInfo.SetJamManFullPath(fileChooseDlg.Filename);
		}
		fileChooseDlg.Destroy();
		
		// if there is no device then just exit
		if( newConnectionInfo == null )
		{
			return;
		}
		
		// make sure device is named properly, if it is off then the XML lib will fail.
		if( ! newConnectionInfo.JamManFullPath.ToLower().Contains("jamman") )
		{
			MessagePopup("Sorry, a valid JAMMAN device connection must have the word JAMMAN in it (upper or lower case)", "Invalid JAMMAN Device", true);
			return;
		}
		
		if( newConnectionInfo.HasJMCSyncFile )
		{
			// prompt the user if they want to sync their device (assumes the files that are mentioned are in the library already, but handles the case where they are not)
			if( LoadSlotsAndSyncJamManWithLibrary(newConnectionInfo, mSettings) )
			{
				mSettings.RecentJamManDeviceLocation = newConnectionInfo.JamManFullPath;
			}
		}
		else if( newConnectionInfo.HasLooperToolsFile )
		{
			bool doImportLooperTools = Confirm("This JamMan appears to have been sync'd with LooperTools manager.  Would you like to import all of these items into your current library so they can be sync'd and updated?", "Confirm Looper Tools Import");
			if( doImportLooperTools )
			{
				if( ImportFromLooperToolsInfo( newConnectionInfo ) )
				{
					mSettings.RecentJamManDeviceLocation = newConnectionInfo.JamManFullPath;
				}
			}
		}
		else
		{
			// import .WAV files in the device directory and create a sync file based on whether the user saves this stuff
			bool doImportDevice = Confirm("This JamMan does not appear to have any librarian manager files (LooperTools or JamMan Classic Manager).  Would you like to add the contents of this device to the current library?", "Connect to JamMan");
			if( doImportDevice )
			{
				if( ImportFromUnmanagedDevice( newConnectionInfo ) )
				{
					mSettings.RecentJamManDeviceLocation = newConnectionInfo.JamManFullPath;
				}
			}
		}
	}
	
	/// <summary>
	/// Refuses a device synced with a different library. The connection is adopted only after
	/// LoadFromJMCSync succeeds; then the slots and the library are redisplayed, since the load may
	/// have added items to the library.
	/// </summary>
	private bool LoadSlotsAndSyncJamManWithLibrary( JamManConnectInfo jamManConnectionInfo, JMCSettings settings )
	{
		if( ! mLibrary.IsSameLibraryAsJamMan( jamManConnectionInfo ) )
		{
			MessagePopup("Sorry, this JamMan device was not sync'd with the current library.  You must either open the library you originally used or delete the JMCSync.xml file on the device which will allow you to re-import the files.  You may consider renaming the LooperTools.xml file on the device as well, if it exists, as this file may have contained the legacy slot information that may have changed since using this librarian tool.", "Not Same Library", true);
			return false; // user has to do some manual cleanup for the import
		}
		
		bool wasSuccessful = mLibrary.LoadFromJMCSync(jamManConnectionInfo, settings, PercentDoneMessage);
		if( wasSuccessful )
		{
			mJamManConnectionInfo = jamManConnectionInfo;
			ReloadJamManSlots();
			RedisplayLibraryWithUI(); // in case items were created that were imported
			PercentDoneMessage("Ready.", 0);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// On success the library is saved and reloaded from disk before the slots are shown, so new
	/// items from the device appear in the library tree.
	/// </summary>
	private bool ImportFromUnmanagedDevice( JamManConnectInfo jamManConnectionInfo )
	{
		bool wasSuccessful = mLibrary.ImportFromUnmanagedDevice(jamManConnectionInfo, PercentDoneMessage);
		if( wasSuccessful )
		{
			mJamManConnectionInfo = jamManConnectionInfo;
			mLibrary.SaveLibrary(mSettings.LibraryFile, true);
			ReloadLibrary();
			ReloadJamManSlots();
			PercentDoneMessage("Ready.", 0);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same flow as the unmanaged import, but the connection is marked modified so closing the
	/// connection or the application prompts the user to save it to the device.
	/// </summary>
	private bool ImportFromLooperToolsInfo( JamManConnectInfo jamManConnectionInfo )
	{
		bool wasSuccessful = mLibrary.ImportFromLooperTools(jamManConnectionInfo, PercentDoneMessage);
		if( wasSuccessful )
		{
			mJamManConnectionInfo = jamManConnectionInfo;
			mJamManConnectionInfo.IsModified = true;
			mLibrary.SaveLibrary(mSettings.LibraryFile, true);
			ReloadLibrary();
			ReloadJamManSlots();
			PercentDoneMessage("Ready.", 0);
			return true;
		}
		return false;		
	}
	
	/// <summary>
	/// Progress callback for long synchronous work: it first processes pending GTK events, at most
	/// about a thousand iterations, so the window repaints, then shows the message and sets the
	/// bar. Fractions from 0 to 1 are shown as given, so 0.5 fills half the bar, while values
	/// outside that range, such as 1.2 or -1, reset it to 0.
	/// </summary>
	private void PercentDoneMessage( string message, double percentdone )
	{
		try
		{
			int numAttempts = 1000; // basically keep computing updates until the status message has been updated (able to shut down gui thread)
			int counter = 0; // make sure this loop doesn't run forever
			while( Application.EventsPending() )
			{
				Application.RunIteration();
				if( counter++ >= numAttempts )
				{
					break;
				}
			}
			ctrlFeedback.Text = message;
			if( percentdone >= 0 && percentdone <= 1 )
			{
				ctrlProgressBar.Fraction = percentdone;
			}
			else
			{
				ctrlProgressBar.Fraction = 0;
			}
			ctrlFeedback.ShowNow();
			ctrlProgressBar.Show();
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: PercentDoneMessage threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Saves the library before closing; if the save fails the library stays open and a warning is
	/// shown, otherwise it is closed and the UI redisplayed as empty.
	/// </summary>
	private void CloseCurrentLibrary()
	{
		try
		{
			if( mLibrary.IsLoaded )
			{
				mLibraryAudioHelper.DeInit();
				if( ! mLibrary.SaveLibrary(mSettings.LibraryFile, true) )//--always save before close
				{
					// whoops, just show error and leave library open
					MessagePopup("BETA WARNING: The library failed to save on close!", "Failed to Save Library", true);
				}
				else
				{
					mLibrary.Close();
					RedisplayLibraryWithUI();
				}
			}
		}
		catch
		{
			MessagePopup("BETA EXCEPTION: CloseCurrentLibrary threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Writes the sync file before dropping the connection; if that write fails an exception skips
	/// the teardown, so the connection stays open. On success the slot store is cleared, the
	/// connection set to null and the label and controls updated.
	/// </summary>
	private void CloseCurrentJamManConnection()
	{
		try
		{
			if( mJamManConnectionInfo == null )
			{
				return;
			}
			string whatFailed;
			bool isSaved = mLibrary.SaveJamManSyncFile(mJamManConnectionInfo, out whatFailed);
			if( ! isSaved )
			{
				throw new Exception("Failed to save JMCSync.xml on device.");
			}
			mJamManTreeStore.Clear();
			mJamManConnectionInfo = null;
			ctrlLoopitemDetailsWidget.DisplaySlotSettings(null);
			DisplayConnectionInfo();
		}
		catch( Exception exc )
		{
			MessagePopup("BETA EXCEPTION: CloseCurrentJamManConnection threw an exception! Not sure why or what it means, but it happened!  Details: " + exc.Message, "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// After confirmation, the device connection is closed before the library, since the sync file
	/// written on close is produced through the library.
	/// </summary>
	private void HandleCloseLibraryRequest()
	{
		if( ! mLibrary.IsLoaded )
		{
			MessagePopup("No library currently open.", "Cannot Close Library!", true);
			return;
		}
		bool doClose = Confirm("Are you sure you want to close your library?  This action will also close your current JamMan connection, if any.  Continue?", "Confirmation");
		if( ! doClose )
		{
			return;
		}
		try
		{
			// close the jamman first
			CloseCurrentJamManConnection();
			// close the current library last
			CloseCurrentLibrary();
		}
		catch( Exception exc )
		{
			MessagePopup("BETA Error: failed to close library cleanly.  Details: " + exc.Message, "Beta Exception Caught", true);
		}
	}
	
	/// <summary>
	/// Asks for confirmation, with a longer warning when the device has unsaved changes, then
	/// closes the connection.
	/// </summary>
	protected void HandleCloseJamManConnectionRequest()
	{
		if( mJamManConnectionInfo == null )
		{
			return;
		}
		
		bool doClose = false;
		if( mJamManConnectionInfo.IsModified )
		{
			doClose = Confirm("Your current device settings are not fully syncrhonized with this JamMan deivce.  If you're taking your device on the road, you should 'Save' your settings first, then close.  Otherwise, you can synchronize another time. Are you sure you want to close your JamMan connection now?", "Confirmation");
		}
		else
		{
			doClose = Confirm("Are you sure you want to close your JamMan connection now?", "Confirmation");
		}
		
		if( ! doClose )
		{
			return;
		}
		CloseCurrentJamManConnection();			
	}
	
	/// <summary>
	/// Requires no open library; the chosen folder is accepted only if the settings recognize a
	/// library in it, and then the path is stored and ReloadLibrary opens it.
	/// </summary>
	protected void HandleOpenExistingLibraryRequest()
	{
		if( mLibrary.IsLoaded )
		{
			MessagePopup("Please close your existing library before opening up a new one.", "Library Already Open", false);
			return;
		}
		FileChooserDialog fileChooseDlg = new FileChooserDialog("Select Existing Library Location",
			this,
			FileChooserAction.SelectFolder,
			"Cancel", ResponseType.Cancel,
			"Open", ResponseType.Accept);
		
		if( ! string.IsNullOrEmpty(mSettings.LibraryPath) && System.IO.Directory.Exists( mSettings.LibraryPath ) )
		{
			fileChooseDlg.SetFilename(mSettings.LibraryPath);
		}
		
		int response = fileChooseDlg.Run ();
		bool wasLibrarySelected = false;
		if(response == (int)ResponseType.Accept) 
		{
			if( mSettings.IsExistingLibraryDetectedFromPath(fileChooseDlg.Filename) )
			{
				mSettings.LibraryPath = fileChooseDlg.Filename; //--reload file as a convenience, easier than checking if we do or don't have an open library since this is somewhat random and there are two paths to open it
				wasLibrarySelected = true;
			}
			else
			{
				MessagePopup("The selected library path does not seem to be a valid library or is missing the JMCLibrary.xml file.", "Not a valid Library", true);
			}
		}
		fileChooseDlg.Destroy();
		
		if( wasLibrarySelected )
		{
			// reload
			ReloadLibrary();
		}
	}
	
	/// <summary>
	/// Empties each selected slot by clearing its library id, setting IsEmpty and giving it new
	/// loop info, then finds the row with the same slot number and redraws it. Marks the connection
	/// modified so the change is saved to the device later.
	/// </summary>
	protected void HandleClearSelectedJamManSlotRequest()
	{
		JamManSlotInfo[] slotItems = GetSelectedSlotItems();
		if( slotItems == null || slotItems.Length == 0 )
		{
			return; // no items to show
		}
		if( mSettings.ConfirmSlotCopy )
		{
			bool doConfirmClearSlot = Confirm("Do you want to clear the selected slot(s)?", "Confirm Clear Slot(s)");
			if( ! doConfirmClearSlot )
			{
				return;
			}
		}
		foreach( JamManSlotInfo slotInfo in slotItems )
		{
			slotInfo.LibraryId = "";
			slotInfo.IsEmpty = true;
			slotInfo.LoopInfo = new JamManLoopInfo();
			
			// update the UI
			mJamManTreeStore.Foreach( 
					delegate(TreeModel model, TreePath path, TreeIter iter)
					{
						if( ((JamManSlotInfo)model.GetValue(iter, 0)).SlotNumber == slotInfo.SlotNumber )
						{
							mJamManTreeStore.EmitRowChanged(path, iter);
							return true; // stop seach
						}
						return false; // continue search
					}
			);
		}
		mJamManConnectionInfo.IsModified = true; // make sure it's remembered as new
	}
	
	
	/// <summary>
	/// Formats a slot number with at least two digits: 7 gives "LOOP07", 12 gives "LOOP12" and 123
	/// gives "LOOP123".
	/// </summary>
	protected string GetDefaultLoopSlotText( int slotNum )
	{
		return string.Format("LOOP{0:00}", slotNum);
	}
	
	/// <summary>
	/// The same "[EMPTY]" text RenderLoopName shows for slots without a library item.
	/// </summary>
	protected string GetEmptySlotText()
	{
		return "[EMPTY]";
	}
	
	/// <summary>
	/// Commits the current slot setup to the device in a fixed order: confirmation, stop library
	/// playback, write the sync file (stopping on failure), disable the device controls, copy loops
	/// and settings with progress, re-enable the controls, reset the status line, and on success
	/// offer to close the connection.
	/// </summary>
	protected void HandleSaveAllToJamManDevice()
	{
		if( mJamManConnectionInfo == null )
		{
			MessagePopup("You must first open/connect to an existing JamMan device.", "No JamMan Connection", true);
			return;
		}
		bool doConfirm = Confirm("Are you sure you want to commit the current settings to this JamMan device.  This operation copy all loops and data to reflect the current settings so you can take your device out on the road.  Continue with Save?", "Confirm Save and Sync to JamMan?");
		if( ! doConfirm )
		{
			return;
		}
		
		// dispose of the library playback, it may intefere with the copy operation, and it's buggy as hell anyway...
		mLibraryAudioHelper.DeInit();
		
		// write the file to disk on "save"
		string whyItFailed;
		if( ! mLibrary.SaveJamManSyncFile( mJamManConnectionInfo, out whyItFailed ) )
		{
			MessagePopup("Failed to save JMCSync.xml file to the device. Save process terminated. Details: " + whyItFailed, "No JamMan Connection", true);
			return;
		}
			
		// just in case the JMCSync didn't get moved off of the device, disable the toolbar during this action
		EnableToolBars(false);
		
		bool wasSaved = mLibrary.SaveAllToJamMan(mJamManConnectionInfo, out whyItFailed, PercentDoneMessage);
		if( ! wasSaved )
		{
			MessagePopup("Sorry, the save process failed!  Details: " + whyItFailed, "Save to JamMan Failed", true);
		}
		
		// restore ability to use toolbars as usual
		EnableToolBars(true);
		PercentDoneMessage("Ready.", 0);
		if( wasSaved )
		{
			bool closeJamManDevice = Confirm("Your device is now ready for the road.  Do you want to close the connection now?", "Save Success - Confirm Close Device");
			if( closeJamManDevice )
			{
				CloseCurrentJamManConnection();
			}
		}
	}
	
	/// <summary>
	/// Device controls follow the argument, while library controls are set again from the library's
	/// loaded state rather than from the argument.
	/// </summary>
	private void EnableToolBars( bool enable )
	{
		ShowJamManLoadedState(enable);
		ShowLibraryLoadedState();
	}
	
	/// <summary>
	/// Enables or disables every device-related action, the slot toolbar and the slot tree
	/// together.
	/// </summary>
	private void ShowJamManLoadedState( bool enable )
	{
		ctrlSyncToJamMan.Sensitive = enable;
		ctrlJamManConnectionProps.Sensitive = enable;
		ctrlSaveToJamMan.Sensitive = enable;
		ctrlCloseJamMan.Sensitive = enable;
		ctrlJamManSlotToolbar.Sensitive = enable;
		ctrlLoopTree.Sensitive = enable;
	}
	
	/// <summary>
	/// Derives the library controls from whether a library is loaded: create and open are available
	/// only without a library, everything else only with one. The name label shows the library name
	/// with its folder as tooltip, or "[No Library Loaded]".
	/// </summary>
	private void ShowLibraryLoadedState()
	{
		bool enable = mLibrary != null && mLibrary.IsLoaded;
		ctrlCreateNewLibrary.Sensitive = ! enable;
		ctrlOpenExistingLibrary.Sensitive = ! enable;
		ctrlLibraryProperties.Sensitive = enable;
		ctrlCloseLibrary.Sensitive = enable;
		ctrlPlayLibraryItem.Sensitive = enable;
		ctrlStopLibraryItem.Sensitive = enable;
		ctrlLibEditToolBar.Sensitive = enable;
		ctrlFilterSearchLibrary.Sensitive = enable;
		
		if( enable )
		{
			ctrlLibraryNameLabel.Text = mLibrary.LibraryInfo.Name;
			ctrlLibraryNameLabel.TooltipText = mSettings.LibraryPath;
		}
		else
		{
			ctrlLibraryNameLabel.Text = "[No Library Loaded]";
		}
		ctrlLibraryTree.Sensitive = enable;
		ctrlFilterClearBtn.Sensitive = enable;
		ctrlLoopitemDetailsWidget.Sensitive = enable;
	}
	
	/// <summary>
	/// Resets every slot to empty, marks the connection modified and writes the sync file at once;
	/// if the write fails the slot tree is not reloaded and a warning is shown.
	/// </summary>
	protected void HandleSetAllJamManSlotsEmpty()
	{
		if( mJamManConnectionInfo == null )
		{
			MessagePopup("There's no JamMan currently connected.", "Connection Required", true);
			return;
		}
		if( mSettings.ConfirmSlotCopy )
		{
			bool doSetEmpty = Confirm("Are you REALLY sure you want to make all JamMan slots empty?  This action cannot (currently) be undone!", "Confirm");
			if( ! doSetEmpty )
			{
				return;
			}
		}
		mJamManConnectionInfo.InitEmptySlots();
		mJamManConnectionInfo.IsModified = true; // make sure we remember its a change...
		// write the file to disk now, just in case?
		string whyItFailed;
		if( ! mLibrary.SaveJamManSyncFile(mJamManConnectionInfo, out whyItFailed) )
		{
			MessagePopup("BETA EXCEPTION: HandleSetAllJamManSlotsEmpty failed to save the JMCSync.xml file to the device!  Details: " + whyItFailed, "Exception Handled", true);
			return;
		}
		
		// update the jamman display
		ReloadJamManSlots();
	}
	
	/// <summary>
	/// Writes the library report to the HTML file named in settings and opens it with xdg-open.
	/// WaitForExit blocks the GUI thread until the xdg-open process ends; nothing happens when no
	/// library is loaded.
	/// </summary>
	protected void HandlePrintLibraryReport()
	{
		try
		{
			// don't print if no library is current
			if( ! mLibrary.IsLoaded )
			{
				return;
			}
			
			bool ok = mLibrary.GenerateLibraryReport(mSettings.JMCLibraryHtmlFullFileName);
			if( ok )
			{
				// execute the target
				Process process = new Process();
				process.EnableRaisingEvents=false;
				// Mono 6.8 never falls back to xdg-open itself: hand the target to it
				process.StartInfo.FileName = "xdg-open";
				// The path is wrapped in quotes so a file name containing spaces reaches xdg-open
				// as one argument.
				process.StartInfo.Arguments = "\"" + mSettings.JMCLibraryHtmlFullFileName + "\"";
				process.Start();
				process.WaitForExit();
			}
			else
			{
				MessagePopup("Failed to generated library report.", "Error", true);
			}
		}

		catch
		{
			MessagePopup("BETA EXCEPTION: OnCtrlPrintLibraryActivated threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}
	}
	
	/// <summary>
	/// Same flow as the library report, but for the connected device's slots; nothing happens
	/// without a connection.
	/// </summary>
	protected void HandlePrintJamManReport()
	{
		try
		{
			if( mJamManConnectionInfo == null )
			{
				return;
			}
			
			bool ok = mLibrary.GenerateJamManReport(mJamManConnectionInfo, mSettings.JamManSetHtmlFullFileName);
			if( ok )
			{
				// execute the target
				Process process = new Process();
				process.EnableRaisingEvents=false;
				// Mono 6.8 never falls back to xdg-open itself: hand the target to it
				process.StartInfo.FileName = "xdg-open";
				process.StartInfo.Arguments = "\"" + mSettings.JamManSetHtmlFullFileName + "\"";
				process.Start();
				process.WaitForExit();
			}
			else
			{
				MessagePopup("Failed to generated JamMan report.", "Error", true);
			}
		}
		
		catch
		{
			MessagePopup("BETA EXCEPTION: OnCtrlPrintJamManSlotsActivated threw an exception! Not sure why or what it means, but it happened!", "Exception Handled", true);
		}	
	}
	
	/// <summary>
	/// Shows the library properties dialog; on Ok the control states are refreshed so a changed
	/// library name appears in the label.
	/// </summary>
	protected void HandleShowLibraryProperties()
	{
		if( ! mLibrary.IsLoaded )
		{
			MessagePopup("No library is currently loaded.", "No Library Open", true);
			return;
		}
		LibraryPropertiesDialog dlg = new LibraryPropertiesDialog();
		dlg.DisplayDetails(mLibrary.LibraryInfo, mSettings.LibraryPath);
		int response = dlg.Run();
		dlg.Destroy();
		if( response == (int)ResponseType.Ok )
		{
			ShowLibraryLoadedState(); // in case library name was changed
		}
	}
	
	/// <summary>
	/// Returns true only when the options dialog was accepted, after refreshing the connection
	/// label; false when there is no connection or the dialog was cancelled.
	/// </summary>
	protected bool HandleShowConnectionOptions()
	{
		if( mJamManConnectionInfo == null )
		{
			return false;
		}
		ConnectionOptionsDialog dlg = new ConnectionOptionsDialog();
		dlg.DisplayDetails(mJamManConnectionInfo, mLibrary);
		int response = dlg.Run();
		dlg.Destroy();
		if( response == (int)ResponseType.Ok )
		{
			DisplayConnectionInfo();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Updates device control sensitivity and the connection label; a connection with an empty name
	/// is shown as "[Unnamed JamMan]", with its full path as tooltip.
	/// </summary>
	protected void DisplayConnectionInfo()
	{
		ShowJamManLoadedState( mJamManConnectionInfo != null );
		if( mJamManConnectionInfo != null )
		{
			string displayName = string.IsNullOrEmpty(mJamManConnectionInfo.ConnectionName) ? "[Unnamed JamMan]" : mJamManConnectionInfo.ConnectionName;
			ctrlConnectionInfoLabel.Text = displayName;
			ctrlConnectionInfoLabel.TooltipText = mJamManConnectionInfo.JamManFullPath;
		}
		else
		{
			ctrlConnectionInfoLabel.Text = "[No JamMan Connection]";
		}
	}
	
	/// <summary>
	/// Any non-empty text, even spaces alone, puts the filter model on the tree and marks filtering
	/// active, which disables the edit toolbar; Refilter then re-runs OnFilterLibraryTree for every
	/// row.
	/// </summary>
	protected void HandleFilterLibraryTextChanged()
	{
		// revert tree to original store
		mIsFilteringLibrary = ctrlFilterSearchLibrary.Text.Length > 0;
		if( mIsFilteringLibrary )
		{
			ctrlLibraryTree.Model = mLibraryTreeFilter;
		}
		else
		{
			ctrlLibraryTree.Model = mLibraryTreeStore;
		}
		ctrlLibEditToolBar.Sensitive = ! mIsFilteringLibrary; // library editing is disabled while a filter is active
		mLibraryTreeFilter.Refilter();
	}
}
