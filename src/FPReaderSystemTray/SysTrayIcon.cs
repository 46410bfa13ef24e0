namespace FPReaderSystemTray
{
    /// <summary>
    /// The states the tray icon shows, queued in FPReaderWorker.SysTray.
    /// </summary>
    public enum SysTrayIcon
    {
        NotConnected,
        Connected,
        Scan,
        NotVerified,
        Verified,
        Removed,
        Touched
    }
}
