/*
 * Constants for the clipboard view: numeric notification type codes, the thumbnail size, and fixed
 * tag strings.
 */
using System.Windows.Forms;

using CloudClipboardLib;

namespace CloudClipboard.View
{
    class Consts
    {
        /// <summary>
        /// Codes for copy, save, paste and network notifications; 3 is not assigned here.
        /// </summary>
        public const int NOTITYPE_COPY_COMPLETE = 0;
        public const int NOTITYPE_COPY_FAIL_FULL = 1;
        public const int NOTITYPE_COPY_FAIL = 2;
        public const int NOTITYPE_SAVE_COMPLETE = 4;
        public const int NOTITYPE_SAVE_FAIL_FULL = 5;
        public const int NOTITYPE_SAVE_FAIL = 6;
        public const int NOTITYPE_PASTE_FAIL = 7;
        public const int NOTITYPE_PASTE_FAIL_FULL = 8;
        public const int NOTITYPE_COPY_NETWORK_DISCONNECT = 9;
        public const int NOTITYPE_NETWORK_DISCONNECT = 10;

        public const int THUMBNAIL_SIZE = 120;

        /// <summary>
        /// Fixed tag strings that the program compares against or writes as-is.
        /// </summary>
        public const string appTag = "DramezaCloudClipboard";
        public const string appSmartInputTag = "HANCOMSMARTINPUT";
        public const string appSpeechInputTag = "HANCOMSPEECHINPUT";
    }
}
