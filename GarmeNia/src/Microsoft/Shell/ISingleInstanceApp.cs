using System.Collections.Generic;

namespace Microsoft.Shell
{
    /// <summary>
    /// Implemented on the 'main' that is shared by multiple instances of the app,
    /// so that the communications class can call into it.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// This method will get called when another client instance attempts to activate
        /// this already running single instance.
        /// </summary>
        /// <param name="args">The command line arguments from another instance of this program.</param>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
