namespace JamManClassicLib
{
    // One of the pedal's slots: which library item it holds, and that loop's settings.
    public class JamManSlotInfo
    {
        /// <summary>
        /// This stays 0 until the owner sets it. JamManConnectInfo numbers slots 1..99 and uses
        /// SlotNumber - 1 as the list index.
        /// </summary>
        private int mSlotNumber = 0;
        private bool mIsEmpty = true;
        private string mLibraryId = "";
        /// <summary>
        /// A new slot starts with default loop settings rather than null.
        /// </summary>
        private JamManLoopInfo mLoopInfo = new JamManLoopInfo();

        public int SlotNumber { get => mSlotNumber; set => mSlotNumber = value; }
        public bool IsEmpty { get => mIsEmpty; set => mIsEmpty = value; }
        public string LibraryId { get => mLibraryId; set => mLibraryId = value; }
        public JamManLoopInfo LoopInfo { get => mLoopInfo; set => mLoopInfo = value; }
    }
}
