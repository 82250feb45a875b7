/*
 * Keeps a loop library and syncs it with a JamMan device folder. The library is an XML catalog of
 * items, and each item's audio is stored as "<Id>.wav" in the catalog's own folder. The device
 * holds LOOPnn subfolders, each with LOOP.WAV and LOOP.XML, plus a JMCSync.xml that records which
 * library item fills each slot. Load must succeed first, because it sets the root folder that
 * every add, import and copy writes into. Device reads and imports fill the slots on the
 * JamManConnectInfo, and SaveAllToJamMan and SaveJamManSyncFile write those slots back out. Long
 * operations report progress through the ShowStatus callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Web;

namespace JamManClassicLib
{
    /// <summary>
    /// Holds one loaded library in memory; all instance methods share the four fields below, and
    /// Close or a failed Load returns them to the unloaded state.
    /// </summary>
    public class JMCLibrary
    {
        /// <summary>
        /// Catalog header (name, version, id, mono-conversion flag); its LibraryId is what ties a
        /// device's JMCSync.xml to this library.
        /// </summary>
        private JMCLibraryInfo mLibraryInfo = new JMCLibraryInfo();
        /// <summary>
        /// Items in display order; SwapUp, SwapDown and the report's Order column all follow this
        /// list's sequence.
        /// </summary>
        private List<JMCLibraryItem> mLibraryItems = new List<JMCLibraryItem>();

        /// <summary>
        /// Set only by a successful Load; GetAudioFileFullPath returns an empty string while this
        /// is false.
        /// </summary>
        private bool mIsLibraryLoaded = false;
        /// <summary>
        /// Folder of the loaded catalog file; every item's audio lives here as "&lt;Id&gt;.wav",
        /// and adding or importing needs it set.
        /// </summary>
        private string mCurrenLibraryRootPath = "";

        public JMCLibrary() { }

        /// <summary>
        /// Resets the same four fields as ResetToUnloadedLibrary, so a closed library reports
        /// IsLoaded false and has no items or root path.
        /// </summary>
        public void Close()
        {
            mIsLibraryLoaded = false;
            mLibraryInfo = new JMCLibraryInfo();
            mLibraryItems = new List<JMCLibraryItem>();
            mCurrenLibraryRootPath = "";
        }

        public bool IsLoaded { get { return mIsLibraryLoaded; } }
        public JMCLibraryInfo LibraryInfo { get { return mLibraryInfo; } }
        public List<JMCLibraryItem> LibraryItems { get { return mLibraryItems; } }

        /// <summary>
        /// Linear search by Id that returns the first match; an empty or unmatched id gives null,
        /// which callers treat as "no library item for this slot".
        /// </summary>
        public JMCLibraryItem FindItem(string id)
        {
            if (mLibraryItems == null || mLibraryItems.Count == 0) return null;

            foreach (JMCLibraryItem item in mLibraryItems)
            {
                if (item.Id == id) return item;
            }

            return null;
        }

        /// <summary>
        /// Replaces the device's loop folders with the connection's current slots, copying each
        /// item's WAV from the library root and writing its LOOP.XML, then saves the setup file.
        /// The context text tracks the current phase so that the error message says where a failure
        /// happened.
        /// </summary>
        public bool SaveAllToJamMan(JamManConnectInfo connectionInfo, out string errorMessage, ShowStatus showStatus)
        {
            errorMessage = "";
            bool isSuccess = false;
            string context = "";

            try
            {
                // Both the sync file and the device folder must already exist; nothing is deleted
                // unless these checks pass.
                context = "Validating required information.";
                if (!File.Exists(connectionInfo.JMCSyncFullPathFile))
                {
                    throw new Exception("No JMCSync.xml file detected on the device: " + connectionInfo.JMCSyncFullPathFile);
                }
                if (!Directory.Exists(connectionInfo.JamManFullPath))
                {
                    throw new Exception("Could not find JamMan directory: " + connectionInfo.JamManFullPath);
                }

                // Every subfolder of the device folder is emptied of its files and then removed;
                // Directory.Delete here is non-recursive, so a subfolder that itself holds folders
                // throws and ends in the catch.
                context = "Clearing existing content from device...";
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(connectionInfo.JamManFullPath);
                System.IO.DirectoryInfo[] dirs = di.GetDirectories();
                double percentComplete = 0;
                double completed = 0;

                foreach (System.IO.DirectoryInfo dir in dirs)
                {
                    completed += 1;
                    // Progress is the fraction of folders handled, e.g. the 2nd of 4 folders
                    // reports 0.5.
                    percentComplete = (completed / dirs.Length);
                    showStatus("Clearing directory: " + dir.Name, percentComplete);

                    System.IO.FileInfo[] fis = dir.GetFiles();
                    foreach (System.IO.FileInfo fi in fis)
                    {
                        System.IO.File.Delete(fi.FullName);
                    }
                    System.IO.Directory.Delete(dir.FullName);
                }

                percentComplete = 0;
                context = "Re-writing all loop and data to device";
                // Slots are walked by zero-based index, but the folder name uses the slot's own
                // SlotNumber, so slot 7 writes to "LOOP07".
                for (int i = 0; i < connectionInfo.SlotCount; i++)
                {
                    JamManSlotInfo slotCopy = connectionInfo.SlotFromIndex(i);
                    // Progress is reported before the empty check, so empty slots still advance
                    // the bar, e.g. index 2 of 4 slots reports 0.75.
                    percentComplete = ((i + 1.0) / connectionInfo.SlotCount);
                    showStatus("Copying files to slot: " + slotCopy.SlotNumber, percentComplete);

                    // An empty slot keeps no folder, because all folders were removed above.
                    if (slotCopy.IsEmpty) continue;

                    string loopDir = string.Format("LOOP{0:00}", slotCopy.SlotNumber);
                    string dir2Write = System.IO.Path.Combine(connectionInfo.JamManFullPath, loopDir);
                    System.IO.Directory.CreateDirectory(dir2Write);
                    if (!System.IO.Directory.Exists(dir2Write))
                    {
                        throw new Exception("Failed to create directory: " + dir2Write);
                    }
                    string src = System.IO.Path.Combine(mCurrenLibraryRootPath, slotCopy.LibraryId + ".wav");
                    string dest = System.IO.Path.Combine(dir2Write, "LOOP.WAV");
                    // Copy errors come back only through errorMessage, so the existence check
                    // below decides failure; the last copy message is also included in the final
                    // error text.
                    FileCopyAsync(src, dest, showStatus, out errorMessage);

                    if (!File.Exists(dest))
                    {
                        throw new Exception("Failed to copy loop WAV file to device: " + dest);
                    }

                    string xmlDest = System.IO.Path.Combine(dir2Write, "LOOP.XML");
                    XmlDocument loopDoc = new XmlDocument();
                    // Loop settings are serialized and parsed back into XmlDocument, so malformed
                    // XML from ToXML throws here rather than being written.
                    loopDoc.LoadXml(slotCopy.LoopInfo.ToXML());
                    loopDoc.Save(xmlDest);

                    if (!File.Exists(xmlDest))
                    {
                        throw new Exception("Failed to copy loop info file to device: " + xmlDest);
                    }
                }

                //write setup file
                connectionInfo.SaveSetupFileOnDevice();
                // The device now matches the slots, so the connection is marked unmodified only
                // after every slot and the setup file were written.
                connectionInfo.IsModified = false;
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // Combines the last copy message, the exception text and the phase, e.g. "Error:
                // Details: Could not find JamMan directory: ... Context: Validating required
                // information.".
                errorMessage = string.Format("Error: {0} Details: {1}  Context: {2}", errorMessage, ex.Message, context);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Turns a loop found on the device into a new library item: it gets a fresh GUID, a dated
        /// "NEW LOOP" name, the device WAV's size, and loop settings from the device XML. The WAV
        /// is copied into the library as "&lt;Id&gt;.wav". The item is added to the list only if
        /// that copy exists. On any failure libItem comes back null and the method returns false.
        /// </summary>
        public bool ImportDeviceCreatedLoop(out JMCLibraryItem libItem, JamManConnectInfo connectionInfo,
                                            string newLoopWavFullPath, string newLoopXmlFullPath, ShowStatus showStatus)
        {
            libItem = new JMCLibraryItem();
            libItem.Id = Guid.NewGuid().ToString();
            libItem.Name = string.Format("NEW LOOP {0:yyyy-MM-dd}", DateTime.Now);
            libItem.Desc = "This loop was detected as either a new or orphaned loop on the JamMan.";
            libItem.OrigSourceFile = newLoopWavFullPath;
            libItem.TimeStamp = DateTime.Now;

            bool isSuccess = false;

            try
            {
                FileInfo fiWav = new FileInfo(newLoopWavFullPath);
                libItem.Size = fiWav.Length;

                XmlDocument docXml = new XmlDocument();
                docXml.Load(newLoopXmlFullPath);
                // FromXML may give null for unreadable settings, in which case defaults are used
                // so the item still has loop info.
                libItem.LoopInfo = JamManLoopInfo.FromXML(docXml.InnerXml);

                if (libItem.LoopInfo == null)
                {
                    libItem.LoopInfo = JamManLoopInfo.CreateDefaultLoopInfo();
                }

                string destLibWavFile = Path.Combine(mCurrenLibraryRootPath, libItem.Id + ".wav");
                string _errorMessage;
                // Copy errors are discarded here; whether the destination file exists is the only
                // success test.
                FileCopyAsync(newLoopWavFullPath, destLibWavFile, showStatus, out _errorMessage);

                if (File.Exists(destLibWavFile))
                {
                    mLibraryItems.Add(libItem);
                    isSuccess = true;
                }
                else
                {
                    // An exception with no message just routes a failed copy into the catch that
                    // nulls libItem.
                    throw new Exception();
                }
            }
            catch
            {
                libItem = null;
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// True only when the device's JMCSync.xml carries a non-empty libraryId on its Loops node
        /// that equals this library's id; a missing file or node throws inside the try and yields
        /// false.
        /// </summary>
        public bool IsSameLibraryAsJamMan(JamManConnectInfo connectionInfo)
        {
            if (connectionInfo == null) return false;

            try
            {
                XmlDocument docSync = new XmlDocument();
                docSync.Load(connectionInfo.JMCSyncFullPathFile);

                XmlNode loopsNodes = docSync.SelectSingleNode("//JMCSync/Loops");

                string id = GetSafeAttributeString(loopsNodes.Attributes["libraryId"]);
                if (!string.IsNullOrEmpty(id) && id == mLibraryInfo.LibraryId)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Decides whether a device slot differs from its library item, so that a loop edited on
        /// the device can be imported. The out paths are filled before any early return, so callers
        /// get the device file locations even when the answer is false. Missing device files or a
        /// missing library WAV mean "not changed".
        /// </summary>
        public bool WasSlotChangedOnTheRoad(int slotNumber, JMCLibraryItem libItem, JamManConnectInfo connectionInfo,
                                            out string currentLoopWavFullPath, out string currentLoopXmlFullPath,
                                            out JamManLoopInfo revisedLoopInfo, out string changeDetails)
        {
            currentLoopWavFullPath = string.Empty;
            currentLoopXmlFullPath = string.Empty;
            revisedLoopInfo = null;
            changeDetails = string.Empty;

            bool result = false;

            try
            {
                string loopDir = string.Format("LOOP{0:00}", slotNumber);
                currentLoopWavFullPath = Path.Combine(connectionInfo.JamManFullPath, loopDir, "LOOP.WAV");
                currentLoopXmlFullPath = Path.Combine(connectionInfo.JamManFullPath, loopDir, "LOOP.XML");
                if (!File.Exists(currentLoopWavFullPath) || !File.Exists(currentLoopXmlFullPath))
                {
                    return false;
                }

                string libWavFullPath = Path.Combine(mCurrenLibraryRootPath, libItem.Id + ".wav");
                if (!File.Exists(libWavFullPath))
                {
                    return false;
                }

                FileInfo fiLib = new FileInfo(libWavFullPath);
                FileInfo fiCurrLoop = new FileInfo(currentLoopWavFullPath);
                // Sizes within 100 bytes count as the same, e.g. 1,000,000 vs 1,000,050 is
                // unchanged but 1,000,000 vs 1,000,200 is a change.
                bool wavFileDifferent = Math.Abs(fiLib.Length - fiCurrLoop.Length) > 100;
                if (wavFileDifferent)
                {
                    changeDetails = "File size of loop changed from library version.";
                }

                // load up the new revised loop info
                XmlDocument docXml = new XmlDocument();
                docXml.Load(currentLoopXmlFullPath);
                // If FromXML gives null here, the comparisons below throw and the catch reports no
                // change.
                revisedLoopInfo = JamManLoopInfo.FromXML(docXml.InnerXml);

                // Tempo may drift by up to 1 before counting as a change, e.g. 120 vs 121 is equal
                // but 120 vs 121.5 is not; the other settings must match exactly.
                bool settingsChanged = revisedLoopInfo.LoopModeType != libItem.LoopInfo.LoopModeType ||
                                       revisedLoopInfo.TimeSignatureType != libItem.LoopInfo.TimeSignatureType ||
                                       revisedLoopInfo.RhythmType != libItem.LoopInfo.RhythmType ||
                                       revisedLoopInfo.StopModeType != libItem.LoopInfo.StopModeType ||
                                       Math.Abs(revisedLoopInfo.Tempo - libItem.LoopInfo.Tempo) > 1;
                if (settingsChanged)
                {
                    // When both checks fire, the two sentences are joined by two spaces in
                    // changeDetails.
                    if (changeDetails.Length > 0)
                    {
                        changeDetails += "  ";
                    }
                    changeDetails += "Loop details were revised (tempo, time sig, etc.).";
                }

                result = wavFileDifferent || settingsChanged;
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the connection's slots from the device's JMCSync.xml, matching each Loop node's
        /// id to a library item. When the device is in sync, it also imports loops that have no
        /// library item, and optionally loops that were revised on the device. Slots are numbered
        /// by the position of the Loop nodes in the file, starting at 1; the slot attribute is not
        /// read. A final status line reports success or the failing context with progress 0.
        /// </summary>
        public bool LoadFromJMCSync(JamManConnectInfo connectionInfo, JMCSettings settings, ShowStatus showStatus)
        {
            bool isSuccess = false;
            double percentComplete = 0.1;
            string context = "Reading JMCSync info...";
            if (connectionInfo == null) return false;

            try
            {
                showStatus(context, percentComplete);
                // Slots start empty so that any slot not set below, including slots past the last
                // Loop node, stays empty.
                connectionInfo.InitEmptySlots();

                XmlDocument docSync = new XmlDocument();
                docSync.Load(connectionInfo.JMCSyncFullPathFile);

                // load the JMCSync node as the root container
                XmlNode rootNode = docSync.SelectSingleNode("//JMCSync");
                if (rootNode == null)
                {
                    throw new Exception("No JMCSync root node defined.");
                }

                connectionInfo.ConnectionName = GetSafeAttributeString(rootNode.Attributes["connectionName"]);
                // The stored flag is inverted, so a missing or unparseable inSync attribute reads
                // as false and marks the connection modified.
                connectionInfo.IsModified = !GetSafeAttributeBool(rootNode.Attributes["inSync"]);

                // get the diff slots defined in the sync file
                XmlNodeList loopNodes = docSync.SelectNodes("//JMCSync/Loops/Loop");
                if (loopNodes == null || loopNodes.Count == 0)
                {
                    throw new Exception("No JMCSync loops defined.");
                }

                int slotNumber = 0;
                // Captured once before the loop, so imports during the loop do not change which
                // branches run.
                bool inSync = connectionInfo.InSync;
                foreach (XmlNode loopNode in loopNodes)
                {
                    slotNumber += 1;
                    // With 3 Loop nodes, progress goes 0.333, 0.667, 1.0; adding 0.0 forces
                    // floating-point division.
                    percentComplete = (slotNumber / (loopNodes.Count + 0.0));
                    context = string.Format("Loading slot {0:00} details", slotNumber);
                    showStatus(context, percentComplete);

                    string libId = GetSafeAttributeString(loopNode.Attributes["id"]);
                    JMCLibraryItem item = FindItem(libId);
                    // An unknown or blank id can still produce an item, but only when the device
                    // is in sync and the slot folder holds both loop files.
                    if (string.IsNullOrEmpty(libId) || item == null)
                    {
                        if (inSync)
                        {
                            // see if a wave file was just written to the loop directory
                            string loopDir = string.Format("LOOP{0:00}", slotNumber);
                            string wavLoopFile = Path.Combine(connectionInfo.JamManFullPath, loopDir, "LOOP.WAV");
                            string xmlLoopFile = Path.Combine(connectionInfo.JamManFullPath, loopDir, "LOOP.XML");
                            if (File.Exists(wavLoopFile) && File.Exists(xmlLoopFile))
                            {
                                context = string.Format("New device created loop detected - importing into Slot {0}", slotNumber);
                                showStatus(context, percentComplete);
                                // create a new library item for this new loop and
                                // make sure to copy the wav file under the library directory
                                ImportDeviceCreatedLoop(out item, connectionInfo, wavLoopFile, xmlLoopFile, showStatus);
                            }
                        }

                        // An unresolved slot is marked empty and skipped, so later code always has
                        // an item.
                        if (item == null)
                        {
                            connectionInfo.SetEmptySlot(slotNumber);
                            continue;
                        }
                    }

                    // proceed if we have an item or we didn't import anything new
                    if (item == null)
                    {
                        connectionInfo.SetEmptySlot(slotNumber);
                        continue;
                    }

                    // An item with no name takes its name, description, source, timestamp and size
                    // from the sync file's attributes.
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        item.Name = GetSafeAttributeString(loopNode.Attributes["name"]);
                        item.Desc = GetSafeAttributeString(loopNode.Attributes["desc"]);
                        item.OrigSourceFile = GetSafeAttributeString(loopNode.Attributes["originfile"]);
                        item.TimeStamp = GetSafeAttributeDateTime(loopNode.Attributes["timestamp"]);
                        item.Size = GetSafeAttributeLong(loopNode.Attributes["size"]);
                    }

                    // determine if this slot has been changed on the road/studio if connected
                    string changeDetails, currentLoopWavFullPath, currentLoopXmlFullPath;
                    JamManLoopInfo revisedInfo;
                    // Only runs for in-sync devices with the setting on; the revised loop becomes
                    // a separate library item, while this slot still points at the original item
                    // built below.
                    if (inSync && settings.DetectAndImportModifiedSlots &&
                        WasSlotChangedOnTheRoad(slotNumber, item, connectionInfo,
                                                out currentLoopWavFullPath, out currentLoopXmlFullPath, out revisedInfo, out changeDetails))
                    {
                        context = string.Format("Revised loop on device - importing into into library {0}", slotNumber);
                        showStatus(context, percentComplete);
                        JMCLibraryItem revisedItem;
                        if (ImportDeviceCreatedLoop(out revisedItem, connectionInfo, currentLoopWavFullPath, currentLoopXmlFullPath, showStatus))
                        {
                            // The new item's name and description are derived from the original,
                            // e.g. "Bass (Revised <short date>)" and "<desc> *** File size of loop
                            // changed from library version.".
                            revisedItem.Name = item.Name + " (Revised " + DateTime.Now.ToShortDateString() + ")";
                            revisedItem.Desc = item.Desc + " *** " + changeDetails;
                        }
                    }

                    // The slot records the library id and shares the item's LoopInfo object rather
                    // than a separate copy.
                    JamManSlotInfo slotInfo = new JamManSlotInfo();
                    slotInfo.LibraryId = item.Id;
                    slotInfo.SlotNumber = slotNumber;
                    slotInfo.LoopInfo = item.LoopInfo;
                    slotInfo.IsEmpty = false;
                    connectionInfo.SetSlot(slotInfo);
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                context = string.Format("{0} - Details: {1}", context, ex.Message);
                isSuccess = false;
            }
            finally
            {
                if (isSuccess)
                {
                    showStatus("JMCSync successfully loaded!", 0);
                }
                else
                {
                    showStatus("JMCSync load failed.  Details: " + context, 0);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Conversion is wanted only when the library's ConvertWAVToMono flag is set and the file
        /// is not already 16-bit, mono, 44100 Hz; any error reading the format gives false, so the
        /// file is copied as is.
        /// </summary>
        private bool NeedsConverting(string sourceFile)
        {
            try
            {
                // see if we even want to convert
                if (!mLibraryInfo.ConvertWAVToMono)
                {
                    return false;
                }

                WAVFormat fmt = WAVFile.GetAudioFormat(sourceFile);
                bool needsConvert = fmt.BitsPerSample != 16 || fmt.IsStereo || fmt.SampleRateHz != 44100;
                return needsConvert;
            }
            catch { }

            return false;
        }        

        /// <summary>
        /// Brings every loop on a device that has no JMCSync.xml into the library. For each LOOPnn
        /// folder it creates a new item, takes loop settings from LOOP.XML or defaults, and
        /// converts or copies LOOP.WAV into the library. It then fills the matching slot and
        /// finally writes a new sync file.
        /// </summary>
        public bool ImportFromUnmanagedDevice(JamManConnectInfo connectionInfo, ShowStatus showStatus)
        {
            bool isSuccess = false;
            double percentComplete = 0.1;
            string context = "Reading looper info...";
            string errorMessage = string.Empty;

            try
            {
                showStatus(context, percentComplete);
                connectionInfo.InitEmptySlots();

                string[] loopDirs = System.IO.Directory.GetDirectories(connectionInfo.JamManFullPath);
                // Ordinal sort makes the folder order predictable, e.g. LOOP02 before LOOP10
                // because the numbers are zero-padded.
                Array.Sort(loopDirs, StringComparer.Ordinal);
                if (loopDirs == null || loopDirs.Length == 0)
                {
                    // create a sample list for loop one searching.. then loop 02, etc. for 99 slots.
                    loopDirs = new string[connectionInfo.SlotCount];
                    for (int i = 0; i < loopDirs.Length; i++)
                    {
                        loopDirs[i] = string.Empty;
                    }
                }

                int slotNumber = 0;
                foreach (string dir in loopDirs)
                {
                    slotNumber += 1;
                    // a loop folder's name gives its slot (LOOP01 to LOOP99); any other folder holds no loop
                    string dirName = System.IO.Path.GetFileName(dir);
                    // Folders not named LOOP followed by a number are skipped; for a real folder
                    // the parsed number replaces the counter, e.g. "LOOP05" gives slot 5 whatever
                    // its position, while blank entries keep the counter 1, 2, 3 and so on.
                    if (dir != string.Empty && !(dirName.StartsWith("LOOP", StringComparison.Ordinal) && int.TryParse(dirName.Substring(4), out slotNumber))) continue;
                    // Numbers outside 1..SlotCount, such as LOOP00, are ignored rather than set.
                    if (slotNumber < 1 || slotNumber > connectionInfo.SlotCount) continue;

                    percentComplete = ((double)slotNumber / connectionInfo.SlotCount);
                    context = string.Format("Importing loop to slot {0:00}", slotNumber);
                    showStatus(context, percentComplete);

                    string loopFile = System.IO.Path.Combine(dir, "LOOP.WAV");

                    // Blank entries and loop folders without LOOP.WAV become empty slots.
                    if (string.IsNullOrEmpty(dir) || !System.IO.File.Exists(loopFile))
                    {
                        connectionInfo.SetEmptySlot(slotNumber);
                        continue;
                    }

                    JMCLibraryItem libItem = new JMCLibraryItem();
                    System.IO.FileInfo finfo = new System.IO.FileInfo(loopFile);

                    libItem.Id = Guid.NewGuid().ToString();
                    // The imported item is named after its slot, e.g. slot 3 becomes "LOOP03".
                    libItem.Name = string.Format("LOOP{0:00}", slotNumber);
                    libItem.Desc = "";
                    libItem.OrigSourceFile = loopFile;
                    libItem.TimeStamp = DateTime.Now;
                    libItem.Size = finfo.Length;

                    context = string.Format("Importing LOOP.XML for slot {0:00}", slotNumber);
                    string loopInfoFile = System.IO.Path.Combine(dir, "LOOP.XML");
                    XmlDocument docXml;
                    if (System.IO.File.Exists(loopInfoFile))
                    {
                        docXml = new XmlDocument();
                        docXml.Load(loopInfoFile);
                        // A missing LOOP.XML or one that FromXML cannot read both fall back to the
                        // default loop settings.
                        libItem.LoopInfo = JamManLoopInfo.FromXML(docXml.InnerXml) ?? JamManLoopInfo.CreateDefaultLoopInfo();
                    }
                    else
                    {
                        libItem.LoopInfo = JamManLoopInfo.CreateDefaultLoopInfo();
                    }

                    context = string.Format("Importing LOOP.WAV to slot {0:00}", slotNumber);
                    string libFile = libItem.Id + ".wav";
                    string libFileFull = Path.Combine(mCurrenLibraryRootPath, libFile);
                    // Conversion writes a 16-bit mono file; otherwise the WAV is copied byte for
                    // byte.
                    if (NeedsConverting(loopFile))
                    {
                        WAVFileConvertAndCopyAsync(loopFile, libFileFull, 16, false, showStatus);
                    }
                    else
                    {
                        FileCopyAsync(loopFile, libFileFull, showStatus, out errorMessage);
                    }

                    // potential error here.. need to make sure it copies now!
                    if (System.IO.File.Exists(libFileFull))
                    {
                        mLibraryItems.Add(libItem);

                        JamManSlotInfo slotInfo = new JamManSlotInfo();
                        slotInfo.LibraryId = libItem.Id;
                        slotInfo.SlotNumber = slotNumber;
                        slotInfo.LoopInfo = libItem.LoopInfo;
                        slotInfo.IsEmpty = false;
                        connectionInfo.SetSlot(slotInfo);
                    }
                    else
                    {
                        // One failed copy aborts the whole import; items added for earlier slots
                        // stay in the library.
                        throw new Exception("Failed to copy WAV to " + libFileFull);
                    }
                }

                // Set before saving the sync file, so the file reflects the freshly imported
                // state.
                connectionInfo.IsModified = false;

                context = "Attempting to save JMCSync.xml to device.";
                if (!SaveJamManSyncFile(connectionInfo, out errorMessage))
                {
                    throw new Exception("Save failed.  Details: " + errorMessage);
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                context = string.Format("Error: {0} Context: {1} Details: {2}", errorMessage, context, ex.Message);
                isSuccess = false;
            }
            finally
            {
                if (isSuccess)
                {
                    showStatus("Import successfully completed!", 0);
                }
                else
                {
                    showStatus("Import failed.  Details: " + context, 0);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Imports a device described by a LooperTools.xml file. Each loop node, in document order,
        /// maps to LOOP01, LOOP02 and so on. The node's desc attribute becomes the item name, and
        /// the WAV and loop settings are taken from the matching device folder. As with the
        /// unmanaged import, it finishes by writing a new sync file.
        /// </summary>
        public bool ImportFromLooperTools(JamManConnectInfo connectionInfo, ShowStatus showStatus)
        {
            bool isSuccess = false;
            double percentComplete = 0.1;
            string context = "Reading looper tools info...";
            string errorMessage = string.Empty;

            try
            {
                showStatus(context, percentComplete);
                connectionInfo.InitEmptySlots();                

                XmlDocument docTools = new XmlDocument();
                docTools.Load(connectionInfo.LooperToolsFullPathFile);

                XmlNodeList loopNodes = docTools.SelectNodes("//root/loops/loop");
                // An empty tools file is reported as a failure and no sync file is written.
                if (loopNodes == null || loopNodes.Count == 0)
                {
                    throw new Exception("There are no loop definitions in the LooperTools.xml file.  "
                        + "You should rename the LooperTools.xml file and try connecting to the device again.");
                }

                int slotNumber = 0;
                foreach (XmlNode loopNode in loopNodes)
                {
                    slotNumber += 1;
                    percentComplete = (slotNumber / (loopNodes.Count + 0.0));
                    context = string.Format("Importing slot {0:00} details", slotNumber);
                    showStatus(context, percentComplete);


                    string loopDir = string.Format("LOOP{0:00}", slotNumber);
                    string dirLoop = System.IO.Path.Combine(connectionInfo.JamManFullPath, loopDir);
                    string fileLoopXml = System.IO.Path.Combine(dirLoop, "LOOP.XML");
                    string fileLoopWav = System.IO.Path.Combine(dirLoop, "LOOP.WAV");
                    // Only the WAV is required; a slot folder without LOOP.WAV becomes an empty
                    // slot.
                    if (!System.IO.File.Exists(fileLoopWav))
                    {
                        connectionInfo.SetEmptySlot(slotNumber);
                        continue;
                    }

                    JMCLibraryItem libItem = new JMCLibraryItem();
                    libItem.Id = Guid.NewGuid().ToString();
                    libItem.Name = GetSafeAttributeString(loopNode.Attributes["desc"]);
                    libItem.Desc = "";

                    // A blank desc marks a loop the tools file did not describe, so it gets a
                    // dated "NEW LOOP" name and takes its timestamp and size from the device file.
                    if (libItem.Name == string.Empty)
                    {
                        // create a new loop name b/c its something we detected
                        libItem.Name = string.Format("NEW LOOP {0:yyyy-MM-dd}", DateTime.Now);
                        libItem.Desc = "This loop was detected as either a new or orphaned loop on the JamMan.";
                        FileInfo fi = new FileInfo(fileLoopWav);
                        libItem.OrigSourceFile = fileLoopWav;
                        libItem.TimeStamp = fi.CreationTime;
                        libItem.Size = fi.Length;
                    }
                    else
                    {
                        // A described loop keeps the source path, timestamp and size recorded in
                        // the tools file; missing attributes give empty, DateTime.MinValue and 0.
                        libItem.OrigSourceFile = GetSafeAttributeString(loopNode.Attributes["srcpath"]);
                        libItem.TimeStamp = GetSafeAttributeDateTime(loopNode.Attributes["timestamp"]);
                        libItem.Size = GetSafeAttributeLong(loopNode.Attributes["size"]);
                    }

                    context = string.Format("Importing LOOP.XML to slot {0:00}", slotNumber);

                    if (System.IO.File.Exists(fileLoopXml))
                    {
                        XmlDocument docLoopXml = new XmlDocument();
                        docLoopXml.Load(fileLoopXml);
                        libItem.LoopInfo = JamManLoopInfo.FromXML(docLoopXml.InnerXml);
                    }

                    // Covers both a missing LOOP.XML and one that FromXML could not read.
                    if (libItem.LoopInfo == null)
                    {
                        libItem.LoopInfo = JamManLoopInfo.CreateDefaultLoopInfo();
                    }

                    context = string.Format("Importing LOOP.WAV to slot {0:00}", slotNumber);
                    string libFile = libItem.Id + ".wav";
                    string libFileFull = Path.Combine(mCurrenLibraryRootPath, libFile);
                    // No mono conversion happens on this path; the device WAV is copied unchanged.
                    FileCopyAsync(fileLoopWav, libFileFull, showStatus, out errorMessage);

                    // potential error here.. need to make sure it copies now!
                    if (System.IO.File.Exists(libFileFull))
                    {
                        mLibraryItems.Add(libItem);

                        JamManSlotInfo slotInfo = new JamManSlotInfo();
                        slotInfo.LibraryId = libItem.Id;
                        slotInfo.SlotNumber = slotNumber;
                        slotInfo.LoopInfo = libItem.LoopInfo;
                        slotInfo.IsEmpty = false;
                        connectionInfo.SetSlot(slotInfo);
                    }
                    else
                    {
                        throw new Exception("Failed to copy WAV file to " + libFileFull);
                    }
                }

                connectionInfo.IsModified = false;

                context = "Attempting to save the JMCSync.xml to the device.";
                if (!SaveJamManSyncFile(connectionInfo, out errorMessage))
                {
                    throw new Exception("Save failed.  Details: " + errorMessage);
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                context = string.Format("Error: {0} Context: {1} Details: {2}", errorMessage, context, ex.Message);
                isSuccess = false;
            }
            finally
            {
                if (isSuccess)
                {
                    showStatus("Import successfully completed!", 0);
                }
                else
                {
                    showStatus("Import failed.  Details: " + context, 0);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Rewrites the device's JMCSync.xml from the connection's slots and this library's id,
        /// writing one Loop element per slot index. The old file is deleted first and must really
        /// be gone before the new text is built. The built text is parsed with LoadXml before
        /// saving, so it must be well-formed XML. Returns false with errorMessage set on any
        /// failure, or false with an empty message for a null connection.
        /// </summary>
        public bool SaveJamManSyncFile(JamManConnectInfo connectionInfo, out string errorMessage)
        {
            errorMessage = "";
            bool isSuccess = false;
            if (connectionInfo == null) return false;

            try
            {
                if (System.IO.File.Exists(connectionInfo.JMCSyncFullPathFile))
                {
                    System.IO.File.Delete(connectionInfo.JMCSyncFullPathFile);
                }

                if (System.IO.File.Exists(connectionInfo.JMCSyncFullPathFile))
                {
                    throw new Exception("Unable re-write the JMCSync.xml file on the JamMan device!");
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The bool is written by its default formatting ("True" or "False"), which
                // bool.TryParse in GetSafeAttributeBool reads back when the file is loaded.
                sb.AppendFormat(@"<JMCSync connectionName=""{0}"" inSync=""{1}"">", HttpUtility.HtmlEncode(connectionInfo.ConnectionName), connectionInfo.InSync);
                sb.AppendLine();
                sb.AppendFormat("\t<Loops libraryId=\"{0}\">", this.LibraryInfo.LibraryId);
                sb.AppendLine();
                for (int i = 0; i < connectionInfo.SlotCount; i++)
                {
                    JamManSlotInfo info = connectionInfo.SlotFromIndex(i);
                    string name = "";
                    string desc = "";
                    long size = 0;
                    string origSource = "";
                    // A slot with no matching item, such as an empty slot, still gets a Loop
                    // element, with blank name and description and size 0.
                    JMCLibraryItem libItem = FindItem(info.LibraryId);
                    if (libItem != null)
                    {
                        name = libItem.Name;
                        desc = libItem.Desc;
                        size = libItem.Size;
                        origSource = libItem.OrigSourceFile;
                    }
                    // Text values are HTML-encoded so that quotes, ampersands and angle brackets
                    // in names cannot break the attribute syntax; GetSafeAttributeString decodes
                    // them again on load.
                    sb.AppendFormat(@"		<Loop id=""{0}"" slot=""{1}"" name=""{2}"" desc=""{3}"" size=""{4}"" originfile=""{5}"" />",
                        HttpUtility.HtmlEncode(info.LibraryId),
                        info.SlotNumber,
                        HttpUtility.HtmlEncode(name),
                        HttpUtility.HtmlEncode(desc),
                        size,
                        HttpUtility.HtmlEncode(origSource));
                    sb.AppendLine();
                }
                sb.AppendLine("	</Loops>");
                sb.AppendLine("</JMCSync>");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());

                doc.Save(connectionInfo.JMCSyncFullPathFile);
                connectionInfo.SetJamManFullPath(connectionInfo.JMCSyncFullPathFile);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Moves the item at libraryIndex one place earlier; libraryIndex must be at least 1 and
        /// below Count, or the list indexer throws. For example, index 2 trades places with index
        /// 1.
        /// </summary>
        public void SwapUp(int libraryIndex)
        {
            JMCLibraryItem temp = mLibraryItems[libraryIndex - 1];
            mLibraryItems[libraryIndex - 1] = mLibraryItems[libraryIndex];
            mLibraryItems[libraryIndex] = temp;
        }

        /// <summary>
        /// Moves the item at libraryIndex one place later; libraryIndex must be at least 0 and at
        /// most Count - 2, or the list indexer throws.
        /// </summary>
        public void SwapDown(int libraryIndex)
        {
            JMCLibraryItem temp = mLibraryItems[libraryIndex + 1];
            mLibraryItems[libraryIndex + 1] = mLibraryItems[libraryIndex];
            mLibraryItems[libraryIndex] = temp;
        }

        /// <summary>
        /// Removes the item from the list and then deletes its WAV; the file is deleted only when
        /// GetAudioFileFullPath finds it on disk, which also requires a loaded library. Returns
        /// false when the item is null or not in the list.
        /// </summary>
        public bool DeleteItem(JMCLibraryItem libItem)
        {
            if (libItem == null) return false;
            if (!mLibraryItems.Remove(libItem)) return false;
            string libFullPath = GetAudioFileFullPath(libItem.Id, true);
            if (!string.IsNullOrEmpty(libFullPath))
            {
                System.IO.File.Delete(libFullPath);
            }
            return true;
        }

        /// <summary>
        /// Builds "&lt;root&gt;/&lt;id&gt;.wav"; the result is empty for a blank id, an unloaded
        /// library, or a missing file when mustExist is true.
        /// </summary>
        public string GetAudioFileFullPath(string id, bool mustExist)
        {
            if (string.IsNullOrEmpty(id) || !mIsLibraryLoaded)
            {
                return string.Empty;
            }

            string file = id + ".wav";
            string fullPath = Path.Combine(mCurrenLibraryRootPath, file);

            if (mustExist && !File.Exists(fullPath))
            {
                return string.Empty;
            }

            return fullPath;
        }

        private void ResetToUnloadedLibrary()
        {
            mLibraryItems = new List<JMCLibraryItem>();
            mLibraryInfo = new JMCLibraryInfo();
            mCurrenLibraryRootPath = string.Empty;
            mIsLibraryLoaded = false;
        }

        /// <summary>
        /// Loads a catalog file, starting from a clean state. It needs exactly one JMCLibraryInfo
        /// node with a version, name and id. Any error, including those empty exceptions, resets
        /// everything, so the library is either fully loaded or not loaded at all. On success, the
        /// catalog's folder becomes the root for all item WAVs.
        /// </summary>
        public bool Load(string sourceFile)
        {
            ResetToUnloadedLibrary();

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sourceFile);

                XmlNodeList libraryInfoNodes = doc.SelectNodes("//JMCLibrary/JMCLibraryInfo");
                if (libraryInfoNodes != null && libraryInfoNodes.Count == 1)
                {
                    mLibraryInfo.Version = GetSafeAttributeString(libraryInfoNodes[0].Attributes["version"]);
                    mLibraryInfo.Name = GetSafeAttributeString(libraryInfoNodes[0].Attributes["name"]);
                    mLibraryInfo.Author = GetSafeAttributeString(libraryInfoNodes[0].Attributes["author"]);
                    mLibraryInfo.Credits = GetSafeAttributeString(libraryInfoNodes[0].Attributes["credits"]);
                    mLibraryInfo.ConvertWAVToMono = GetSafeAttributeBool(libraryInfoNodes[0].Attributes["convertWavToMono"]);
                    mLibraryInfo.LibraryId = GetSafeAttributeString(libraryInfoNodes[0].Attributes["id"]);
                    if (string.IsNullOrEmpty(mLibraryInfo.Version) ||
                        string.IsNullOrEmpty(mLibraryInfo.Name) ||
                        string.IsNullOrEmpty(mLibraryInfo.LibraryId))
                    {
                        throw new Exception();  // need min version, name and id
                    }
                }
                else
                {
                    throw new Exception();
                }

                XmlNodeList libItemsNodes = doc.SelectNodes("//JMCLibrary/JMCLibraryItems/JMCLibraryItem");
                // A catalog with no items is still valid and loads as an empty library.
                if (libItemsNodes != null && libItemsNodes.Count > 0)
                {
                    foreach (XmlNode libItemNode in libItemsNodes)
                    {
                        JMCLibraryItem libItem = new JMCLibraryItem();

                        libItem.Id = GetSafeAttributeString(libItemNode.Attributes["id"]);
                        libItem.OrigSourceFile = GetSafeAttributeString(libItemNode.Attributes["origsourcefile"]);
                        libItem.Name = GetSafeAttributeString(libItemNode.Attributes["name"]);
                        libItem.Desc = GetSafeAttributeString(libItemNode.Attributes["desc"]);
                        libItem.Size = GetSafeAttributeLong(libItemNode.Attributes["size"]);
                        libItem.TimeStamp = GetSafeAttributeDateTime(libItemNode.Attributes["timestamp"]);

                        string loopInfoXmlText = GetSafeAttributeString(libItemNode.Attributes["loopxml"]);
                        // The loopxml text is HTML-decoded a second time here, after
                        // GetSafeAttributeString's own decoding, before FromXML parses it.
                        loopInfoXmlText = HttpUtility.HtmlDecode(loopInfoXmlText);
                        libItem.LoopInfo = JamManLoopInfo.FromXML(loopInfoXmlText);

                        mLibraryItems.Add(libItem);
                    }
                }

                // Set only after every item parsed, so a failed load never leaves a root path
                // behind.
                mCurrenLibraryRootPath = System.IO.Path.GetDirectoryName(sourceFile);
                mIsLibraryLoaded = true;
            }
            catch
            {
                ResetToUnloadedLibrary();
            }

            return mIsLibraryLoaded;
        }

        /// <summary>
        /// Adds one WAV as a new item with a fresh GUID. The file is converted or copied to
        /// "&lt;root&gt;/&lt;Id&gt;.wav", and the item is added only if that file then exists. Size
        /// is the source file's length, even when the stored copy was converted. Returns false with
        /// nothing added when no library root is set.
        /// </summary>
        public bool AddFileToLibrary(string waveFile, string name, string desc, ShowStatus showStatus)
        {
            bool result = false;
            string errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(mCurrenLibraryRootPath)) return false;

                JMCLibraryItem item = new JMCLibraryItem();
                item.Id = Guid.NewGuid().ToString();
                item.Name = name;
                item.Desc = desc;
                item.OrigSourceFile = waveFile;
                item.TimeStamp = DateTime.Now;

                FileInfo fi = new FileInfo(waveFile);
                item.Size = fi.Length;

                string destFile = item.Id + ".wav";
                string destFull = System.IO.Path.Combine(mCurrenLibraryRootPath, destFile);

                if (NeedsConverting(waveFile))
                {
                    WAVFileConvertAndCopyAsync(waveFile, destFull, 16, false, showStatus);
                }
                else
                {
                    FileCopyAsync(waveFile, destFull, showStatus, out errorMessage);
                }

                if (File.Exists(destFull))
                {
                    mLibraryItems.Add(item);
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds each file in turn, naming it by its file name without ".wav", e.g. "Groove.wav"
        /// becomes "Groove". The replacement is case-sensitive, so "Groove.WAV" keeps its
        /// extension. It stops at the first failure and returns false, and files added before that
        /// point stay in the library.
        /// </summary>
        public bool AddFilesToLibrary(string[] waveFiles, ShowStatus showStatus)
        {
            bool result = false;

            try
            {
                foreach (string waveFile in waveFiles)
                {
                    FileInfo fi = new FileInfo(waveFile);
                    string name = fi.Name.Replace(@".wav", "");
                    if (!AddFileToLibrary(waveFile, name, string.Empty, showStatus))
                    {
                        throw new Exception();
                    }
                }

                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Writes the header and every item as one XML catalog. The text is parsed before the old
        /// file is deleted, so malformed content fails without touching the existing file. Passing
        /// mustBeLoaded false allows saving a library that was never loaded from disk.
        /// </summary>
        public bool SaveLibrary(string targetFile, bool mustBeLoaded)
        {
            if (mustBeLoaded && !mIsLibraryLoaded) return false;
            bool isSuccess = false;

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<JMCLibrary>");
                sb.Append(mLibraryInfo.ToXML());
                sb.AppendLine("	<JMCLibraryItems>");
                foreach (JMCLibraryItem item in mLibraryItems)
                {
                    sb.AppendLine(item.ToXML());
                }
                sb.AppendLine("	</JMCLibraryItems>");
                sb.AppendLine("</JMCLibrary>");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());

                if (System.IO.File.Exists(targetFile))
                {
                    System.IO.File.Delete(targetFile);
                }

                doc.Save(targetFile);
                isSuccess = true;
            }
            catch
            {
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Every typed reader below goes through this method, so all of them see HTML-decoded text,
        /// and a missing attribute or an empty value gives an empty string.
        /// </summary>
        public static string GetSafeAttributeString(XmlAttribute attribute)
        {
            if (attribute == null) return string.Empty;
            if (string.IsNullOrEmpty(attribute.Value)) return string.Empty;
            return HttpUtility.HtmlDecode(attribute.Value);
        }

        /// <summary>
        /// Missing or non-numeric text gives 0, e.g. "12" gives 12 but "12a" gives 0.
        /// </summary>
        public static int GetSafeAttributeInt(XmlAttribute attribute)
        {
            string s = GetSafeAttributeString(attribute);
            if (string.IsNullOrEmpty(s)) return 0;

            int i;
            if (!int.TryParse(s, out i)) return 0;

            return i;
        }

        /// <summary>
        /// Same rule as the int reader; values beyond the long range also fail TryParse and give 0.
        /// </summary>
        public static long GetSafeAttributeLong(XmlAttribute attribute)
        {
            string s = GetSafeAttributeString(attribute);
            if (string.IsNullOrEmpty(s)) return 0;

            long l;
            if (!long.TryParse(s, out l)) return 0;

            return l;
        }

        /// <summary>
        /// Parsed with the current culture's number rules; missing or unparseable text gives 0.
        /// </summary>
        public static double GetSafeAttributeDouble(XmlAttribute attribute)
        {
            string s = GetSafeAttributeString(attribute);
            if (string.IsNullOrEmpty(s)) return 0;

            double d;
            if (!double.TryParse(s, out d)) return 0;

            return d;
        }

        /// <summary>
        /// Only text that bool.TryParse accepts, such as "True" or "false", counts; anything else
        /// is false.
        /// </summary>
        public static bool GetSafeAttributeBool(XmlAttribute attribute)
        {
            string s = GetSafeAttributeString(attribute);
            if (string.IsNullOrEmpty(s)) return false;

            bool b;
            if (!bool.TryParse(s, out b)) return false;

            return b;
        }

        /// <summary>
        /// DateTime.MinValue stands for a missing or unparseable date; parsing follows the current
        /// culture.
        /// </summary>
        public static DateTime GetSafeAttributeDateTime(XmlAttribute attribute)
        {
            string s = GetSafeAttributeString(attribute);
            if (string.IsNullOrEmpty(s)) return DateTime.MinValue;

            DateTime dtm;
            if (!DateTime.TryParse(s, out dtm)) return DateTime.MinValue;

            return dtm;
        }

        /// <summary>
        /// A missing or invalid value gives a new random Guid, so repeated calls on the same bad
        /// attribute return different values.
        /// </summary>
        public static Guid GetSafeAttributeGuid(XmlAttribute attribute)
        {
            string s = GetSafeAttributeString(attribute);
            if (string.IsNullOrEmpty(s)) return Guid.NewGuid();

            Guid guid;
            if (!Guid.TryParse(s, out guid)) return Guid.NewGuid();

            return guid;
        }

        /// <summary>
        /// Writes an HTML table of library items in list order, with one row per item: order
        /// number, a link to its WAV in the library root, description, loop settings XML and
        /// timestamp. The page is parsed as XML before saving, so every piece must be well-formed.
        /// Returns true only if the file exists afterwards.
        /// </summary>
        public bool GenerateLibraryReport(string targetFile)
        {
            bool success = false;

            try
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<html>");
                sb.AppendLine("<head>");
                sb.AppendLine("<title>JMCLibrary Report</title>");
                sb.AppendLine("</head>");
                sb.AppendLine("<body>");
                sb.AppendLine("<h2>" + HttpUtility.HtmlEncode(mLibraryInfo.Name) + "</h2>");
                sb.AppendLine("<table width=\"100%\" border=\"1\">");
                sb.AppendLine("<tr align=\"left\"><th>Order</th><th>Name</th><th>Description</th><th>Loop</th><th>Modified</th></tr>");

                int order = 0;
                foreach (JMCLibraryItem loop in mLibraryItems)
                {
                    order += 1;
                    string fullAudioFile = System.IO.Path.Combine(mCurrenLibraryRootPath, loop.Id + ".wav");
                    string loopNameHyper = string.Format("<a href=\"{0}\" title=\"{1}\" target=\"_blank\">{1}</a>", HttpUtility.HtmlEncode(fullAudioFile), HttpUtility.HtmlEncode(loop.Name));
                    // The loop XML is inserted without encoding, so it becomes child elements of
                    // the textarea; the timestamp uses the format yyyy-MM-dd HH:mm:ss.
                    sb.AppendFormat(@"<tr valign=""top""><td>{0}</td><td>{1}</td><td>{2}</td><td><textarea style="""">{3}</textarea></td><td>{4:yyyy-MM-dd HH:mm:ss}</td></tr>",
                        order, loopNameHyper, HttpUtility.HtmlEncode(loop.Desc), loop.LoopInfo.ToXML(), loop.TimeStamp);
                }

                sb.AppendLine("</table>");
                sb.AppendLine(@"<h4><a href=""http://www.loopsupport.example/contact.aspx"" target=""_blank"">Contact for Support/Features</a></h4>");
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                doc.Save(targetFile);

                success = File.Exists(targetFile);
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Writes an HTML table with one row per device slot: empty slots show "[EMPTY]" and "---",
        /// and the others link to the slot's LOOP.WAV and LOOP.XML on the device. Like the library
        /// report, it must parse as XML before it is saved.
        /// </summary>
        public bool GenerateJamManReport(JamManConnectInfo connectionInfo, string targetFile)
        {
            if (connectionInfo == null) return false;
            bool success = false;

            try
            {
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<html>");
                sb.AppendLine("<head>");
                sb.AppendLine("<title>JamMan Slot Report</title>");
                sb.AppendLine("</head>");
                sb.AppendLine("<body>");
                sb.AppendLine("<h2>JamMan Location: " + HttpUtility.HtmlEncode(connectionInfo.JamManFullPath) + "</h2>");
                sb.AppendLine("<table width=\"100%\" border=\"1\">");
                sb.AppendLine("<tr align=\"left\"><th>Slot</th><th>Name</th><th>Description</th><th>Loop</th><th>Modified</th></tr>");

                for (int i = 0; i < connectionInfo.SlotCount; i++)
                {
                    JamManSlotInfo info = connectionInfo.SlotFromIndex(i);
                    
                    string fullAudioFile = string.Empty;
                    string fullXmlFile = string.Empty;
                    string nameHyperLink = string.Empty;
                    string detailsHyperLink = "---";
                    string desc = "";
                    DateTime modTime = DateTime.MinValue;
                    
                    if (info.IsEmpty) 
                    { 
                        nameHyperLink = "[EMPTY]";
                    }
                    else
                    {
                        JMCLibraryItem item = FindItem(info.LibraryId);
                        // A slot whose library id has no item still gets a row, filled from a
                        // blank item.
                        if (item == null)
                        {
                            item = new JMCLibraryItem();
                        }
                        
                        string loopDir = string.Format("LOOP{0:00}", info.SlotNumber);
                        fullAudioFile = System.IO.Path.Combine(connectionInfo.JamManFullPath, loopDir, "LOOP.WAV");
                        fullXmlFile = System.IO.Path.Combine(connectionInfo.JamManFullPath, loopDir, "LOOP.XML");
                        desc = HttpUtility.HtmlEncode(item.Desc);
                        modTime = item.TimeStamp;
                        nameHyperLink = string.Format("<a href=\"{0}\" title=\"{1}\" target=\"_blank\">{1}</a>", HttpUtility.HtmlEncode(fullAudioFile), HttpUtility.HtmlEncode(item.Name));
                        detailsHyperLink = string.Format("<a href=\"{0}\" title=\"{1}\" target=\"_blank\">Details</a>", HttpUtility.HtmlEncode(fullXmlFile), HttpUtility.HtmlEncode(item.Name));
                    }

                    sb.AppendFormat(@"<tr valign=""top""><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4:yyyy-MM-dd HH:mm:ss}</td></tr>",
                                        info.SlotNumber, nameHyperLink, desc, detailsHyperLink, modTime);
                }

                sb.AppendLine("</table>");
                sb.AppendLine(@"<h4><a href=""http://www.loopsupport.example/contact.aspx"" target=""_blank"">Contact for Support/Features</a></h4>");                
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                doc.Save(targetFile);

                success = File.Exists(targetFile);
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Runs FileCopy on either operating-system branch and returns only after the copy has
        /// finished. Failures arrive only through errorMessage, so callers check that the
        /// destination exists.
        /// </summary>
        public static void FileCopyAsync(string sourceFile, string destFile, ShowStatus showStatus, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (System.Environment.OSVersion.ToString().Contains("Windows"))
            {
                FileCopy(sourceFile, destFile, showStatus, out errorMessage);
                return;
            }
            else
            {
                FileCopy(sourceFile, destFile, showStatus, out errorMessage);
            }
        }

        /// <summary>
        /// Copies in 1 MiB chunks and reports progress after each chunk. FileMode.CreateNew makes
        /// an existing destination an error, which is caught and reported through errorMessage and
        /// a status line with progress 1.
        /// </summary>
        public static void FileCopy(string sourceFile, string destFile, ShowStatus showStatus, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                showStatus("Please wait: copying file " + sourceFile + " to " + destFile, 0.1);
                byte[] buff = new byte[1024 * 1024];

                using (FileStream fsSource = new FileStream(sourceFile,
                            FileMode.Open, FileAccess.Read))
                {
                    long fileSize = fsSource.Length;

                    using (FileStream fsDest = new FileStream(destFile,
                            FileMode.CreateNew, FileAccess.Write))
                    {
                        long totalBytes = 0;

                        int len;
                        // A 3 MiB file reports 0.333, 0.667 and 1.0; an empty file skips the loop,
                        // so no division by its zero length happens.
                        while ((len = fsSource.Read(buff, 0, buff.Length)) > 0)
                        {
                            totalBytes += len;
                            double percentRead = ((double)totalBytes / fileSize);
                            showStatus("Copying file " + sourceFile + " to " + destFile, percentRead);
                            fsDest.Write(buff, 0, len);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                errorMessage = ex.Message;
                showStatus("FILE COPY ERROR: " + ex.Message, 1);
                return;
            }
            showStatus("Ready.", 0);
        }

        /// <summary>
        /// Reports a start status and then converts synchronously; unlike FileCopy, it accepts a
        /// null showStatus.
        /// </summary>
        public static void WAVFileConvertAndCopyAsync(string sourceFile, string destFile, short bitsPerSample, bool isStereo, ShowStatus showStatus)
        {
            if (showStatus != null)
            {
                showStatus("Please wait: copying file " + sourceFile + " to " + destFile, 0.5);
            }
            WAVFileConvertAndCopy(sourceFile, destFile, bitsPerSample, isStereo, showStatus);
        }

        /// <summary>
        /// Converts the source to the requested bit depth and channel layout while writing the
        /// destination. All exceptions are swallowed, so callers judge success by whether the
        /// destination file exists.
        /// </summary>
        public static void WAVFileConvertAndCopy(string sourceFile, string destFile, 
                                                 short bitsPerSample, bool isStereo, ShowStatus showStatus)
        {
            try
            {
                WAVFile.CopyAndConvert(sourceFile, destFile, bitsPerSample, isStereo, 1.0, showStatus);
                if (showStatus != null)
                {
                    showStatus("Ready.", 0);
                }
            }
            catch { }
        }
    }
}
