/*
 * Routes the main window's commands, keyboard shortcuts and menu actions to their handlers and
 * decides when each command is enabled. It also manages the OpenGL visualizer on a second screen,
 * the conversion queue's context menu and the queue's status display. Files are brought in through
 * AddFiles, which pairs .mts clips into left and right views where it can. Most methods share the
 * window's fields: currentState and monitorState control which commands are enabled,
 * conversionQueue and running drive the queue display, and isLoading tells the launch hooks
 * whether to act now or only record a startup state. SetupCommandBindings must run before any of
 * the bound commands or key gestures can reach CommandExecuted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;
using System.Xml.Schema;
using VelsaDex;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Tears down any existing secondary visualizer and, when enable is true and type is not
        /// gpVisualizerTypeNone, builds a new one. The new visualizer is initialised for the chosen
        /// OpenGL player type, shown, and attached to mediaPlayer. Calling it with enable false, or
        /// with the None type, therefore only removes the current visualizer. With a single screen
        /// the method returns at once, and then even an existing visualizer is left in place.
        /// </summary>
        private void OpenGLFullScreenSecondary(bool enable, VelsaDex.OpenGLPlayerTypes type)
        {
            // multi-screen support
            if (System.Windows.Forms.Screen.AllScreens.Length <= 1)
            {
                // This return comes before the teardown below, so a visualizer created earlier
                // stays attached when the screen count drops to one.
                return;
            }

            // The old visualizer is detached from the player before it is disposed, so the player
            // no longer holds a disposed object. The field is then cleared, which lets the later
            // early returns leave a consistent state.
            if (visualizerSecondaryFullscreen != null)
            {
                // The player may not exist yet, so the detach is skipped when it is null; the
                // dispose still happens.
                if (mediaPlayer != null)
                {
                    mediaPlayer.RemoveMediaPlayerVisualizer(visualizerSecondaryFullscreen);
                }

            // kill visualizer
                visualizerSecondaryFullscreen.Dispose();
                // Clearing the field here means a later call does not try to remove or dispose the
                // same object twice.
                visualizerSecondaryFullscreen = null;
            }


            // Without a window host there is no picture-control handle, so the screen test below
            // cannot run. The method stops after teardown.
            if (mediaPlayerWindowHost == null)
                return;
            // Teardown has already been done by this point, so a disable request or the None type
            // ends with no secondary visualizer at all.
            if (!enable || type == VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeNone)
                return;

            // The default target is fullscreen on a secondary screen. It is switched below when
            // the video window is not on the primary screen.
            VelsaDex.CFMediaPlayerVisualizerOpenGLWindowPlacementOptions windowPlacement = VelsaDex.CFMediaPlayerVisualizerOpenGLWindowPlacementOptions.SecondaryFullscreen;

            // Module handle of the running assembly's first module. It is passed into the OpenGL
            // init argument below.
            IntPtr ip = System.Runtime.InteropServices.Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]);

            // This checks whether the picture control's screen overlaps the primary screen. If the
            // video sits on another monitor, the fullscreen copy goes to the primary one instead,
            // so the two do not share a screen.
            if (!Screen.PrimaryScreen.Bounds.IntersectsWith(Screen.FromHandle(mediaPlayerWindowHost.hwndPictureControl).Bounds))
            {
                // Example: with the picture control on the second monitor, the bounds do not
                // intersect and the visualizer is placed fullscreen on the primary screen.
                windowPlacement = VelsaDex.CFMediaPlayerVisualizerOpenGLWindowPlacementOptions.PrimaryFullscreen;
            }

            // One init argument is built from the module handle and is shared by whichever case of
            // the switch runs.
            VelsaDex.CFMediaPlayerManagedOpenGLPrepackagedInitArg openGLInit = new CFMediaPlayerManagedOpenGLPrepackagedInitArg(ip);

            try
            {
                // A fresh visualizer object is created for each call. If initialisation fails it
                // is kept and still shown and attached below. Failures are written to the
                // console, and an exception drops the visualizer.
                visualizerSecondaryFullscreen = new VelsaDex.CFMediaPlayerVisualizerManaged();

                // Each case passes its own player type and the chosen window placement. A non-zero
                // return from InitManagedToOpenGLPlayer counts as failure. Any type not listed,
                // including gpVisualizerTypeNone, falls to default and leaves the visualizer
                // uninitialised.
                switch (type)
                {
                    // Raw type: the visualizer is initialised with no follow-up call.
                    case VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeRaw:
                        if (visualizerSecondaryFullscreen.InitManagedToOpenGLPlayer(VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeRaw, openGLInit, (int)windowPlacement) != 0)
                        {
                            System.Console.WriteLine("OpenGL failed to Initialize");
                        }
                        break;
                    // The letterbox case initialises the visualizer and then turns the letterbox
                    // suggestion off with SetLetterboxSuggestion(false).
                    case VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeRawLetterbox:
                        if (visualizerSecondaryFullscreen.InitManagedToOpenGLPlayer(VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeRawLetterbox, openGLInit, (int)windowPlacement) != 0)
                        {
                            System.Console.WriteLine("OpenGL failed to Initialize");
                        }
                        // This runs whether or not initialisation returned zero.
                        visualizerSecondaryFullscreen.SetLetterboxSuggestion(false);
                        break;
                    // The zoom variant is the only case that passes the extra integer argument
                    // 65536 to InitManagedToOpenGLPlayer.
                    case VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeRawLetterboxZoom:
                        if (visualizerSecondaryFullscreen.InitManagedToOpenGLPlayer(VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeRawLetterboxZoom, openGLInit, (int)windowPlacement, 65536) != 0)
                        {
                            System.Console.WriteLine("OpenGL failed to Initialize");
                        }
                        // As in the plain letterbox case, the suggestion is turned off even when
                        // initialisation has failed.
                        visualizerSecondaryFullscreen.SetLetterboxSuggestion(false);
                        break;
                    // The stereo cases, separate, interleaved and side-by-side, differ only in the
                    // player type they pass.
                    case VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeStereoSeparate:
                        if (visualizerSecondaryFullscreen.InitManagedToOpenGLPlayer(VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeStereoSeparate, openGLInit, (int)windowPlacement) != 0)
                        {
                            System.Console.WriteLine("OpenGL failed to Initialize");
                        }
                        break;
                    // Stereo interleaved: same pattern as the separate case above.
                    case VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeStereoInterleaved:
                        if (visualizerSecondaryFullscreen.InitManagedToOpenGLPlayer(VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeStereoInterleaved, openGLInit, (int)windowPlacement) != 0)
                        {
                            System.Console.WriteLine("OpenGL failed to Initialize");
                        }
                        break;
                    // Stereo side-by-side: same pattern as the other stereo cases.
                    case VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeStereoSideBySide:
                        if (visualizerSecondaryFullscreen.InitManagedToOpenGLPlayer(VelsaDex.OpenGLPlayerTypes.gpVisualizerTypeStereoSideBySide, openGLInit, (int)windowPlacement) != 0)
                        {
                            System.Console.WriteLine("OpenGL failed to Initialize");
                        }
                        break;
                    // For an unlisted type, the object created above stays in the field and is
                    // shown and attached after the try block.
                    default:
                        break;
                }
            }
            catch
            {
                // On any exception the visualizer is disposed and the field cleared, and the
                // method returns before the show and attach steps, so the player never receives a
                // partly built visualizer.
                System.Console.WriteLine("OpenGL Exception");
                // A constructor that throws leaves the field holding the previous value, which the
                // teardown above already set to null. This check covers that case.
                if (visualizerSecondaryFullscreen != null)
                {
                    visualizerSecondaryFullscreen.Dispose();
                    visualizerSecondaryFullscreen = null;
                }
                // Returning here skips SwapEyes, ShowWindow and AddMediaPlayerVisualizer.
                return;
            }

            // The eye order follows the SecondarySwapChannelsMenuItem check state at the moment
            // the visualizer is built. A later toggle of that menu item needs a rebuild or a
            // separate call to reach this visualizer.
            visualizerSecondaryFullscreen.SwapEyes(SecondarySwapChannelsMenuItem.IsChecked);
            // The window is shown before the visualizer is attached to the player, and
            // RefreshVideo comes last, after the attach.
            visualizerSecondaryFullscreen.ShowWindow();
            mediaPlayer.AddMediaPlayerVisualizer(visualizerSecondaryFullscreen);
            mediaPlayer.RefreshVideo();
        }

        /// <summary>
        /// Registers every window-level command with CommandExecuted and assigns its keyboard
        /// shortcuts. Because every binding points at the same handler, CommandExecuted tells the
        /// commands apart by reference. Commands with a CanExecute handler are enabled or greyed
        /// out according to the workflow state. This method must run once before any of these
        /// gestures or menu commands can take effect. A second run would add duplicate bindings.
        /// </summary>
        private void SetupCommandBindings()
        {
            CommandBindings.Add(new System.Windows.Input.CommandBinding(PlayPauseCommand, CommandExecuted));
            // Space toggles play and pause for the whole window through the window's
            // InputBindings.
            InputBindings.Add(new System.Windows.Input.InputBinding(PlayPauseCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Space)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(ForwardCommand, CommandExecuted));
            // Plain Right and Shift+Right both step forward; Ctrl+Right is taken by EndCommand
            // below.
            InputBindings.Add(new System.Windows.Input.InputBinding(ForwardCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Right)));
            InputBindings.Add(new System.Windows.Input.InputBinding(ForwardCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Right, System.Windows.Input.ModifierKeys.Shift)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(BackCommand, CommandExecuted));
            // Plain Left and Shift+Left both step back; Ctrl+Left is taken by BeginningCommand
            // below.
            InputBindings.Add(new System.Windows.Input.InputBinding(BackCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Left)));
            InputBindings.Add(new System.Windows.Input.InputBinding(BackCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Left, System.Windows.Input.ModifierKeys.Shift)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(EndCommand, CommandExecuted));
            InputBindings.Add(new System.Windows.Input.InputBinding(EndCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.End)));
            // End and Ctrl+Right both seek to the end.
            InputBindings.Add(new System.Windows.Input.InputBinding(EndCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Right, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(BeginningCommand, CommandExecuted));
            InputBindings.Add(new System.Windows.Input.InputBinding(BeginningCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Home)));
            // Home and Ctrl+Left both seek to the beginning.
            InputBindings.Add(new System.Windows.Input.InputBinding(BeginningCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Left, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(EnterFullScreenCommand, CommandExecuted));
            // Alt+Enter enters fullscreen. CommandExecuted ignores it when the window is already
            // fullscreen.
            InputBindings.Add(new System.Windows.Input.InputBinding(EnterFullScreenCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Return, System.Windows.Input.ModifierKeys.Alt)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(ExitFullScreenCommand, CommandExecuted));
            // Escape with no modifiers leaves fullscreen. It does nothing when the window is not
            // fullscreen.
            InputBindings.Add(new System.Windows.Input.InputBinding(ExitFullScreenCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Escape, System.Windows.Input.ModifierKeys.None)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(Match3DCommand, CommandExecuted));
            // Ctrl+M runs the 3D match command.
            InputBindings.Add(new System.Windows.Input.InputBinding(Match3DCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.M, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(ExitCommand, CommandExecuted));
            // Ctrl+Q closes the main window.
            InputBindings.Add(new System.Windows.Input.InputBinding(ExitCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Q, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(OpenDeviceWindowCommand, CommandExecuted));
            // Ctrl+D opens the device window.
            InputBindings.Add(new System.Windows.Input.InputBinding(OpenDeviceWindowCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.D, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(LaunchWindowCommand, CommandExecuted));
            // Ctrl+L shows the launch window.
            InputBindings.Add(new System.Windows.Input.InputBinding(LaunchWindowCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.L, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(LoadTemplateCommand, CommandExecuted));
            // Ctrl+T loads a template.
            InputBindings.Add(new System.Windows.Input.InputBinding(LoadTemplateCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Control)));

            //General commands
            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Save, CommandExecuted, CommandCanExecuteSaveProject));

            // The built-in WPF application commands get no InputBinding here. They rely on the
            // gestures WPF already defines for them, such as Ctrl+S for Save. SaveAs has no
            // CanExecute handler, so it is always enabled.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.SaveAs, CommandExecuted));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Open, CommandExecuted, CommandCanExecuteOpenProject));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.New, CommandExecuted, CommandCanExecuteNewProject));

            // Export and export-still share CommandCanExecuteExport, so both are enabled only in
            // the edit state with an asset being edited. Ctrl+E exports and Ctrl+Shift+E exports a
            // still.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(ExportCommand, CommandExecuted, CommandCanExecuteExport));
            InputBindings.Add(new System.Windows.Input.InputBinding(ExportCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.E, System.Windows.Input.ModifierKeys.Control)));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(ExportStillCommand, CommandExecuted, CommandCanExecuteExport));
            InputBindings.Add(new System.Windows.Input.InputBinding(ExportStillCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.E, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift)));

            // Undo and Redo each have their own CanExecute handler, which asks the undo stack
            // whether an action is available.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Undo, CommandExecuted, CommandCanExecuteUndo));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Redo, CommandExecuted, CommandCanExecuteRedo));

            // Copy and Paste share one CanExecute rule: they are enabled only in the edit state.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Copy, CommandExecuted, CommandCanExecuteCopyPaste));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Paste, CommandExecuted, CommandCanExecuteCopyPaste));

            // Help has no CanExecute handler and is always available.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Help, CommandExecuted));

            CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomPasteCommand, CommandExecuted, CommandCanExecuteCustomCopyPaste));
            // Custom paste uses Ctrl+Shift+V, separate from the ordinary Ctrl+V paste.
            InputBindings.Add(new System.Windows.Input.InputBinding(CustomPasteCommand, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.V, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift)));

            // Assigning the command to these menu items lets their enabled state follow the
            // CanExecute handlers and routes their clicks to CommandExecuted.
            this.CustomPasteMenuItem.Command = CustomPasteCommand;
            this.ExitMenuItem.Command = ExitCommand;
        }


        /// <summary>
        /// Save is always enabled, whatever the workflow state.
        /// </summary>
        private void CommandCanExecuteSaveProject(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// New project is always enabled, whatever the workflow state.
        /// </summary>
        private void CommandCanExecuteNewProject(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Open project is always enabled, whatever the workflow state.
        /// </summary>
        private void CommandCanExecuteOpenProject(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Enables Copy and Paste only in the edit state; in every other workflow state they are
        /// disabled.
        /// </summary>
        private void CommandCanExecuteCopyPaste(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if ((currentState == WorkflowState.S_EDIT))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
                return;
            }

        }

        /// <summary>
        /// Export is enabled only when an asset is being edited and the window is in the edit
        /// state. The null check comes first, so a missing asset disables export in every state.
        /// </summary>
        private void CommandCanExecuteExport(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // With no asset being edited there is nothing to export, so both export commands are
            // disabled even in the edit state.
            if (playListAssetEditing == null)
            {
                e.CanExecute = false;
                return;
            }

            if ((currentState == WorkflowState.S_EDIT))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
                return;
            }

        }

        /// <summary>
        /// Custom paste follows the same rule as ordinary copy and paste: it is enabled only in the
        /// edit state.
        /// </summary>
        private void CommandCanExecuteCustomCopyPaste(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Summary:
            //     Determines whether this command can execute in its current state.
            //
            // Returns:
            //     true if the command can execute; otherwise, false.

            if ((currentState == WorkflowState.S_EDIT))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
                return;
            }

        }

        /// <summary>
        /// Undo is enabled only if four things hold: the window is in the edit state, a play list
        /// and an undo stack exist, the monitor is showing Program or Source, and the stack reports
        /// that it can undo. The default false covers every early exit.
        /// </summary>
        private void CommandCanExecuteUndo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Setting false first means any path that does not reach CanUndo leaves the command
            // disabled.
            e.CanExecute = false;

            if (currentState != WorkflowState.S_EDIT)
            {
                return;
            }

            if (playList != null && undoStack != null)
            {
                // In any other monitor state Undo stays disabled even when the stack holds
                // actions.
                if (monitorState == MonitorState.Program || monitorState == MonitorState.Source)
                {
                    e.CanExecute = undoStack.CanUndo();
                }
            }
        }

        /// <summary>
        /// Redo follows the same rules as Undo but does not check playList. It asks the undo stack
        /// for CanRedo, and only when the monitor is showing Program or Source.
        /// </summary>
        private void CommandCanExecuteRedo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Defaulting to false covers the non-edit states, a null stack and other monitor
            // states.
            e.CanExecute = false;

            if (currentState != WorkflowState.S_EDIT)
            {
                return;
            }

            if (undoStack != null)
            {
                if (monitorState == MonitorState.Program || monitorState == MonitorState.Source)
                {
                    e.CanExecute = undoStack.CanRedo();
                }
            }
        }

        /// <summary>
        /// Single handler for every command bound in SetupCommandBindings. It compares e.Command by
        /// reference against each known command in turn, and the first match runs its action. A
        /// command that matches none of them is ignored. The chain also tests in and out point,
        /// print and J/K/L commands; these act only if bindings routed to this handler exist for
        /// them.
        /// </summary>
        private void CommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Reference equality works because each command is a single shared instance, the one
            // registered in the bindings.
            if (object.ReferenceEquals(e.Command, SetInPointCommand))
            {
                SetInPointToCurrent();
            }
            else
            {
                // Sets the out point to the current position.
                if (object.ReferenceEquals(e.Command, SetOutPointCommand))
                {
                    SetOutPointToCurrent();
                }
                else
                {
                    // Jumps to the stored in point.
                    if (object.ReferenceEquals(e.Command, GotoInPointCommand))
                    {
                        GoToInPoint();
                    }
                    else
                    {
                        // Jumps to the stored out point.
                        if (object.ReferenceEquals(e.Command, GotoOutPointCommand))
                        {
                            GoToOutPoint();
                        }
                        else
                        {
                            // Toggles between play and pause.
                            if (object.ReferenceEquals(e.Command, PlayPauseCommand))
                            {
                                TogglePlay();
                            }
                            else
                            {
                                // Steps playback forward.
                                if (object.ReferenceEquals(e.Command, ForwardCommand))
                                {
                                    StepForward();
                                }
                                else
                                {
                                    // Steps playback back.
                                    if (object.ReferenceEquals(e.Command, BackCommand))
                                    {
                                        StepBack();
                                    }
                                    else
                                    {
                                        // Seeks to the end.
                                        if (object.ReferenceEquals(e.Command, EndCommand))
                                        {
                                            SeekToEnd();
                                        }
                                        else
                                        {
                                            // Seeks to the beginning.
                                            if (object.ReferenceEquals(e.Command, BeginningCommand))
                                            {
                                                SeekToBeginning();
                                            }
                                            else
                                            {
                                                // Entering fullscreen is guarded by the
                                                // fullscreenVideo flag, so pressing Alt+Enter again
                                                // while already fullscreen does nothing. The flag is
                                                // set before FullScreenVideo runs.
                                                if (object.ReferenceEquals(e.Command, EnterFullScreenCommand))
                                                {
                                                    if (!this.fullscreenVideo)
                                                    {
                                                        this.fullscreenVideo = true;
                                                        FullScreenVideo(true);
                                                    }
                                                }
                                                else
                                                {
                                                    // Leaving fullscreen mirrors the enter case: the
                                                    // flag is cleared first, and nothing happens when
                                                    // the window is not fullscreen.
                                                    if (object.ReferenceEquals(e.Command, ExitFullScreenCommand))
                                                    {
                                                        if (this.fullscreenVideo)
                                                        {
                                                            this.fullscreenVideo = false;
                                                            FullScreenVideo(false);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Runs the 3D match action for the pair.
                                                        if (object.ReferenceEquals(e.Command, Match3DCommand))
                                                        {
                                                            MatchPair();
                                                        }
                                                        else
                                                        {
                                                            // Closing the window goes through the normal Close
                                                            // path, so any closing handlers on the window still
                                                            // run.
                                                            if (object.ReferenceEquals(e.Command, ExitCommand))
                                                            {
                                                                this.Close();
                                                            }
                                                            else
                                                            {
                                                                // Opens help.
                                                                if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Help))
                                                                {
                                                                    Help();
                                                                }
                                                                else
                                                                {
                                                                    // Opens the device window.
                                                                    if (object.ReferenceEquals(e.Command, OpenDeviceWindowCommand))
                                                                    {
                                                                        LaunchDeviceWindow();
                                                                    }
                                                                    else
                                                                    {
                                                                        // Shows the launch window.
                                                                        if (object.ReferenceEquals(e.Command, LaunchWindowCommand))
                                                                        {
                                                                            ShowLaunchWindow();
                                                                        }
                                                                        else
                                                                        {
                                                                            // The edit-state check repeats the CanExecute rule,
                                                                            // so the export window opens only in the edit state.
                                                                            // Unlike CanExecute, this check does not look at
                                                                            // playListAssetEditing.
                                                                            if (object.ReferenceEquals(e.Command, ExportCommand))
                                                                            { 
                                                                                if (currentState == WorkflowState.S_EDIT)
                                                                                    OpenExportWindow();
                                                                            }
                                                                            else
                                                                            {
                                                                                // Export-still has the same edit-state guard as
                                                                                // export.
                                                                                if (object.ReferenceEquals(e.Command, ExportStillCommand))
                                                                                {
                                                                                    if (currentState == WorkflowState.S_EDIT)
                                                                                        ExportStillImage();
                                                                                }
                                                                                else
                                                                                {

                                                                                    // Loads a template.
                                                                                    if (object.ReferenceEquals(e.Command, LoadTemplateCommand))
                                                                                    {
                                                                                        LoadTemplate();
                                                                                    }
                                                                                    else if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.New))
                                                                                    {
                                                                                        // After the project dialogs and actions, the main
                                                                                        // window takes back focus so its keyboard shortcuts
                                                                                        // keep working.
                                                                                        NewProject();
                                                                                        this.Focus();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Save))
                                                                                        {
                                                                                            // Saves the project and gives focus back to the main
                                                                                            // window.
                                                                                            SaveProject();
                                                                                            this.Focus();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.SaveAs))
                                                                                            {
                                                                                                // Saves the project under a new name and gives focus
                                                                                                // back to the main window.
                                                                                                SaveProjectAs();
                                                                                                this.Focus();
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Open))
                                                                                                {
                                                                                                    // Opens a project and gives focus back to the main
                                                                                                    // window.
                                                                                                    LoadProject();
                                                                                                    this.Focus();
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Undo))
                                                                                                    {
                                                                                                        // The enabled state of Undo comes from
                                                                                                        // CommandCanExecuteUndo, so this branch runs only
                                                                                                        // when the undo stack allowed it.
                                                                                                        Undo();
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Redo))
                                                                                                        {
                                                                                                            // The enabled state of Redo comes from
                                                                                                            // CommandCanExecuteRedo, so this branch runs only
                                                                                                            // when the undo stack allowed it.
                                                                                                            Redo();
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Copy))
                                                                                                            {
                                                                                                                // Copies in the edit state.
                                                                                                                Copy();
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Paste))
                                                                                                                {
                                                                                                                    // Ordinary paste always passes uint.MaxValue to
                                                                                                                    // Paste; custom paste goes through CustomPaste
                                                                                                                    // instead.
                                                                                                                    Paste(uint.MaxValue);
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if (object.ReferenceEquals(e.Command, CustomPasteCommand))
                                                                                                                    {
                                                                                                                        // Runs the custom paste.
                                                                                                                        CustomPaste();
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        if (object.ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Print))
                                                                                                                        {
                                                                                                                            // Print opens the same export window as the export
                                                                                                                            // command, but without an edit-state check.
                                                                                                                            OpenExportWindow();
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            if (object.ReferenceEquals(e.Command, JKeyCommand))
                                                                                                                            {
                                                                                                                                // J rewinds.
                                                                                                                                Rewind();
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                if (object.ReferenceEquals(e.Command, KKeyCommand))
                                                                                                                                {
                                                                                                                                    // K stops playback.
                                                                                                                                    StopPlay();
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    if (object.ReferenceEquals(e.Command, LKeyCommand))
                                                                                                                                    {
                                                                                                                                        // L fast-forwards.
                                                                                                                                        FastForward();
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for an external request to open the import room. While files are loading it
        /// only records S_IMPORT as the startup state for later use. Otherwise it loads the import
        /// room and then brings the window to the front.
        /// </summary>
        public void LaunchHookImport()
        {
            // isLoading is true while AddFiles is running. Switching rooms in the middle of a load
            // is deferred this way.
            if(this.isLoading)
            {
                this.startupState = WorkflowState.S_IMPORT;
            }
            else
            {
                this.LoadImportRoom();
                this.Activate();
            }
        }

        /// <summary>
        /// Same pattern as LaunchHookImport, but for the edit room. Here the window is activated
        /// before the room loads, the reverse of the import order.
        /// </summary>
        public void LaunchHookEdit()
        {
            if(this.isLoading)
            {
                this.startupState = WorkflowState.S_EDIT;
            }
            else
            {
                this.Activate();
                this.LoadEditRoom();
            }
        }

        /// <summary>
        /// Opens the device window at once, whether or not files are loading.
        /// </summary>
        public void LaunchHookDevices()
        {
            LaunchDeviceWindow();
        }

        /// <summary>
        /// Stores the caller's choice in bLaunchWindow and does nothing else.
        /// </summary>
        public void LaunchAgain(bool launchAgain)
        {
            bLaunchWindow = launchAgain;
        }

        public void ResetLaunchWindow()
        {
        }

        /// <summary>
        /// The menu click flips fullscreenVideo before calling FullScreenVideo, so the flag and the
        /// screen mode stay in step with the keyboard commands, which use the same flag.
        /// </summary>
        private void FullScreen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            fullscreenVideo = !fullscreenVideo;

            FullScreenVideo(fullscreenVideo);
        }

        /// <summary>
        /// Removes the right-clicked conversion item and keeps something sensible selected. The
        /// next item takes the same index, or the last item if the removed one was at the end. When
        /// the queue empties, the import player returns to a clip from the import list, or is
        /// hidden if there are no clips.
        /// </summary>
        private void ConversionQueueItemRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The item comes from the menu item's DataContext, so the menu must be bound to a
            // ConversionItem. The casts throw if it is not.
            System.Windows.Controls.MenuItem currentMenuItem = (System.Windows.Controls.MenuItem)e.Source;

            ConversionItem ci = (ConversionItem)currentMenuItem.DataContext;
            // The index is taken before removal so the selection can stay at the same place in the
            // list.
            int index = conversionQueue.IndexOf(ci);
            conversionQueue.Remove(ci);

            if (conversionQueue.Count > 0)
            {
                // Example: removing the third of three items leaves two, so index 2 is past the
                // end and the selection moves to index 1. Removing the first of three keeps index
                // 0, which is now the old second item.
                if (index >= conversionQueue.Count)
                    ConversionListBox.SelectedIndex = conversionQueue.Count - 1;
                else
                    ConversionListBox.SelectedIndex = index;
            }
            else
            {
                // With no conversions left, the player goes back to the import bin. If nothing is
                // selected there, the first clip is selected before it is loaded.
                if (clipList.Count > 0)
                {
                    if (ImportListBox.SelectedItem == null)
                        ImportListBox.SelectedIndex = 0;
                    LoadFile((ImportItem)ImportListBox.SelectedItem);
                }
                else
                {
                    // With no clips at all there is nothing to preview, so the player border is
                    // hidden.
                    importMediaPlayerBorder.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Context-menu handler that resets the clicked conversion item to waiting. It does not
        /// start the queue.
        /// </summary>
        private void ConversionQueueItemReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem currentMenuItem = (System.Windows.Controls.MenuItem)e.Source;

            ConversionItem ci = (ConversionItem)currentMenuItem.DataContext;
            ResetExportItemStatus(ci);
        }

        /// <summary>
        /// Marks an item as waiting again and refreshes the queue display. Items currently
        /// Processing are left alone, and a null item is ignored. Clearing alreadyAdded means that
        /// when the item completes again, UpdateQueue adds its output file to the edit list once
        /// more.
        /// </summary>
        private void ResetExportItemStatus(ConversionItem ci)
        {
            if (ci == null)
                return;

            if (ci.status != ConversionItem.MuxStatus.Processing)
            {
                ci.status = ConversionItem.MuxStatus.Waiting;
                ci.alreadyAdded = false;
                // Removing the item and reinserting it at the same index keeps the queue order.
                // The collection still sees a change, which lets anything bound to it show the new
                // status.
                int index = conversionQueue.IndexOf(ci);
                conversionQueue.Remove(ci);
                conversionQueue.Insert(index, ci);
                // UpdateQueue then recomputes the buttons and grids from the new set of statuses.
                UpdateQueue();
            }
        }

        /// <summary>
        /// Context-menu handler that resets the clicked item and starts the queue if it is idle.
        /// </summary>
        private void ConversionQueueItemRestart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem currentMenuItem = (System.Windows.Controls.MenuItem)e.Source;

            ConversionItem ci = (ConversionItem)currentMenuItem.DataContext;
            RestartConversionItemStatus(ci);
        }

        /// <summary>
        /// Resets the item to waiting like ResetExportItemStatus, but does not reinsert it or call
        /// UpdateQueue. If no conversion is running and CanStartConversion agrees, it starts the
        /// queue and shows the stop controls in place of the process controls. If a conversion is
        /// already running, the item just waits its turn.
        /// </summary>
        private void RestartConversionItemStatus(ConversionItem ci)
        {
            if (ci == null)
                return;

            if (ci.status != ConversionItem.MuxStatus.Processing)
            {
                ci.status = ConversionItem.MuxStatus.Waiting;
                ci.alreadyAdded = false;

                int index = conversionQueue.IndexOf(ci);
                // When the queue is already running, the waiting item is left for the running
                // queue to reach.
                if (!this.running)
                {
                    if (this.CanStartConversion())
                    {
                        this.StartQueue();
                        // The grids are swapped straight away here rather than through
                        // UpdateQueue.
                        this.ProcessFor3DGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.StopConversionGrid.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the conversion queue to update progress, hand finished files to the edit list and
        /// switch the step buttons. The queue counts as done when no item is Waiting and no item is
        /// Processing while running. An empty queue is therefore done.
        /// </summary>
        private void UpdateQueue()
        {
            bool done = true;
            List<ConversionItem> added = new List<ConversionItem>();
            ConversionItem current = null;
            bool currentIfFound = false;
            foreach (GarmeNia.ConversionItem ci in conversionQueue)
            {
                // A Processing item counts as active only while running is true. A leftover
                // Processing status after a stop does not keep the queue open.
                if (ci.status == ConversionItem.MuxStatus.Processing && this.running)
                {
                    // If more than one item qualifies, the last one found gets the progress value
                    // below.
                    current = ci;
                    currentIfFound = true;
                    done = false;
                }
                else if (ci.status == ConversionItem.MuxStatus.Waiting)
                {
                    // Any waiting item keeps the queue open and the step 2 button hidden.
                    done = false;
                }
                else if (ci.status == ConversionItem.MuxStatus.Complete && !ci.alreadyAdded)
                {
                    // The alreadyAdded flag makes each completed item's output file reach the edit
                    // list only once per completion, however often UpdateQueue runs.
                    added.Add(ci);
                    ci.alreadyAdded = true;
                    AddFileToEditList(ci.fileNameOut);
                }
            }

            if (currentIfFound)
            {
                // The converter's progress is copied onto the active item and capped at 100.
                // Example: a reading of 103 is stored as 100.
                current.percentComplete = this.stereoconverter.GetProgress();

                if (current.percentComplete > 100)
                    current.percentComplete = 100;
            }

            // When everything has finished, running is cleared, the start/stop button and auto-add
            // box are hidden, and the button for step 2 is shown.
            if (done)
            {
                running = false;
                ConversionStartStopButton.IsEnabled = false;
                ConversionStartStopButton.Visibility = System.Windows.Visibility.Hidden;
                AutoAddCheckBox.Visibility = System.Windows.Visibility.Hidden;
                ProceedToStep2Button.IsEnabled = true;
                ProceedToStep2Button.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Work remains, so the start/stop button is shown and step 2 stays hidden and
                // disabled.
                ConversionStartStopButton.IsEnabled = true;
                ConversionStartStopButton.Visibility = System.Windows.Visibility.Visible;
                ProceedToStep2Button.IsEnabled = false;
                ProceedToStep2Button.Visibility = System.Windows.Visibility.Hidden;

                if (running)
                {
                    // While running, the stop grid is shown and the process grid and auto-add box
                    // are hidden.
                    AutoAddCheckBox.Visibility = System.Windows.Visibility.Hidden;
                    StopConversionGrid.Visibility = System.Windows.Visibility.Visible;
                    ProcessFor3DGrid.Visibility = System.Windows.Visibility.Hidden;

                }
                else
                {
                    // Work is pending but not running, so the process grid is shown in place of
                    // the stop grid.
                    StopConversionGrid.Visibility = System.Windows.Visibility.Hidden;
                    ProcessFor3DGrid.Visibility = System.Windows.Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// Starts the automatic import.
        /// </summary>
        private void OpenFileButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AutoImport();
        }

        /// <summary>
        /// Records the folder and switches to the import state before AutoImport runs. The
        /// one-argument AddFiles reads currentState, so files added during this import go to the
        /// import bin.
        /// </summary>
        public void ImportFilesFromDirectory(string filepath)
        {
            importInputDirectory = filepath;
            currentState = WorkflowState.S_IMPORT;
            AutoImport();
        }

        /// <summary>
        /// Uses the current workflow state to decide where files that are neither paired nor .mts
        /// are sent.
        /// </summary>
        private void AddFiles(string[] fileNames)
        {
            AddFiles(fileNames, currentState);
        }

        /// <summary>
        /// Adds each file not already held by a clip in clipList, with a progress window showing
        /// the current file. Files that FileMatcher pairs, and .mts files, are opened through
        /// OpenFile. Other files go to the import bin in the import state, or to the edit list
        /// otherwise. isLoading stays true for the whole loop, so launch hooks called meanwhile
        /// only record a startup state.
        /// </summary>
        private void AddFiles(string[] fileNames, WorkflowState state)
        {
            isLoading = true;

            // The progress window is refreshed by hand on each pass because the loop runs on the
            // window's own thread.
            LoadingProgressWindow lpw = new LoadingProgressWindow();
            lpw.Show();
            int currentCount = 0;
            // An empty array skips the loop, so the division below never runs with a zero total.
            int totalCount = fileNames.Length;

            foreach (string fileName in fileNames)
            {
                lpw.SetCurrentFile(fileName);
                // Example: with 4 files and 1 added so far, the bar shows 1 * 100 / 4 = 25.
                // currentCount rises only for files that were added, so skipped duplicates do not
                // move the bar.
                lpw.SetProgress((currentCount * 100) / totalCount);
                lpw.Refresh();
                bool alreadyThere = false;
                // A file counts as present if any clip in clipList reports that it contains it. A
                // file already opened as the partner of a pair is therefore skipped.
                foreach (ImportItem ii in clipList)
                {
                    if (ii.ContainsFile(fileName))
                    {
                        alreadyThere = true;
                    }
                }

                if (!alreadyThere)
                {
                    string fileDirectory = System.IO.Path.GetDirectoryName(fileName);
                    string fileNameNoPath = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    string extension = System.IO.Path.GetExtension(fileName);

                    // FileMatcher is tried first. When it recognises the name it supplies both
                    // files, and they are opened as a left and right pair.
                    FileMatcher fm = new FileMatcher(fileName);

                    if (fm.PatternMatch())
                    {
                        OpenFile(fm.LeftFile, fm.RightFile);
                    }
                    else if (extension.Equals(".mts", StringComparison.OrdinalIgnoreCase))
                    {
                        // An .mts file is paired by folder name or by number. A path containing
                        // LEFT looks in the matching RIGHT folder. A path containing RIGHT looks
                        // in the matching LEFT folder. Any other path looks in the same folder,
                        // where the parity of the first digit decides the side. If no partner file
                        // exists, the file opens alone.
                        string otherFile;
                        string thisFile;

                        string testfilenameno0left, testfilenameno0right;
                        int ifound;

                        // The folder test is case-insensitive because the path is upper-cased.
                        // Every LEFT in the path is replaced to form the right-hand folder.
                        if (fileDirectory.ToUpper().Contains("LEFT"))
                        {
                            thisFile = fileName;
                            testfilenameno0right = fileDirectory.ToUpper().Replace("LEFT", "RIGHT");

                            if (System.IO.Directory.Exists(testfilenameno0right))
                            {
                                // Only names that parse as integers get a partner here. A
                                // non-numeric name, or a missing right folder, opens the file
                                // alone.
                                if (int.TryParse(fileNameNoPath, out ifound))
                                {
                                    // The partner's name is this name with its first digit raised
                                    // by one. Example: 00001.MTS in a LEFT folder pairs with
                                    // 10001.MTS in the RIGHT folder. The extension is kept as it
                                    // was.
                                    char[] theDatar = fileNameNoPath.ToCharArray();
                                    int newFirstr = int.Parse(theDatar[0].ToString());
                                    newFirstr++;
                                    theDatar[0] = newFirstr.ToString().ToCharArray()[0];

                                    otherFile = System.IO.Path.Combine(testfilenameno0right, (new string(theDatar) + extension));

                                    if (System.IO.File.Exists(otherFile))
                                    {
                                        // Both files exist, so they open as a pair, left first.
                                        OpenFile(thisFile, otherFile);
                                    }
                                    else
                                    {
                                        // The partner file is missing, so this file opens alone.
                                        OpenFile(fileName);
                                    }
                                }
                                else
                                {
                                    // The name does not parse as a number, so this file opens
                                    // alone.
                                    OpenFile(fileName);
                                }
                            }
                            else
                            {
                                // The right-hand folder does not exist, so this file opens alone.
                                OpenFile(fileName);
                            }
                        }
                        else if (fileDirectory.ToUpper().Contains("RIGHT"))
                        {
                            // Here the selected file is the right view, and its left partner is
                            // found by lowering the first digit by one in the matching LEFT
                            // folder.
                            otherFile = fileName;
                            testfilenameno0left = fileDirectory.ToUpper().Replace("RIGHT", "LEFT");

                            if (System.IO.Directory.Exists(testfilenameno0left))
                            {
                                if (int.TryParse(fileNameNoPath, out ifound))
                                {
                                    // Example: 10001.MTS in a RIGHT folder looks for 00001.MTS in
                                    // the LEFT folder.
                                    char[] theDatar = fileNameNoPath.ToCharArray();
                                    int newFirstr = int.Parse(theDatar[0].ToString());
                                    newFirstr--;
                                    theDatar[0] = newFirstr.ToString().ToCharArray()[0];

                                    thisFile = System.IO.Path.Combine(testfilenameno0left, (new string(theDatar) + extension));

                                    if (System.IO.File.Exists(thisFile))
                                    {
                                        // The left file is still passed first, so OpenFile gets
                                        // the pair in the same order as in the LEFT case.
                                        OpenFile(thisFile, otherFile);
                                    }
                                    else
                                    {
                                        // The left partner is missing, so the selected file opens
                                        // alone.
                                        OpenFile(fileName);
                                    }
                                }
                                else
                                {
                                    // The name does not parse as a number, so the selected file
                                    // opens alone.
                                    OpenFile(fileName);
                                }
                            }
                            else
                            {
                                // The left-hand folder does not exist, so the selected file opens
                                // alone.
                                OpenFile(fileName);
                            }
                        }
                        else
                        {
                            // With no LEFT or RIGHT folder, both views are taken from the same
                            // folder. The try block catches any exception thrown while building
                            // the partner name, and the file then opens alone.
                            try
                            {
                                if (int.TryParse(fileNameNoPath, out ifound))
                                {
                                    char[] theData = fileNameNoPath.ToCharArray();
                                    int newFirst = int.Parse(theData[0].ToString());

                                    // An even first digit marks the left view and an odd one the
                                    // right view. Example: 20005.MTS is left and pairs with
                                    // 30005.MTS; 30005.MTS is right and pairs with 20005.MTS.
                                    if (newFirst % 2 == 0)
                                    {
                                        thisFile = fileName;
                                        newFirst++;
                                        theData[0] = newFirst.ToString().ToCharArray()[0];

                                        otherFile = System.IO.Path.Combine(fileDirectory, (new string(theData) + extension));
                                    }
                                    else
                                    {
                                        otherFile = fileName;
                                        newFirst--;
                                        theData[0] = newFirst.ToString().ToCharArray()[0];

                                        thisFile = System.IO.Path.Combine(fileDirectory, (new string(theData) + extension));
                                    }

                                    // Both files must exist before they open as a pair. If either
                                    // is missing, only the selected file opens.
                                    if (System.IO.File.Exists(thisFile) && System.IO.File.Exists(otherFile))
                                    {
                                        OpenFile(thisFile, otherFile);
                                    }
                                    else
                                    {
                                        // One of the pair is missing, so the selected file opens
                                        // alone.
                                        OpenFile(fileName);
                                    }
                                }
                                else
                                {
                                    // The name does not parse as a number, so the file opens
                                    // alone.
                                    OpenFile(fileName);
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure while building the partner name falls back to
                                // opening the selected file alone.
                                OpenFile(fileName);
                            }
                        }

                    }
                    else if (state == WorkflowState.S_IMPORT)
                    {
                        // Files that are neither paired nor .mts go to the import bin when the
                        // state passed in is S_IMPORT.
                        AddFileToImportBin(fileName);
                    }
                    else
                    {
                        // In any other state, such files go straight to the edit list.
                        AddFileToEditList(fileName);
                    }
                    currentCount++;
                }
            }
            // The bar is set to 100 before the window closes, whatever count was reached.
            lpw.SetProgress(100);
            lpw.Close();

            // Clearing isLoading lets LaunchHookImport and LaunchHookEdit switch rooms at once
            // again.
            isLoading = false;
        }

        /// <summary>
        /// Shorthand that always passes false as the second argument of the two-argument overload.
        /// UpdateQueue uses it to add converted files.
        /// </summary>
        private bool AddFileToEditList(string name)
        {
            return AddFileToEditList(name, false);
        }
    }
}
