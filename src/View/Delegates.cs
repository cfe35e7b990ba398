/*
 * Delegate types through which views query app state, fetch the cloud API or switch to local mode.
 */
using CloudClipboardLib.Services;

namespace CloudClipboard.View
{
	public delegate bool GetNetworkAvailable();
	public delegate bool IsShowFrame();
	public delegate void ShowNotiBalloonTip(int type);

	public delegate CloudApi getElderixApi();
	public delegate void gotoLocalMode();
}
