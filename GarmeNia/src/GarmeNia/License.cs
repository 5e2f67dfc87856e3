/*
 * Wraps a native licensing library. The constructor reads the license type, registered name, days
 * left, system code and activation key from it once and stores them in fields; Activate sends a
 * name and key back. Each native call this class makes sits in a try/catch, so a missing or
 * failing library leaves fallback values instead of throwing: Free for the type, zero days, and
 * null strings. IsTrial re-reads name and key on every call, while the other getters return what
 * the constructor or Activate last stored.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Runtime.InteropServices;

namespace GarmeNia
{
    /// <summary>
    /// Contact fields with no logic; License creates an empty instance in its constructor, and
    /// nothing in this class fills it.
    /// </summary>
    public class UserInfo
    {
        public string firstName;
        public string lastName;
        public string emailAddress;
        public string street1;
        public string street2;
        public string city;
        public string state;
        public string country;
        public string mailcode;
    }
    public class License
    {
        //For License_Premium
        internal const int LICENSE_EXPIRED = 0;
        /// <summary>
        /// Integer codes named for what GetLicense returns. The code casts that int straight to
        /// LicenseType and never compares it against these constants.
        /// </summary>
        internal const int LICENSE_FREE = 1;
        internal const int LICENSE_PREMIUM = 2;
        internal const int LICENSE_PRO = 3;

        private string serialNumber;
        private string userName;
        private string systemCode;
        private string activationKey;
        /// <summary>
        /// Holds whatever GetDaysLeft returned at construction, or 0 if the native call threw.
        /// </summary>
        private int daysLeft;
        private LicenseType licenseType;
        public UserInfo userInfo;

        //For License_Premium
        [DllImport("GPCSLD.dll", EntryPoint = "_GetLicense@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern int GetLicense();
        
        [DllImport("GPCSLD.dll", EntryPoint = "_GetDaysLeft@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern int GetDaysLeft();

        /// <summary>
        /// Like the other IntPtr imports, this returns an ANSI string that the Init methods read
        /// with Marshal.PtrToStringAnsi; a null pointer becomes a null string.
        /// </summary>
        [DllImport("GPCSLD.dll", EntryPoint = "_GetSystemCode@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetSystemCode();

        [DllImport("GPCSLD.dll", EntryPoint = "_GetName@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetName();

        [DllImport("GPCSLD.dll", EntryPoint = "_GetActivationKey@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetActivationKey();

        [DllImport("GPCSLD.dll", EntryPoint = "_SetUserNameAndKey@8", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern int SetUserNameAndKey([MarshalAs(UnmanagedType.LPStr)] string userName, [MarshalAs(UnmanagedType.LPStr)] string actKey);

        [DllImport("GPCSLD.dll", EntryPoint = "_GetDeactCode@0", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetDeactivationCode();

        /// <summary>
        /// Reads the type the same way InitLicenseType does, without building a License. It falls
        /// back to Free if the native call throws, for example when the DLL cannot be loaded. The
        /// int is cast unchecked, so a code with no LicenseType member comes through as that raw
        /// number.
        /// </summary>
        public static LicenseType GetLicenseTypeStatic()
        {
            LicenseType licenseType = LicenseType.Free;
            try
            {
                licenseType = (LicenseType)GetLicense();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.AutoFlush = true;
            }
            return licenseType;
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
            set { this.serialNumber = value; }
        }
        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }
        public string SystemCode
        {
            get { return this.systemCode; }
            set { this.systemCode = value; }
        }
        public string ActivationKey
        {
            get { return this.activationKey; }
            set { this.activationKey = value; }
        }
        public int DaysLeft
        {
            get { return this.daysLeft; }
            set { this.daysLeft = value; }
        }

        /// <summary>
        /// Refreshes the name and key fields from the library first, so the answer reflects an
        /// activation done since construction and also overwrites any values set through the
        /// properties.
        /// </summary>
        public bool IsTrial()
        {
            InitUserName();
            InitActivationKey();
            // Counts as trial when the library reports the name "DEFAULT", or when the key is
            // empty or null (null also covers a failed read).
            if (userName.Equals("DEFAULT") || activationKey == "" || activationKey == null)
            {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills every cached field once, in this order. Later native state changes show up only
        /// through IsTrial or a new instance.
        /// </summary>
        public License()
        {
            InitLicenseType();
            InitUserName();
            InitDaysLeft();
            InitSystemCode();
            InitActivationKey();
            userInfo = new UserInfo();
        }

        /// <summary>
        /// Returns the value cached by the constructor; Activate does not refresh it.
        /// </summary>
        public LicenseType GetLicenseType()
        {
            return licenseType;
        }
        private void InitLicenseType()
        {
            licenseType = LicenseType.Free;
            try
            {
                licenseType = (LicenseType)GetLicense();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.AutoFlush = true;
            }
        }

        /// <summary>
        /// A zero here can mean either no days left or a failed native call; callers cannot tell
        /// which.
        /// </summary>
        private void InitDaysLeft()
        {
            try
            {
                daysLeft = GetDaysLeft();
            }
            catch (Exception e)
            {
                daysLeft = 0;
            }
        }

        /// <summary>
        /// systemCode ends up null when the call throws, and also when the library returns a null
        /// pointer.
        /// </summary>
        private void InitSystemCode()
        {
            //obtain system code from license
            try
            {
                IntPtr temp = GetSystemCode();
                systemCode = Marshal.PtrToStringAnsi(temp);
            }
            catch (Exception e)
            {
                systemCode = null;
            }
        }
        private void InitUserName()
        {
            try
            {
                IntPtr temp = GetName();
                userName = Marshal.PtrToStringAnsi(temp);
            }
            catch (Exception e)
            {
                userName = null;
            }
        }
        private void InitActivationKey()
        {
            try
            {
                IntPtr temp = GetActivationKey();
                activationKey = Marshal.PtrToStringAnsi(temp);
            }
            catch (Exception e)
            {
                activationKey = null;
            }
        }
        /// <summary>
        /// Sends the current userName and activationKey fields, which come from the constructor,
        /// IsTrial or the two-argument overload, to the library. Only a native return of 0 gives
        /// true; any exception, such as a missing DLL or entry point, is swallowed and gives false.
        /// </summary>
        public bool Activate()
        {
            bool bret = false;
            try
            {
                if (SetUserNameAndKey(userName, activationKey) == 0)
                    bret = true;
            }
            catch (Exception e)
            {
            }
            return bret;
        }
        /// <summary>
        /// Stores the name and key before calling, so the properties keep the new values even when
        /// activation fails.
        /// </summary>
        public bool Activate(string name, string key)
        {
			userName = name;
			activationKey = key;
            return Activate();
        }
    }
}
