/*
 * Declares four named outcome values with implicit numbers 0 to 3.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using TextBox = System.Windows.Controls.TextBox;

namespace GarmeNia
{
    /// <summary>
    /// default(MissingFileReturnResult) is 0, which equals FindFile.
    /// </summary>
    public enum MissingFileReturnResult
    {
        FindFile,
        SkipFile,
        SkipFolder,
        SkipAll,
    }
}
