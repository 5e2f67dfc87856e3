/*
 * Declares three stages numbered from 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace GarmeNia
{
    internal enum WorkflowState
    {
        /// <summary>
        /// default(WorkflowState) is 0, which matches no member.
        /// </summary>
        S_IMPORT = 1,
        S_EDIT,
        S_EXPORT,
    };
}
