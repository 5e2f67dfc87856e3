// Stands in for the interop assembly of the "Windows Script Host Object Model" type library
// (wshom.ocx), which a COM reference would generate and which can't be referenced in this build.
// Only the members the importer calls are declared. They are declared as dispatch interfaces, so
// each call is bound by name through IDispatch; on Windows they reach the real WScript.Shell.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShell3
    {
        /// <summary>Returns the shortcut object (an IWshShortcut for a .lnk path).</summary>
        object CreateShortcut(string PathLink);
    }

    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), CoClass(typeof(WshShellClass))]
    public interface WshShell : IWshShell3
    {
    }

    /// <summary>The WScript.Shell class.</summary>
    [ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass
    {
    }

    [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        void Save();
    }
}
