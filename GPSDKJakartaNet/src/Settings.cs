using System;
using System.Runtime.InteropServices;

using GPSDKJakarta;

namespace GPSDKJakartaNet
{
    /// <summary>
    /// Settings class that contains all configuration options for a simulation run:
    /// 
    /// Scope             -> Name of Jakarta infrastructure space (e.g. "Control")
    /// UserName          -> Username of Jakarta user account (e.g. "Admin").
    /// Password          -> Password of Jakarta user account (e.g. "Admin").
    /// </summary>
    public class Settings: IDisposable
    {
        public String Scope = null;
        public String UserName = null;
        public String Password = null;

        protected unsafe GPSDKJakarta.Settings* gpsdkJakartaSettings = null;

        public unsafe Settings()
        {
            // AllocHGlobal returns uninitialized memory, so a default native Settings is written
            // into the block before any use. It stays allocated until Cleanup frees it.
            gpsdkJakartaSettings = (GPSDKJakarta.Settings*)Marshal.AllocHGlobal(sizeof(GPSDKJakarta.Settings));
            *gpsdkJakartaSettings = new GPSDKJakarta.Settings();
        }  
        
        protected unsafe void Cleanup()
        {
            if (gpsdkJakartaSettings != null)
            {
                GPSDKJakarta.Settings* ptr = gpsdkJakartaSettings;
                // release() runs while the block is still allocated, before FreeHGlobal hands the
                // memory back.
                ptr->release();
                Marshal.FreeHGlobal((IntPtr)ptr);
                // Nulling the pointer makes a repeat call a no-op, so Dispose followed by the
                // finalizer frees nothing twice.
                gpsdkJakartaSettings = null;
            }
        }

        /// <summary>
        /// Returns the pointer to the unmanaged Settings object
        /// </summary>
        public unsafe IntPtr getPointer()
        {
            // After disposal this is IntPtr.Zero, which loginRefresh turns into a -1 result.
            return new IntPtr(gpsdkJakartaSettings);
        }

        //
        // Destruct
        //
        ~Settings()
        {
            // unmanaged cleanup
            Cleanup();
        }

        //
        // Dispose
        //
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // if user code called Dispose directly, clean up managed and unmanaged objects
            if (disposing)
            {
                // Both branches do the same unmanaged cleanup, since this class holds no other
                // disposable members.
                Cleanup();
            }
            else
            {
                // otherwise, just clean up the unmanaged bits
                Cleanup();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Suppress the garbage collection finalizer because we've specifically cleaned everything
            // up in this method. No need to do it twice.
            System.GC.SuppressFinalize(this);
        }
    }
}
