/*
 * Reads uncompressed PCM WAV files and writes resampled copies at a chosen bit depth. Open walks
 * the RIFF chunks up to the data chunk, keeping the format fields and leaving the reader on the
 * first sample. ReadSamples then decodes the whole data chunk into per-channel doubles.
 * CopyAndConvert drives that sequence and closes the source, then resamples to 44100 Hz by linear
 * interpolation, mixes or copies channels, scales by volume and writes a new file with a 44-byte
 * header. GetAudioFormat opens and closes a file only to report its header fields.
 */
using System;
using System.IO;
using System.Text;

namespace JamManClassicLib
{
    // A PCM WAV file (8, 16 or 24 bits): reads its format and samples, and writes converted copies.
    public class WAVFile
    {
        public enum WAVFileMode { READ }

        private const int cTargetSampleRateHz = 44100;

        /// <summary>
        /// Open from a successful Open until Close. ReadSamples reads from the current position, so
        /// it must come right after Open.
        /// </summary>
        private BinaryReader mReader = null;
        private int mSampleRateHz = 0;
        private short mNumChannels = 0;
        private short mBitsPerSample = 0;
        /// <summary>
        /// Byte count of the data chunk, limited in Open to the bytes actually left in the file.
        /// </summary>
        private long mDataSize = 0;

        public int SampleRateHz => mSampleRateHz;
        public short NumChannels => mNumChannels;
        public short BitsPerSample => mBitsPerSample;

        // Reads the header and leaves the file at the start of its samples; returns "" or the error.
        public string Open(string file, WAVFileMode mode)
        {
            // Releases any reader left by an earlier Open on this instance.
            Close();

            try
            {
                mReader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));
                if (ReadTag() != "RIFF")
                {
                    throw new Exception("Not a RIFF file: " + file);
                }
                // The RIFF size field is skipped; the individual chunk sizes are used instead.
                mReader.ReadInt32();
                if (ReadTag() != "WAVE")
                {
                    throw new Exception("Not a WAVE file: " + file);
                }

