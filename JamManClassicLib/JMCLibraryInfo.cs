/*
 * Holds a library's descriptive header (version, name, author, credits, whether WAV files are
 * converted to mono, and its id) and writes it out as one self-closing XML element line.
 */
using System;
using System.Web;

namespace JamManClassicLib
{
    public class JMCLibraryInfo
    {
        /// <summary>
        /// Starts at "1.0", and the other text fields start as empty strings, so a fresh instance
        /// writes empty attributes.
        /// </summary>
        private string mVersion = "1.0";
        private string mName = "";
        private string mAuthor = "";
        private string mCredits = "";
        private bool mConvertWAVToMono = false;
        private string mLibraryId = "";

        public string Version { get => mVersion; set => mVersion = value; }
        public string Name { get => mName; set => mName = value; }
        public string Author { get => mAuthor; set => mAuthor = value; }
        public string Credits { get => mCredits; set => mCredits = value; }
        public bool ConvertWAVToMono { get => mConvertWAVToMono; set => mConvertWAVToMono = value; }
        public string LibraryId { get => mLibraryId; set => mLibraryId = value; }

        // The <JMCLibraryInfo> element that JMCLibrary.Load reads back.
        public string ToXML()
        {
            // Each text value is HTML-encoded so that quotes, ampersands and angle brackets can't
            // break the attribute. The bool is written by its ToString as "True" or "False". The
            // leading tab and the trailing newline let the line sit indented inside an enclosing
            // element.
            return string.Format("\t<JMCLibraryInfo version=\"{0}\" name=\"{1}\" author=\"{2}\" credits=\"{3}\" convertWavToMono=\"{4}\" id=\"{5}\" />" + Environment.NewLine,
                HttpUtility.HtmlEncode(mVersion),
                HttpUtility.HtmlEncode(mName),
                HttpUtility.HtmlEncode(mAuthor),
                HttpUtility.HtmlEncode(mCredits),
                mConvertWAVToMono,
                HttpUtility.HtmlEncode(mLibraryId));
        }
    }
}
