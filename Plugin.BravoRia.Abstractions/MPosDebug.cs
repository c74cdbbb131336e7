using System.Diagnostics;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Debug trace of the plug-in (START/END traces of every call).
    /// </summary>
    public static class MPosDebug
    {
        public static void WriteLine(string message)
        {
            Debug.WriteLine(message);
        }

        /// <summary>
        /// Writes the id in square brackets ahead of the message to the Debug output.
        /// </summary>
        public static void WriteLine(string message, string id)
        {
            Debug.WriteLine("[" + id + "] " + message);
        }
    }
}
