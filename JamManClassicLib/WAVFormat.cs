namespace JamManClassicLib
{
    // The format of a WAV file, as WAVFile.GetAudioFormat reads it.
    public class WAVFormat
    {
        private short mBitsPerSample = 0;
        private bool mIsStereo = false;
        private int mSampleRateHz = 0;

        public short BitsPerSample { get => mBitsPerSample; set => mBitsPerSample = value; }
        /// <summary>
        /// IsStereo is true for any file with more than one channel.
        /// </summary>
        public bool IsStereo { get => mIsStereo; set => mIsStereo = value; }
        public int SampleRateHz { get => mSampleRateHz; set => mSampleRateHz = value; }
    }
}
