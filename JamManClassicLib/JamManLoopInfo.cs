/*
 * Holds one loop's playback settings and converts them to and from the <JamManLoopSetup> XML text.
 * FromXML reads the same five child elements that ToXML writes, so a loop written by ToXML reads
 * back with equal values.
 */
using System;
using System.Xml;

namespace JamManClassicLib
{
    /// <summary>
    /// The integer values (Loop 0 and Single 1 here; Stop 0, Finish 1 and Fade 2 below) are used as
    /// combo box indexes by the details widget, so the members must keep this order.
    /// </summary>
    public enum JamManLoopMode { Loop, Single }

    public enum JamManStopMode { Stop, Finish, Fade }

    // The settings of one loop, as the pedal keeps them in LOOPnn/LOOP.XML.
    public class JamManLoopInfo
    {
        private JamManLoopMode mLoopModeType = JamManLoopMode.Loop;
        private int mTempo = 22050; // samples per beat at 44.1 kHz: 120 bpm
        private int mTimeSignatureType = 2;
        private int mRhythmType = 1;
        private JamManStopMode mStopModeType = JamManStopMode.Stop;

        public JamManLoopMode LoopModeType { get => mLoopModeType; set => mLoopModeType = value; }
        /// <summary>
        /// Stored as samples per beat, so a larger value means a slower tempo.
        /// </summary>
        public int Tempo { get => mTempo; set => mTempo = value; }
        public int TimeSignatureType { get => mTimeSignatureType; set => mTimeSignatureType = value; }
        public int RhythmType { get => mRhythmType; set => mRhythmType = value; }
        public JamManStopMode StopModeType { get => mStopModeType; set => mStopModeType = value; }

        public static JamManLoopInfo CreateDefaultLoopInfo()
        {
            // Each call returns a new instance, so a caller can change it without affecting other
            // loops.
            return new JamManLoopInfo();
        }

        // Reads a LOOP.XML text; null where it can't be read.
        public static JamManLoopInfo FromXML(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // The "//" path finds the element at any depth, so the text may carry an XML
                // declaration or wrapper elements.
                XmlNode setup = doc.SelectSingleNode("//JamManLoopSetup");

                JamManLoopInfo info = new JamManLoopInfo();
                // Enum names match case-insensitively, so "single" parses like "Single". A missing
                // element throws inside the try, and the catch turns that into null.
                info.LoopModeType = (JamManLoopMode)Enum.Parse(typeof(JamManLoopMode), setup["LoopMode"].InnerText.Trim(), true);
                info.Tempo = int.Parse(setup["Tempo"].InnerText.Trim());
                info.TimeSignatureType = int.Parse(setup["TimeSignature"].InnerText.Trim());
                info.RhythmType = int.Parse(setup["RhythmType"].InnerText.Trim());
                info.StopModeType = (JamManStopMode)Enum.Parse(typeof(JamManStopMode), setup["StopMode"].InnerText.Trim(), true);
                return info;
            }
            catch
            {
                return null;
            }
        }

        // The <JamManLoopSetup> element of LOOP.XML, with no <?xml?> line.
        public string ToXML()
        {
            // The enums are written by name, which Enum.Parse in FromXML accepts back.
            return string.Format("<JamManLoopSetup><LoopMode>{0}</LoopMode><Tempo>{1}</Tempo><TimeSignature>{2}</TimeSignature><RhythmType>{3}</RhythmType><StopMode>{4}</StopMode></JamManLoopSetup>",
                mLoopModeType, mTempo, mTimeSignatureType, mRhythmType, mStopModeType);
        }
    }
}
