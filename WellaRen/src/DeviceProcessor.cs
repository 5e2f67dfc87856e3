/*
 * Declares an empty public class with no members.
 */
using System.Windows;

namespace WellaRen
{
    public class DeviceProcessor
    {
    }
}
