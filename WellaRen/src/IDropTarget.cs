using System;

namespace WellaRen
{
    /// <summary>
    /// The drop target App implements for AutoPlay's InvokeProgID/InvokeVerb, with App's
    /// signatures. It does not carry OLE's IDropTarget IID: there the key state and effect are
    /// 32-bit DWORDs and POINTL holds 32-bit LONGs, while here they are 64-bit, so a COM caller
    /// would pass a different layout.
    /// </summary>
    public interface IDropTarget
    {
        int DragEnter(IntPtr pDataObj, UInt64 grfKeyState, POINTL pt, ref UInt64 pdwEffect);

        int DragOver(UInt64 grfKeyState, POINTL pt, ref UInt64 pdwEffect);

        int DragLeave();

        int Drop(IntPtr pDataObj, UInt64 grfKeyState, POINTL pt, ref UInt64 pdwEffect);
    }
}
