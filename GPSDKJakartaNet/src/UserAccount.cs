using System;
using System.Runtime.InteropServices;

using GPSDKJakarta;

namespace GPSDKJakartaNet
{
    /// <summary>
    /// The UserAccount class enables user administration
    /// 
    /// </summary>
    public class UserAccount : IDisposable
    {
        protected unsafe GPSDKJakarta.UserAccount* gpsdkJakartaUserAccount = null;

        public unsafe UserAccount()
        {
            // AllocHGlobal returns uninitialized memory, so a default native UserAccount is
            // written into the block. It stays allocated until Cleanup frees it.
            gpsdkJakartaUserAccount = (GPSDKJakarta.UserAccount*)Marshal.AllocHGlobal(sizeof(GPSDKJakarta.UserAccount));
            *gpsdkJakartaUserAccount = new GPSDKJakarta.UserAccount();
        }  
        
        protected unsafe void Cleanup()
        {
            if (gpsdkJakartaUserAccount != null)
            {
                GPSDKJakarta.UserAccount* ptr = gpsdkJakartaUserAccount;
                // release() must run before FreeHGlobal, while the block is still valid.
                ptr->release();
                Marshal.FreeHGlobal((IntPtr)ptr);
                // Nulling the pointer lets Cleanup run again without freeing twice, and it makes
                // later loginRefresh calls return -1.
                gpsdkJakartaUserAccount = null;
            }
        }

        /// <summary>
        /// loginRefresh will refresh the security token for the given session
        ///
        /// </summary>
        /// <param name="settings">Settings object with website details and credentials</param>
        public unsafe int loginRefresh(Settings settings)
        {
            // -1 means this account has already been disposed.
            if (gpsdkJakartaUserAccount == null)
                return -1;

            // settings must not be null. A disposed Settings gives a null pointer, which also
            // returns -1.
            GPSDKJakarta.Settings* authenticationPtr = (GPSDKJakarta.Settings*)settings.getPointer().ToPointer();
            if (authenticationPtr == null)
                return -1;

            // The native call is static and gets only the settings pointer. Any other result is
            // the native return value, passed through unchanged.
            return GPSDKJakarta.UserAccount.loginRefresh(authenticationPtr);
        }

        //
        // Destruct
        //
        ~UserAccount()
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
