/*
 * Holds process-wide state in a static class. Its static constructor creates the single VividAddIn
 * and the shared GlobalNotifyProperties before any member is first read, and starts with the clone
 * flag cleared.
 */
namespace Ixvatro.Vivid
{
    /// <summary>
    /// Global Variables.  Contains singletons and statics that should only be accessed as
    /// VividGlobals.(item).(item) as a process wide location.
    /// </summary>
    public static class VividGlobals
    {
        static VividGlobals()
        {
            VividAddIn = new VividAddIn();
            GlobalProperties = new GlobalNotifyProperties();
            InCloneOperation = false;
        }

        /// <summary>
        /// Gets the process singleton global instance of the VividAddIn class.
        /// </summary>
        public static VividAddIn VividAddIn { get; private set; }

        /// <summary>
        /// Unlike VividAddIn, this has a public setter, so any code can replace the shared
        /// instance.
        /// </summary>
        public static GlobalNotifyProperties GlobalProperties { get; set; }

        /// <summary>
        /// Gets or sets the flag for if in a clone operation
        /// </summary>
        public static bool InCloneOperation { get; set; }
    }
}
