using CloudClipboardLib;
using Hnc.Controls.Views;
using System;

namespace CloudClipboard.Dlg
{
    /// <summary>
    /// Helpers used by the dialogs to drop event subscribers when they are disposed.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Removes each delegate from the local copy of the handler. The caller's event field is
        /// passed by value and stays unchanged.
        /// </summary>
        public static void Dispose(this EventHandler handler)
        {
            if (handler == null) return;

            var invocationList = handler.GetInvocationList();
            foreach (EventHandler item in invocationList)
            {
                handler -= item;
            }
        }
    }
}
