/*
 * Two actors pass commands to the App singleton: one opens help, the other calls the main frame's
 * info display. Both return true and dispose nothing.
 */
using Hnc.Controls;

namespace CloudClipboard.Actor
{
	class HelpDlgActor : IActor
	{
        public void Dispose()
        {
        }

        public bool Run(RunEventArgs args)
        {
            App.Instance.openHelpDlg();
            return true;
        }
    }

    class AboutDlgActor : IActor
    {
        public void Dispose()
        {
        }

        public bool Run(RunEventArgs args)
        {
            App.Instance.openAboutDlg();
            return true;
        }
    }   
}
