using System.Collections.Generic;

namespace CloudClipboardLib.clipboard
{
    /// <summary>
    /// One clip as stored in the history folder.
    /// </summary>
    public class ClipboardData
    {
        /// <summary>Clip id: the folder name, UTC time "yyyyMMddHHmmssfff".</summary>
        public string id;
        /// <summary>Full path of the clip folder.</summary>
        public string path;
        /// <summary>Full path of thumbnail.png, or null when the clip has none.</summary>
        public string thumbnailpath;
        /// <summary>The clip's text, or its format names when it holds no text.</summary>
        public string description;
        /// <summary>The clipboard format names stored in the clip.</summary>
        public List<string> types;
    }
}
