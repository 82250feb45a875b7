/*
 * Describes one stored loop of the library (its id, display name, description, source file,
 * timestamp, byte size and loop settings) and writes it out as one XML element.
 */
using System;
using System.Web;

namespace JamManClassicLib
{
    public class JMCLibraryItem
    {
        private string mId = "";
        private string mName = "";
        private string mDesc = "";
        private string mOrigSourceFile = "";
        /// <summary>
        /// Stays DateTime.MinValue until a time is assigned.
        /// </summary>
        private DateTime mTimeStamp = DateTime.MinValue;
        private long mSize = 0;
        private JamManLoopInfo mLoopInfo = new JamManLoopInfo();

        public string Id { get => mId; set => mId = value; }
        public string Name { get => mName; set => mName = value; }
        public string Desc { get => mDesc; set => mDesc = value; }
        public string OrigSourceFile { get => mOrigSourceFile; set => mOrigSourceFile = value; }
        public DateTime TimeStamp { get => mTimeStamp; set => mTimeStamp = value; }
        public long Size { get => mSize; set => mSize = value; }
        public JamManLoopInfo LoopInfo { get => mLoopInfo; set => mLoopInfo = value; }

        // The <JMCLibraryItem> element that JMCLibrary.Load reads back.
        public string ToXML()
        {
            // The "o" format writes the timestamp in round-trip ISO 8601 form, keeping its kind
            // and fractional seconds. The loop's whole <JamManLoopSetup> text is HTML-encoded into
            // the loopxml attribute, so its angle brackets become entities inside this single
            // element. Unlike the library info line, no newline is appended here.
            return string.Format("\t\t<JMCLibraryItem id=\"{0}\" origsourcefile=\"{1}\" name=\"{2}\" desc=\"{3}\" size=\"{4}\" timestamp=\"{5:o}\" loopxml=\"{6}\" />",
                HttpUtility.HtmlEncode(mId),
                HttpUtility.HtmlEncode(mOrigSourceFile),
                HttpUtility.HtmlEncode(mName),
                HttpUtility.HtmlEncode(mDesc),
                mSize,
                mTimeStamp,
                HttpUtility.HtmlEncode(mLoopInfo.ToXML()));
        }
    }
}
