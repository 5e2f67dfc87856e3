using System.Collections.Generic;

namespace GarmeNia
{
  /// <summary>
  /// The top of undoStack is the current state. redoStack holds undone states, with the most
  /// recently undone on top.
  /// </summary>
  class ImportUndoRedo
  {
    private Stack<ImportState> undoStack = new Stack<ImportState>();
    private Stack<ImportState> redoStack = new Stack<ImportState>();

    /// <summary>
    /// Update the current settings with new settings
    /// </summary>
    public void Update( ImportState state )
    {
      // Clear the redo stack
      if(redoStack.Count > 0)
        redoStack.Clear();

      // Add the new state
      undoStack.Push(state);
    }


    /// <summary>
    /// Reset the undo/redo stacks
    /// </summary>
    public void Reset()
    {
      // Clear both stacks
      undoStack.Clear();
      redoStack.Clear();
    }


    /// <summary>
    /// Get/Set the current settings
    /// </summary>
    public ImportState Current
    {
      get
      {
        if(undoStack.Count == 0)
          return null;
        return undoStack.Peek();
      }
      set
      {
        if(value == null)
          return;

        if(redoStack.Count > 0)
          redoStack.Clear();

        undoStack.Push(value);
      }
    }


    /// <summary>
    /// Undo a settings state
    /// </summary>
    public ImportState Undo
    {
      // This getter changes the stacks, so each read performs an undo.
      get
      {
        // If there are states to "undo", remove the top state and use it to push the current state to the redo stack...
        if(undoStack.Count <= 1)
          return null;

        // At least two states are stored, so a state remains for the Peek below.
        redoStack.Push(undoStack.Pop());

        // ...Then return the top state to become the current state
        return undoStack.Peek();
      }
    }


    /// <summary>
    /// Redo a settings state
    /// </summary>
    public ImportState Redo
    {
      // This getter changes the stacks, so each read performs a redo.
      get
      {
        // If there are states to "redo", remove the top state and use it to push the "undo"ed current state back to the undo stack...
        if(redoStack.Count == 0)
          return null;

        undoStack.Push(redoStack.Pop());

        // ...Then return the top state to become the current state
        return undoStack.Peek();
      }
    }
  }
}
