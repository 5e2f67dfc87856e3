using System;
using System.Collections.Generic;

namespace GarmeNia
{
  /// <summary>
  /// The top of undoStack is the current state. redoStack holds undone states, with the most
  /// recently undone on top.
  /// </summary>
  class EditUndoRedo
  {
    private Stack<EditState> undoStack = new Stack<EditState>();
    private Stack<EditState> redoStack = new Stack<EditState>();

    /// <summary>
    /// Get/Set the current settings
    /// </summary>
    public EditState Current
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
    /// Update the current settings with new settings
    /// </summary>
    public void Update( EditState state )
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
    /// Undo a settings state
    /// </summary>
    public EditState Undo
    {
      // This getter changes the stacks, so each read performs an undo.
      get
      {
        // If there are states to "undo", remove the top state and use it to push the current state to the redo stack...
        if(undoStack.Count <= 1)
          return null;

        // At least two states are stored here, so undoStack is not empty after the Pop.
        redoStack.Push(undoStack.Pop());

        // ...Then return the top state to become the current state
        return undoStack.Peek();
      }
    }


    /// <summary>
    /// Redo a settings state
    /// </summary>
    public EditState Redo
    {
      // This getter changes the stacks, so each read performs a redo.
      get
      {
        // If there are states to "redo", remove the top state and use it to push the "undo"ed current state back to the undo stack...
        if(redoStack.Count <= 0)
          return null;

        undoStack.Push(redoStack.Pop());

        // ...Then return the top state to become the current state
        return undoStack.Peek();
      }
    }
  }
}
