namespace CloudClipboardLib
{
    /// <summary>
    /// Reports the end of a sign-in: true when the session is valid and kept.
    /// </summary>
    public delegate void loginCompleted(bool result);

    /// <summary>
    /// Reports an upload result: 0 done, 1 cloud full, 2 failed, 9 no network (-1 cancelled, from
    /// the upload dialog). sync is true on a per-clip result, false on a dialog's summary.
    /// </summary>
    public delegate void setClipboardResult(int result, bool sync);
}
