/*
 * Derives from the resource class, so each icon property uses its ResourceManager and Culture.
 * Every property looks its icon up by name on each access.
 */
namespace FPReaderSystemTray.Properties
{
    /// <summary>
    /// The tray icons, read from FPReaderSystemTray.resx through the resource class beside it.
    /// </summary>
    internal class Resources : global::FPReaderSystemTray.FPReaderSystemTray
    {
        internal static System.Drawing.Icon FPReaderIconNotConnected { get { return GetIcon("FPReaderIconNotConnected"); } }
        internal static System.Drawing.Icon FPReaderIconConnected { get { return GetIcon("FPReaderIconConnected"); } }
        internal static System.Drawing.Icon FPReaderIconScan { get { return GetIcon("FPReaderIconScan"); } }
        internal static System.Drawing.Icon FPReaderIconNotVerified { get { return GetIcon("FPReaderIconNotVerified"); } }
        internal static System.Drawing.Icon FPReaderIconVerified { get { return GetIcon("FPReaderIconVerified"); } }
        internal static System.Drawing.Icon FPReaderIconRemoved { get { return GetIcon("FPReaderIconRemoved"); } }
        internal static System.Drawing.Icon FPReaderIconTouched { get { return GetIcon("FPReaderIconTouched"); } }

        private static System.Drawing.Icon GetIcon(string name)
        {
            // GetObject returns null for a name the resources lack; a resource of another type
            // makes this cast throw InvalidCastException.
            return (System.Drawing.Icon)ResourceManager.GetObject(name, Culture);
        }
    }
}
