using System;

namespace GarmeNia
{
  /// <summary>
  /// Container for all "edit and save" related settings
  /// </summary>
  class EditState
  {
    /// <summary>
    /// This is a snapshot kept on EditUndoRedo's stacks, stored by reference.
    /// </summary>
    public UInt64 inPoint;
    public UInt64 outPoint;
    public int quality;
    public int view;
    public int external;
    public ClipMetadata metadata;
  }
}
