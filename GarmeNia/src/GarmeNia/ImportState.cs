using System;

namespace GarmeNia
{
  /// <summary>
  /// Container for all import-related settings
  /// </summary>
  class ImportState
  {
    /// <summary>
    /// This is a snapshot kept on ImportUndoRedo's stacks, stored by reference.
    /// </summary>
    public UInt64 inPoint;
    public UInt64 outPoint;
    public string outputDirectory;
    public string outputName;
    public bool flip;
    public Settings settings;
  }
}