                bool hasFormat = false;
                while (true)
                {
                    string chunkId = ReadTag();
                    // Chunk sizes are unsigned 32-bit values, so they are read into a long.
                    long chunkSize = mReader.ReadUInt32();
                    if (chunkId == "data")
                    {
                        if (!hasFormat)
                        {
                            throw new Exception("WAV file has no fmt chunk before its data: " + file);
                        }
                        // A truncated file can declare more data than it holds. Clamping keeps
                        // ReadSamples from expecting bytes past the end: a declared size of
                        // 1,000,000 with 600,000 bytes left gives 600,000.
                        mDataSize = Math.Min(chunkSize, mReader.BaseStream.Length - mReader.BaseStream.Position);
                        return "";
                    }

                    // RIFF pads odd-sized chunks with one byte, so after a 15-byte chunk the next
                    // one starts 16 bytes on. This is computed before the fmt fields are read, so
                    // any extra fmt bytes are skipped by the jump below.
                    long nextChunk = mReader.BaseStream.Position + chunkSize + (chunkSize % 2);
                    if (chunkId == "fmt ")
                    {
                        short audioFormat = mReader.ReadInt16();
                        mNumChannels = mReader.ReadInt16();
                        mSampleRateHz = mReader.ReadInt32();
                        mReader.ReadInt32(); // byte rate
                        mReader.ReadInt16(); // block align
                        mBitsPerSample = mReader.ReadInt16();
                        // 1 is PCM, 0xFFFE the extensible header that PCM files of more than 16 bits use
                        if (audioFormat != 1 && audioFormat != -2)
                        {
                            throw new Exception("Only PCM WAV files are supported: " + file);
                        }
                        if (mBitsPerSample != 8 && mBitsPerSample != 16 && mBitsPerSample != 24)
                        {
                            throw new Exception("Only 8, 16 and 24-bit WAV files are supported: " + file);
                        }
                        // Zero channels or a zero rate leave hasFormat false, so a data chunk that
                        // follows is refused.
                        hasFormat = mNumChannels > 0 && mSampleRateHz > 0;
                    }
                    // The same jump also skips whole chunks the reader doesn't handle, such as
                    // LIST.
                    mReader.BaseStream.Position = nextChunk;
                }
            }
            catch (EndOfStreamException)
            {
                // Running off the end of the file while still looking for chunks means no data
                // chunk was found.
                Close();
                return "WAV file has no data chunk: " + file;
            }
            catch (Exception ex)
            {
                Close();
                return ex.Message;
            }
        }

        public void Close()
        {
            if (mReader != null)
            {
                mReader.Close();
                mReader = null;
            }
        }

        public static WAVFormat GetAudioFormat(string file)
        {
            WAVFile wav = new WAVFile();
            string error = wav.Open(file, WAVFileMode.READ);
            // The reader is closed before the error is checked, so the file is released even on
            // failure. The format fields keep their values after Close, which is why they can
            // still be read below.
            wav.Close();
            if (error.Length > 0)
            {
                throw new Exception(error);
            }

            WAVFormat format = new WAVFormat();
            format.BitsPerSample = wav.BitsPerSample;
            format.IsStereo = wav.NumChannels > 1;
            format.SampleRateHz = wav.SampleRateHz;
            return format;
        }

        // Writes destFile at 44100 Hz with the given bits, mono unless isStereo, samples scaled by volume.
        public static void CopyAndConvert(string sourceFile, string destFile, short bitsPerSample, bool isStereo,
                                          double volume, ShowStatus showStatus)
        {
            // Checked before the source is opened, so an unsupported depth creates no output file.
            if (bitsPerSample != 8 && bitsPerSample != 16 && bitsPerSample != 24)
            {
                throw new Exception("Only 8, 16 and 24-bit WAV files can be written.");
            }

            double[][] source;
            int sourceRateHz;
            WAVFile wav = new WAVFile();
            string error = wav.Open(sourceFile, WAVFileMode.READ);
            if (error.Length > 0)
            {
                throw new Exception(error);
            }
            try
            {
                // The whole source is loaded into memory as doubles before any conversion starts.
                source = wav.ReadSamples();
                sourceRateHz = wav.SampleRateHz;
            }
            finally
            {
                wav.Close();
            }

            int channels = isStereo ? 2 : 1;
            // A successful Open requires more than zero channels, so source[0] exists.
            int sourceFrames = source[0].Length;
            // The frame count keeps the duration the same: 1000 frames at 22050 Hz become 2000 at
            // 44100 Hz.
            long frames = (long)Math.Round(sourceFrames * (double)cTargetSampleRateHz / sourceRateHz);
            int bytesPerSample = bitsPerSample / 8;
            long dataSize = frames * channels * bytesPerSample;

            using (BinaryWriter writer = new BinaryWriter(new FileStream(destFile, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // 36 counts "WAVE", the 24-byte fmt chunk and the 8-byte data chunk header, so the
                // RIFF size equals the file length minus 8.
                writer.Write((uint)(36 + dataSize));
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // Length of the fmt chunk body, followed by format tag 1 for plain PCM.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(cTargetSampleRateHz);
                // The byte rate and block align follow from the output format: mono 16-bit gives
                // 88200 bytes per second and 2 bytes per frame.
                writer.Write(cTargetSampleRateHz * channels * bytesPerSample);
                writer.Write((short)(channels * bytesPerSample));
                writer.Write(bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write((uint)dataSize);

                for (long frame = 0; frame < frames; frame++)
                {
                    // Reports progress once per second of output audio, that is, every 44100
                    // frames.
                    if (showStatus != null && frame % cTargetSampleRateHz == 0)
                    {
                        showStatus("Converting " + sourceFile, (double)frame / frames);
                    }

                    // linear interpolation between the two nearest source frames
                    double position = frame * (double)sourceRateHz / cTargetSampleRateHz;
                    // At a 22050 Hz source, output frame 3 maps to position 1.5, giving index 1,
                    // nextIndex 2 and fraction 0.5. Clamping to the last source frame keeps the
                    // final output frames from reading past the end.
                    int index = Math.Min((int)position, sourceFrames - 1);
                    int nextIndex = Math.Min(index + 1, sourceFrames - 1);
                    double fraction = position - index;

                    for (int channel = 0; channel < channels; channel++)
                    {
                        double sample = 0;
                        if (channels == 1)
                        {
                            // Mono output averages all source channels, so a left sample of 0.5
                            // and a right sample of 0.1 give 0.3.
                            foreach (double[] sourceChannel in source)
                            {
                                sample += Interpolate(sourceChannel, index, nextIndex, fraction) / source.Length;
                            }
                        }
                        else
                        {
                            // Stereo output from a mono source repeats channel 0 on both sides.
                            // Otherwise channels map one to one, and source channels beyond the
                            // second are dropped.
                            sample = Interpolate(source[Math.Min(channel, source.Length - 1)], index, nextIndex, fraction);
                        }
                        // Volume is applied after interpolation; WriteSample then clips the
                        // result.
                        WriteSample(writer, sample * volume, bitsPerSample);
                    }
                }
            }
        }

        private static double Interpolate(double[] samples, int index, int nextIndex, double fraction)
        {
            return samples[index] + (samples[nextIndex] - samples[index]) * fraction;
        }

        private static void WriteSample(BinaryWriter writer, double sample, short bitsPerSample)
        {
            // Clamping first means a volume above 1 clips the sample instead of overflowing the
            // integer cast.
            sample = Math.Max(-1.0, Math.Min(1.0, sample));
            switch (bitsPerSample)
            {
                case 8:
                    // 8-bit WAV is unsigned, with silence at 128. A sample of +1.0 would give 256,
                    // so it is capped at 255.
                    writer.Write((byte)Math.Min(255, Math.Round(sample * 128 + 128)));
                    break;
                case 16:
                    // A sample of +1.0 would give 32768, one past short.MaxValue, so it is capped;
                    // -1.0 gives -32768 exactly.
                    writer.Write((short)Math.Min(short.MaxValue, Math.Round(sample * 32768)));
                    break;
                default:
                    // A 24-bit sample goes out as the three low bytes in little-endian order;
                    // negative values keep their two's-complement bits through this truncation.
                    int value = (int)Math.Min(8388607, Math.Round(sample * 8388608));
                    writer.Write((byte)value);
                    writer.Write((byte)(value >> 8));
                    writer.Write((byte)(value >> 16));
                    break;
            }
        }

        // All samples from the data chunk, one array per channel, scaled to -1..1.
        private double[][] ReadSamples()
        {
            int bytesPerSample = mBitsPerSample / 8;
            // Samples are interleaved, one per channel in each frame, so a 16-bit stereo frame
            // takes 4 bytes.
            int frames = (int)(mDataSize / (bytesPerSample * mNumChannels));
            byte[] data = mReader.ReadBytes(frames * bytesPerSample * mNumChannels);
            // ReadBytes can return fewer bytes than asked for, so the frame count is recomputed
            // from what actually arrived.
            frames = data.Length / (bytesPerSample * mNumChannels);

            double[][] samples = new double[mNumChannels][];
            for (int channel = 0; channel < mNumChannels; channel++)
            {
                samples[channel] = new double[frames];
            }

            int offset = 0;
            for (int frame = 0; frame < frames; frame++)
            {
                for (int channel = 0; channel < mNumChannels; channel++)
                {
                    switch (mBitsPerSample)
                    {
                        case 8:
                            // A byte of 0 maps to -1.0 and 255 to about 0.992.
                            samples[channel][frame] = (data[offset] - 128) / 128.0;
                            break;
                        case 16:
                            samples[channel][frame] = BitConverter.ToInt16(data, offset) / 32768.0;
                            break;
                        default:
                            // The three bytes form an unsigned 24-bit value, and shifting left 8
                            // then right 8 sign-extends it. The bytes 00 00 80 give -8388608,
                            // which scales to -1.0.
                            samples[channel][frame] = ((data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16)) << 8 >> 8) / 8388608.0;
                            break;
                    }
                    offset += bytesPerSample;
                }
            }

            return samples;
        }

        private string ReadTag()
        {
            // At the end of the file ReadBytes returns fewer than 4 bytes rather than throwing.
            return Encoding.ASCII.GetString(mReader.ReadBytes(4));
        }
    }
}
