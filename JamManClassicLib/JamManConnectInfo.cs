using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace JamManClassicLib
{
    // One connected JamMan folder (the pedal's card) and its 99 slots.
    public class JamManConnectInfo
    {
        /// <summary>
        /// The list always holds this many slots, and slot n sits at index n - 1, so slot 1 is at
        /// index 0.
        /// </summary>
        private const int cSlotCount = 99;

        private string mConnectionName = "";
        private bool mIsModified = false;
        private string mJamManFullPath = "";
        private List<JamManSlotInfo> mSlots = new List<JamManSlotInfo>();

        public JamManConnectInfo()
        {
            InitEmptySlots();
        }

        public string ConnectionName { get => mConnectionName; set => mConnectionName = value; }
        public bool IsModified { get => mIsModified; set => mIsModified = value; }
        public bool InSync => !mIsModified;
        public string JamManFullPath => mJamManFullPath;
        public string JMCSyncFullPathFile => Path.Combine(mJamManFullPath, "JMCSync.xml");
        public string LooperToolsFullPathFile => Path.Combine(mJamManFullPath, "LooperTools.xml");
        public bool HasJMCSyncFile => File.Exists(JMCSyncFullPathFile);
        public bool HasLooperToolsFile => File.Exists(LooperToolsFullPathFile);
        public int SlotCount => mSlots.Count;

        // A file path stands for the folder that holds it.
        public void SetJamManFullPath(string path)
        {
            // A path to an existing file is replaced by its folder. Any other path is kept as the
            // folder, even if it does not exist yet.
            mJamManFullPath = File.Exists(path) ? Path.GetDirectoryName(path) : path;
        }

        public JamManSlotInfo SlotFromIndex(int index)
        {
            // index is zero-based: slot 1 is index 0. Indexes outside 0..98 throw
            // ArgumentOutOfRangeException.
            return mSlots[index];
        }

        public void InitEmptySlots()
        {
            // This builds a new list, so slot objects handed out earlier are no longer part of
            // this connection. IsModified is left as it was.
            mSlots = new List<JamManSlotInfo>();
            for (int i = 1; i <= cSlotCount; i++)
            {
                mSlots.Add(new JamManSlotInfo { SlotNumber = i });
            }
        }

        public void SetEmptySlot(int slotNumber)
        {
            // slotNumber is one-based, so slot 99 goes to index 98. Slot 0 or slot 100 throws.
            mSlots[slotNumber - 1] = new JamManSlotInfo { SlotNumber = slotNumber };
        }

        public void SetSlot(JamManSlotInfo slot)
        {
            // The slot is stored at the place its own SlotNumber names, replacing what was there.
            // This call does not set IsModified.
            mSlots[slot.SlotNumber - 1] = slot;
        }

        // Empties every slot that holds the given library item.
        public void MakeEmptySlots(string libraryId)
        {
            foreach (JamManSlotInfo slot in mSlots)
            {
                if (slot.LibraryId == libraryId)
                {
                    slot.LibraryId = "";
                    slot.IsEmpty = true;
                    slot.LoopInfo = new JamManLoopInfo();
                    mIsModified = true;
                }
            }
        }

        public void SwapUp(int slotIndex)
        {
            // slotIndex is zero-based. Index 0 throws because no slot lies above it.
            Swap(slotIndex - 1, slotIndex);
        }

        public void SwapDown(int slotIndex)
        {
            // The last index, 98, throws because no slot lies below it.
            Swap(slotIndex, slotIndex + 1);
        }

        // Swaps two neighbouring slots' contents; slot numbers stay in order top to bottom.
        private void Swap(int upperIndex, int lowerIndex)
        {
            JamManSlotInfo temp = mSlots[upperIndex];
            mSlots[upperIndex] = mSlots[lowerIndex];
            mSlots[lowerIndex] = temp;
            // Each slot carries its own number, so both are renumbered after the move. Swapping
            // indexes 3 and 4 leaves them numbered 4 and 5. Without this, SetSlot would put them
            // back where they were.
            mSlots[upperIndex].SlotNumber = upperIndex + 1;
            mSlots[lowerIndex].SlotNumber = lowerIndex + 1;
            mIsModified = true;
        }

        // Once every loop is on the pedal: marks its JMCSync.xml in sync, so that the next
        // connection imports the loops recorded or changed on the pedal.
        public void SaveSetupFileOnDevice()
        {
            XmlDocument doc = new XmlDocument();
            // A missing file throws from Load. A document without a JMCSync element fails at the
            // cast. The attribute is written as the text "True".
            doc.Load(JMCSyncFullPathFile);
            ((XmlElement)doc.SelectSingleNode("//JMCSync")).SetAttribute("inSync", true.ToString());
            doc.Save(JMCSyncFullPathFile);
        }
    }
}
