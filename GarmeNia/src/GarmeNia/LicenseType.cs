/*
 * Declares four license levels; Expired is 0 and therefore the default value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace GarmeNia
{
    public enum LicenseType
    {
        Expired,
        Free,
        Premium,
        Pro,    
    }
}
