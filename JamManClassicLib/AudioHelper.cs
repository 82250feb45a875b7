/*
 * Wraps one WAV file for playback through System.Media.SoundPlayer and reports its format. Init
 * clears any earlier state through DeInit, checks the path, and reads sample rate, channels and
 * bit depth with WAVFile, setting the initialized flag only if every step succeeds. Play, Stop and
 * Pause each need IsLoadedAndReady, then create the player on demand through Open, which keeps
 * reusing it while the open flag stays set. Init and GetMediaProperties catch errors into
 * LastError, while the conversion method returns its message through an out parameter.
 */
using System;
using System.IO;
using System.Media;

namespace JamManClassicLib
{
    public class AudioHelper
    {
        private string mLastError = string.Empty;
        private bool mIsInitialized = false;
        /// <summary>
        /// -999 marks a format value as not read yet; ChannelsAsString shows N/A for any negative
        /// channel count.
        /// </summary>
        private long mFileSizeKB = -999;
        private int mSampleRate = -999;
        private short mBitsPerSample = -999;
        private int mChannels = -999;
        private DateTime mCreateDate = DateTime.MinValue;
        private string mFile = "";
        private bool mIsOpen = false;
        private System.Media.SoundPlayer mSoundPlayer = null;
        private bool mLoop = false;

        public AudioHelper()
        {
        }

        public bool Loop
        {
            get => mLoop;

            set
            {
                mLoop = value;
            }
        }

        public string LastError { get => mLastError; set => mLastError = value; }
        public long FileSizeKB => mFileSizeKB;
        public int SampleRate => mSampleRate;
        public short BitsPerSample => mBitsPerSample;
        public int Channels => mChannels;
        /// <summary>
        /// For example, 1 gives "Mono", 2 gives "Stereo", 6 gives "6" and -999 gives "N/A".
        /// </summary>
        public string ChannelsAsString => (mChannels < 0) ? "N/A" : (mChannels == 0) ? "None" : (mChannels == 1) ? "Mono" : (mChannels == 2) ? "Stereo" : $"{mChannels}";
        public DateTime CreateDate { get => mCreateDate; set => mCreateDate = value; }
        /// <summary>
        /// Checked on every call, so deleting the file after a successful Init turns Play, Stop and
        /// Pause into no-ops.
        /// </summary>
        public bool IsLoadedAndReady { get => mIsInitialized && File.Exists(mFile); }

        // You must call this when you are done with the audio and wish to use it again.
        public void DeInit()
        {
            // The player is only stopped and disposed here when initialized, and Close only clears
            // the open flag.
            if (mIsInitialized)
            {
                if (mSoundPlayer != null)
                {
                    mSoundPlayer.Stop();
                    mSoundPlayer.Dispose();
                    mSoundPlayer = null;
                }
                Close();
                mIsInitialized = false;
            }
        }

        public bool Init(string file, bool loop)
        {
            // Runs first so a second Init disposes the previous player before the path changes; if
            // the new file then fails, the object stays uninitialized.
            DeInit();

            try
            {
                mLoop = loop;
                mFile = file;

                // An empty or null path returns false without setting LastError.
                if (string.IsNullOrEmpty(mFile))
                {
                    return false;
                }

                if (!File.Exists(mFile))
                {
                    throw new Exception("File does not exist.");
                }

                if (!GetMediaProperties(mFile))
                {
                    // The catch below stores this same message into mLastError again.
                    throw new Exception(mLastError); // it will already be set
                }

                mIsInitialized = true;
            }
            catch (Exception e)
            {
                mLastError = e.Message;
                mIsInitialized = false;
            }

            return mIsInitialized;
        }

        // Open() and Close() refer to opening and closing the sound card - not the file
        protected bool Open()
        {
            // While the flag is set, the existing SoundPlayer is reused across calls until Close
            // or DeInit clears it.
            if (mIsOpen)
            {
                return true;
            }

            if (mIsInitialized)
            {
                try
                {
                    if (mSoundPlayer != null)
                    {
                        mSoundPlayer.Stop();
                        mSoundPlayer.Dispose();
                        mSoundPlayer = null;
                    }

                    // Any failure here is swallowed and leaves mIsOpen false, so the callers skip
                    // playback.
                    mSoundPlayer = new SoundPlayer(mFile);
                    mIsOpen = true;
                }
                catch
                {
                }
            }

            return mIsOpen;
        }

        public void Close()
        {
            if (mIsOpen)
            {

                // The player object stays alive; the next Open disposes it and builds a new one.
                mIsOpen = false;
            }
        }

        public void Play()
        {
            if (!IsLoadedAndReady)
            {
                return;
            }

            if (Open())
            {
                // Loop is read at play time, so changing it takes effect on the next Play.
                if (mLoop)
                {
                    mSoundPlayer.PlayLooping();
                }
                else
                {
                    mSoundPlayer.Play();
                }
            }
        }

        public void Stop()
        {
            if (!IsLoadedAndReady)
            {
                return;
            }

            if (Open())
            {
                mSoundPlayer.Stop();
            }
        }

        public void Pause()
        {
            if (!IsLoadedAndReady)
            {
                return;
            }

            if (Open())
            {
                // Does the same as Stop, so a following Play starts from the beginning.
                mSoundPlayer.Stop();
            }
        }

        protected bool GetMediaProperties(string file)
        {
            bool ret = false;
            WAVFile w = null;

            try
            {
                if (!File.Exists(file))
                {
                    throw new Exception("File does not exist.");
                }

                w = new WAVFile();
                string result = w.Open(file, WAVFile.WAVFileMode.READ);
                if (!String.IsNullOrEmpty(result))
                {
                    throw new Exception(result);
                }

                mSampleRate = w.SampleRateHz;
                mChannels = w.NumChannels;
                mBitsPerSample = w.BitsPerSample;

                // Nulled after closing so the finally block only closes the reader when an
                // exception left it open.
                w.Close();
                w = null;

                FileInfo fi = new FileInfo(file);
                mCreateDate = fi.CreationTime;
                // Integer division truncates: 1,500 bytes gives 1 and anything under 1024 gives 0.
                mFileSizeKB = fi.Length / 1024;

                ret = true;
            }
            catch (Exception ex)
            {
                ret = false;
                mLastError = ex.Message;
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                    w = null;
                }
            }

            return ret;
        }

        // This method converts this audio waveform data to 44100Hz mono in a new wav file.
        public bool ConvertTo44100Mono(string targetFile, out string errorMessage, ShowStatus showStatus)
        {
            errorMessage = "";

            if (!mIsInitialized)
            {
                errorMessage = "Source audio must be initialized.";
                return false;
            }

            // Uses the bit depth cached by Init, so a 24-bit source is rejected before any file is
            // touched.
            if (mBitsPerSample > 16)
            {
                errorMessage = "Source audio must be 16-bit or less.";
                return false;
            }

            // need to close the file before we open it
            bool wasOpen = mIsOpen;
            if (wasOpen)
            {
                Close();
            }

            bool ret = false;

            try
            {
                // Any existing target is deleted first, so a failed conversion leaves no old file
                // behind under that name.
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }

                WAVFile.CopyAndConvert(mFile, targetFile, 16, false, 1.0d, showStatus);
                ret = true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                ret = false;
            }

            // Since Close only cleared the flag, Open here builds a new SoundPlayer for the source
            // file.
            if (wasOpen)
            {
                Open();
            }

            return ret;
        }
    }
}
