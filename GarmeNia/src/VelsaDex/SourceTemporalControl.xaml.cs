/*
 * Hosts a trim-and-duration bar (SourceTemporalControlVisualHost) and keeps it in step with one
 * play list editing entry, a media player and a play list UI control, each guarded by its own lock
 * object. The host is created in Loaded, and until then most members return early, getters give
 * null or Active, and setters drop their values. Edits made on the bar come back through the
 * point-in, point-out, transpose, template-locked-transpose and playhead handlers, which set the
 * play speed to 0, write the new value to the entry and wake the refresh thread. In the other
 * direction, SyncVisualHost and VisualizeCurrentState read the entry into the host, and two
 * notification callbacks from the entry wake background threads that move the playhead and set its
 * state. The constructor starts three STA worker threads that each sleep on their own
 * AutoResetEvent, and PrepareForAppTermination clears their run flags and signals them so they
 * exit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;

namespace VelsaDex
{
    public partial class SourceTemporalControl : UserControl
    {
        /// <summary>
        /// Starts the three worker threads before any entry, player or host exists, so each
        /// thread's first WaitOne blocks until a caller signals its event. The run flag of each
        /// thread is set before Start, so the loop condition is already true when the thread
        /// begins.
        /// </summary>
        public SourceTemporalControl()
        {
            // Required to initialize variables
            InitializeComponent();

            // Refresh worker: its event is created unsignalled, so the thread does no work until
            // RefreshMonitorAndPlayListUIControl sets the event.
            refreshMonitorAndPlayListUIControlThreadAutoResetEvent = new AutoResetEvent(false);
            refreshMonitorAndPlayListUIControlThreadRunning = true;
            refreshMonitorAndPlayListUIControlThread = new Thread(RefreshMonitorAndPlayListUIControlThreadProc);
            // Each worker is put in a single-threaded apartment before Start, because the
            // apartment state can only be chosen before the thread runs.
            refreshMonitorAndPlayListUIControlThread.SetApartmentState(ApartmentState.STA);
            refreshMonitorAndPlayListUIControlThread.Start();

            // The delegate is stored in a field so that the same instance is passed to every Add
            // and Remove call on the entry. A newly created delegate on each call would not match
            // the earlier subscription when it is removed.
            normalizedPlayHeadUpdateDelegate = UpdateNormalizedPlayHeadDuringPlayback;
            normalizedPlayHeadUpdateThreadAutoResetEvent = new AutoResetEvent(false);
            normalizedPlayHeadUpdateThreadRunning = true;
            normalizedPlayHeadUpdateThread = new Thread(NormalizedPlayHeadUpdateThreadProc);
            normalizedPlayHeadUpdateThread.SetApartmentState(ApartmentState.STA);
            normalizedPlayHeadUpdateThread.Start();

            // Playhead-state worker, set up in the same way; its delegate field is what
            // SetupMonitorState and SyncVisualHost add to and remove from the entry.
            playHeadStateUpdateDelegate = UpdatePlayHeadState;
            playHeadStateUpdateThreadAutoResetEvent = new AutoResetEvent(false);
            playHeadStateUpdateThreadRunning = true;
            playHeadStateUpdateThread = new Thread(PlayHeadUpdateThreadProc);
            playHeadStateUpdateThread.SetApartmentState(ApartmentState.STA);
            playHeadStateUpdateThread.Start();
        }

        /// <summary>
        /// Shuts the control down for app exit: it sets the player's play speed to 0, tells the
        /// three workers to exit, drops the entry, UI control and player references, and finally
        /// lets the host prepare itself. It may be called before Loaded, because every step checks
        /// for null.
        /// </summary>
        public void PrepareForAppTermination()
        {
            // Added this to keep the STC from blasting the app with exceptions when it lingers in the event dispatcher thread from within the app shutdown event 
            // e.g. "User Control Host PresentationSource cant get HwndTarget" error.
            if (mediaPlayerLock != null)
            {
                // The play speed is set under the same lock the edit handlers and the refresh
                // thread use, so it cannot interleave with a refresh in progress.
                lock (mediaPlayerLock)
                {
                    if (mediaPlayer != null)
                    {
                        mediaPlayer.SetPlaySpeed(0);
                    }
                }
            }

            if (refreshMonitorAndPlayListUIControlThread != null)
            {
                // The flag is cleared before the event is set. The woken thread checks the flag
                // right after WaitOne and returns, so setting the event first could let it run one
                // more pass.
                refreshMonitorAndPlayListUIControlThreadRunning = false;
                refreshMonitorAndPlayListUIControlThreadAutoResetEvent.Set();
                // The reference is dropped without Join, so the thread may still be finishing its
                // current pass when this method goes on; the null check above keeps a second call
                // from signalling again.
                refreshMonitorAndPlayListUIControlThread = null;
            }

            if (normalizedPlayHeadUpdateThread != null)
            {
                normalizedPlayHeadUpdateThreadRunning = false;
                normalizedPlayHeadUpdateThreadAutoResetEvent.Set();
                normalizedPlayHeadUpdateThread = null;
            }

            if (playHeadStateUpdateThread != null)
            {
                playHeadStateUpdateThreadRunning = false;
                playHeadStateUpdateThreadAutoResetEvent.Set();
                playHeadStateUpdateThread = null;
            }

            // The setter removes the playhead subscriptions from the old entry and then
            // calls SyncVisualHost, which takes the inactive branch because the entry is now null.
            PlayListAssetEditing = null;
            // Only the field behind the property is cleared here; any UI control work already
            // queued on the refresh thread sees null once it takes the lock.
            PlayListUIControl = null;
            // Clearing the player makes later edit handlers and refresh passes skip the player
            // calls.
            MediaPlayer = null;

            // visualHost is only created in Loaded. If the control never loaded, there is no host
            // to prepare.
            if (visualHost != null)
            {
                visualHost.PrepareForAppTermination();
            }
        }

        /// <summary>
        /// Creates the visual host at the canvas's current size and wires its callbacks to this
        /// control. Until this runs, visualHost is null and most public members do nothing.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Size retVisualHostSize = new Size(canvas.ActualWidth, canvas.ActualHeight);

            // The host works in normalized 0..1 values, and the size given here is what it uses to
            // turn them into canvas coordinates.
            visualHost = new SourceTemporalControlVisualHost(retVisualHostSize);
            visualHost.PointInChanged = PointInChangedHandler;
            visualHost.PointOutChanged = PointOutChangedHandler;
            visualHost.TransposeChanged = TransposeChangedHandler;
            visualHost.TemplateLockedTransposeChanged = TemplateLockedTransposeChangedHandler;
            visualHost.PlayheadChanged = PlayheadChangedHandler;
            // The host can call SyncVisualHost itself to pull the entry's current state, in
            // addition to the calls made from this control.
            visualHost.Sync = SyncVisualHost;
            canvas.Children.Add(visualHost);
        }

        /// <summary>
        /// After a resize the host gets the new canvas size and redraws from its stored normalized
        /// state; nothing is read from the entry here. Before Loaded there is no host and the event
        /// is ignored.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (visualHost == null) { return; }
            Size retVisualHostSize = new Size(canvas.ActualWidth, canvas.ActualHeight);
            visualHost.SetDenormalizationSize(retVisualHostSize);
            visualHost.VisualizeCurrentState();
        }

        /// <summary>
        /// When the mouse is released, the play list UI control is brought up to date with the edit
        /// before the MouseUp event is raised, and the playhead is made Active afterwards.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The UI control lock is held across the whole refresh and the event call, so a
            // subscriber that sets PlayListUIControl from the event waits on the same thread only
            // because the lock is re-entrant.
            lock (playListUIControlLock)
            {
                if (playListUIControl != null)
                {
                    playListUIControl.ParsePlayListBoundingBox();
                    playListUIControl.PlayHeadToThresholdScrollConditional(5);
                    playListUIControl.RefreshBackPlate();
                    playListUIControl.VisualizeSync();

                    // The MouseUp event is raised only when a UI control is set; with none set the
                    // release is not reported to subscribers.
                    if (SourceTemporalControlMouseUp != null) { SourceTemporalControlMouseUp(this, e); }
                }
            }
            // Set outside the lock; before Loaded the PlayheadState setter ignores the value.
            PlayheadState = PlayheadStateType.Active;
        }

        /// <summary>
        /// Unlike MouseUp, MouseDown is raised whether or not a UI control is set, and every press
        /// makes the playhead Active.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (SourceTemporalControlMouseDown != null)
            {
                SourceTemporalControlMouseDown(this, e);
            }
            PlayheadState = PlayheadStateType.Active;
        }

        /// <summary>
        /// Each mouse move raises the event and sets the playhead Active again, even when the state
        /// is already Active.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (SourceTemporalControlMouseMove != null)
            {
                SourceTemporalControlMouseMove(this, e);
            }
            PlayheadState = PlayheadStateType.Active;
        }

        /// <summary>
        /// Passes bar and grab-widget sizes straight to the host; a call made before Loaded is
        /// dropped and has to be repeated once the host exists.
        /// </summary>
        public void SetupVisualDimensions(double barHeightArg,
                                          double grabWidgetWidthArg,
                                          double grabWidgetHeightArg,
                                          double grabWidgetDanglerWidthArg)
        {
            if (visualHost == null) { return; }
            visualHost.SetupVisualDimensions(barHeightArg, grabWidgetWidthArg, grabWidgetHeightArg, grabWidgetDanglerWidthArg);
        }

        /// <summary>
        /// Switching to Program subscribes to playhead state changes from the entry, and switching
        /// to Source or SourceBin unsubscribes. With no entry loaded the state is only stored, and
        /// a later SyncVisualHost subscribes based on it.
        /// </summary>
        public void SetupMonitorState(MonitorState state)
        {
            if (visualHost == null) { return; }
            // Setting the current state again is a no-op, so the notification request is not added
            // a second time for the same state.
            if (state == visualHost.MonitorState) { return; }
            
            lock (playListAssetEditingLock)
            {
                // With no entry there is nothing to subscribe to; the state is stored and
                // SyncVisualHost subscribes later if the state is Program.
                if (playListAssetEditing == null)
                {
                    visualHost.MonitorState = state;
                    return;
                }
                // Only the three named states are handled; any other MonitorState value leaves the
                // subscriptions unchanged but is still stored below.
                switch (state)
                {
                    case MonitorState.Program:
                        playListAssetEditing.AddPlayHeadStateChangeNotificationRequest(playHeadStateUpdateDelegate);
                        break;
                    case MonitorState.Source:
                    case MonitorState.SourceBin:
                        playListAssetEditing.RemovePlayHeadStateChangeNotificationRequest(playHeadStateUpdateDelegate);
                        break;

                }
            }
            // Stored after the lock is released, so RefreshMonitorAndPlayListUIControl can read
            // the new state on another thread only after the subscription has changed.
            visualHost.MonitorState = state;
        }

        /// <summary>
        /// Detaches the entry the same way the PlayListAssetEditing setter does, but does not call
        /// SyncVisualHost. The host keeps drawing the last synced state until something later syncs
        /// or redraws it.
        /// </summary>
        public void ClearPlayListAssetEditingWithDelayedRedraw()
        {
            lock (playListAssetEditingLock)
            {
                if (playListAssetEditing != null)
                {
                    playListAssetEditing.RemoveNormalizedPlayHeadLocationNotificationRequest(normalizedPlayHeadUpdateDelegate);
                    playListAssetEditing.RemovePlayHeadStateChangeNotificationRequest(playHeadStateUpdateDelegate);
                }
                // Cleared under the lock, so the edit handlers and the playhead worker, which read
                // the field under the same lock, see either the old entry or null.
                playListAssetEditing = null;
            }
        }

        #region Properties

        #region CFMedia

        private object mediaPlayerLock = new object();
        /// <summary>
        /// Write-only: the player is read only inside this class, and every read happens under
        /// mediaPlayerLock.
        /// </summary>
        public CFMediaPlayerManaged MediaPlayer
        {
            set
            {
                lock (mediaPlayerLock)
                {
                    mediaPlayer = value;
                }
            }
        }

        private object playListUIControlLock = new object();
        /// <summary>
        /// Write-only; the UI control is used by MouseUp and the refresh thread, both under
        /// playListUIControlLock.
        /// </summary>
        public CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged PlayListUIControl
        {
            set
            {
                lock (playListUIControlLock)
                {
                    playListUIControl = value;
                }
            }
        }

        private object playListAssetEditingLock = new object();
        /// <summary>
        /// Setting a new entry removes both notification subscriptions from the old one first, so
        /// the old entry stops calling into this control. Setting the same entry again removes and
        /// then re-adds them through SyncVisualHost.
        /// </summary>
        public CFMediaPlayerPlayListAssetEditingManaged PlayListAssetEditing
        {
            set
            {
                lock (playListAssetEditingLock)
                {
                    if (playListAssetEditing != null)
                    {
                        playListAssetEditing.RemoveNormalizedPlayHeadLocationNotificationRequest(normalizedPlayHeadUpdateDelegate);
                        playListAssetEditing.RemovePlayHeadStateChangeNotificationRequest(playHeadStateUpdateDelegate);
                    }
                    playListAssetEditing = value;
                }
                // Called after the lock is released; SyncVisualHost takes the lock again, and with
                // a null value it takes the inactive branch.
                SyncVisualHost();
            }
        }

        /// <summary>
        /// Reads the entry's point in, point out, playhead and related flags into the host, marks
        /// the host Active and subscribes to the entry's notifications. With no entry it redraws
        /// the host and marks it Passive. Any failing getter returns at once, which leaves the
        /// host's earlier state in place and adds no subscription.
        /// </summary>
        public unsafe void SyncVisualHost()
        {
            lock (playListAssetEditingLock)
            {
                if (playListAssetEditing != null)
                {
                    if (visualHost != null)
                    {
                        // Only one of these casts is expected to succeed; the template restriction
                        // is read through whichever one does.
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualManaged m    = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualManaged;
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged a   = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged;
                        
                        // When the entry is neither visual nor audible the restriction stays 0,
                        // and 0 is cast to TemplateRestriction below.
                        int templateRestrictionArg = 0;
                        if (m != null)
                        {
                            m.GetTemplateRestriction(&templateRestrictionArg);
                        }
                        else if (a != null)
                        {
                            a.GetTemplateRestriction(&templateRestrictionArg);
                        }
                        TemplateRestriction retTemplateRestriction = (TemplateRestriction)templateRestrictionArg;
                        
                        // The case depends on the entry's primitive type, not on its .NET class;
                        // each case casts again to the class whose getters it needs.
                        switch (playListAssetEditing.GetType())
                        {
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                            {
                                //
                                // Fixed length video
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged thisVideo = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                                if (thisVideo != null)
                                {
                                    double contentPointIn, contentPointOut;
                                    int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                                    bool isBackward = false;
                                    bool rampedSpeedIsTrivial = false;
                                    // Grab data from the 'thisVideo' object    
                                    rc = thisVideo.GetNormalizedPointIn(&contentPointIn);
                                    if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return;
                                    rc = thisVideo.GetNormalizedPointOut(&contentPointOut);
                                    if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return; ;
                                    double playHeadLocationNormedArg;
                                    rc = thisVideo.GetNormalizedPlayHeadLocation(&playHeadLocationNormedArg);
                                    if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return;

                                    // The value read here goes into isBackward and is passed as
                                    // the last argument of each SetupState call below.
                                    rc = thisVideo.GetPlaybackBeginsInForwardDirection(&isBackward);
                                    if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return;

                    
                                    rampedSpeedIsTrivial = thisVideo.RampedSpeedIsTrivial();

                                    // For an entry that is not from a template-locked play list,
                                    // the host needs only the in and out points, the playhead and
                                    // the two flags.
                                    if (thisVideo.IsEditingEntryExtractedFromTemplateLockedPlayList() == false)
                                    {
                                        visualHost.SetupState(contentPointIn, contentPointOut, playHeadLocationNormedArg, rampedSpeedIsTrivial, isBackward);
                                    }
                                    else
                                    {
                                        bool optionalReplaceIgnoresRamp = false;
                                        optionalReplaceIgnoresRamp = thisVideo.TemplateEntryOptionalReplaceIgnoresSpeedRampConditional();
                                        // With a trivial speed ramp the source coverage is the
                                        // same as the in and out points, so they are passed twice
                                        // instead of querying the entry.
                                        if (thisVideo.RampedSpeedIsTrivial())
                                        {
                                            visualHost.SetupState(contentPointIn, contentPointOut, contentPointIn, contentPointOut, (PlayListType)playListAssetEditing.GetType(), rampedSpeedIsTrivial, isBackward, optionalReplaceIgnoresRamp, playHeadLocationNormedArg);
                                        }
                                        else
                                        {
                                            // Defaults of 0 and 1 cover the full source; they are
                                            // overwritten by the query, and a failed query returns
                                            // before they are used.
                                            double srcCoverageLowerBoundPtInQuery = 0.0, srcCoverageUpperBoundPtOutQuery = 1.0;
                                            rc = thisVideo.GetExtentOfNormedSourceCoverageOfLiveArea(&srcCoverageLowerBoundPtInQuery, &srcCoverageUpperBoundPtOutQuery);
                                            if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                                return;
                                            visualHost.SetupState(contentPointIn, contentPointOut, srcCoverageLowerBoundPtInQuery, srcCoverageUpperBoundPtOutQuery, (PlayListType)playListAssetEditing.GetType(), rampedSpeedIsTrivial, isBackward, optionalReplaceIgnoresRamp, playHeadLocationNormedArg);
                                        }
                                    }
                                }
                                break;
                            }
                           

                            // A fixed-length crossfade passes true for both flags instead of
                            // reading them from the entry.
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                            {
                                //
                                // Fixed length crossfade
                                //
                                double pointIn, pointOut;
                                int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                                rc = playListAssetEditing.GetNormalizedPointIn(&pointIn);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;
                                rc = playListAssetEditing.GetNormalizedPointOut(&pointOut);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;
                                double playHeadLocationNormedArg;
                                rc = playListAssetEditing.GetNormalizedPlayHeadLocation(&playHeadLocationNormedArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;

                                visualHost.SetupState(pointIn, pointOut, playHeadLocationNormedArg, true, true);
                                break;
                            }

                            // Variable-length entries show one normalized duration instead of an
                            // in/out pair; the duration is measured against the entry's maximum
                            // duration.
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                            {
                                //
                                // Variable length video
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                                if (temp == null)
                                {
                                    return;
                                }

                                int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                                double maximumDurationArg = 0.0;
                                rc = temp.GetMaximumDurationSeconds(&maximumDurationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return;
                                }

                                double durationArg;
                                rc = temp.GetDurationSeconds(&durationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return;
                                }

                                double playHeadLocationNormedArg;
                                rc = temp.GetNormalizedPlayHeadLocation(&playHeadLocationNormedArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return;
                                }

                                double durationNormed;
                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (maximumDurationArg <= VariableLengthedAssetDurationPowerCurveThreshold)
                                {
                                    // With the threshold at 0.0, this linear branch runs only when
                                    // the maximum duration is 0 or negative.
                                    durationNormed = CFMediaPlayerNormalizationManaged.Normalize(durationArg, maximumDurationArg);
                                }
                                else
                                {
                                    // A positive maximum uses the power curve for the duration, so
                                    // the playhead has to be moved into the same curved space.
                                    durationNormed = CFMediaPlayerNormalizationManaged.NormalizeUsingPowerCurve(durationArg, maximumDurationArg, PowerCurvedSliderPower);
                                    // The cube root turns time fraction into slider position: a
                                    // playhead at 0.125 of the duration is drawn at 0.5 of the
                                    // bar.
                                    playHeadLocationNormedArg =  Math.Pow(playHeadLocationNormedArg, 1.0/(double)PowerCurvedSliderPower);
                                }

                                visualHost.SetupState(durationNormed, playHeadLocationNormedArg);
                                break;
                            }
                            // Same steps as the variable-length visual case, but through the
                            // transition class, whose duration getters have no Seconds suffix.
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                            {
                                //
                                // Crossfade
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                                if (temp == null)
                                {
                                    return;
                                }
                                int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                                double maximumDurationArg = 0.0;
                                rc = temp.GetMaximumDuration(&maximumDurationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return;
                                }

                                double durationArg;
                                rc = temp.GetDuration(&durationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return;
                                }

                                double playHeadLocationNormedArg;
                                rc = temp.GetNormalizedPlayHeadLocation(&playHeadLocationNormedArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return;
                                }

                                double durationNormed;
                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (maximumDurationArg <= VariableLengthedAssetDurationPowerCurveThreshold)
                                {
                                    durationNormed = CFMediaPlayerNormalizationManaged.Normalize(durationArg, maximumDurationArg);
                                }
                                else
                                {
                                    durationNormed = CFMediaPlayerNormalizationManaged.NormalizeUsingPowerCurve(durationArg, maximumDurationArg, PowerCurvedSliderPower);
                                    playHeadLocationNormedArg = Math.Pow(playHeadLocationNormedArg, 1.0 / (double)PowerCurvedSliderPower);
                                }

                                visualHost.SetupState(durationNormed, playHeadLocationNormedArg);
                                break;
                            }
                            // Nothing is read for a modulator, but the code after the switch still
                            // marks the host Active and subscribes.
                            case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualsModulatorWithNativeGeometriesUserUpdateablePrimitive:
                            {
                                //
                                // Modulator 
                                //                                
                                break;
                            }
                            // Any other primitive type returns before the host is activated and
                            // before either subscription is added.
                            default:
                                return;
                        }
                        //
                        // Engage all the automators and pans and things...
                        //
                        visualHost.VisualizationState       = SourceTemporalControlVisualHost.VisualizationStateType.Active;
                        // Read again from the entry here, because the host needs the flag for
                        // every case, not only for fixed-length video.
                        visualHost.IsEditingTemplateLockedPlayList = playListAssetEditing.IsEditingEntryExtractedFromTemplateLockedPlayList();
                        visualHost.TemplateRestriction = retTemplateRestriction;
                        // Only Program subscribes to playhead state here; in Source and SourceBin
                        // the subscription is left as SetupMonitorState set it.
                        switch (visualHost.MonitorState)
                        {
                            case MonitorState.Program:
                                {
                                    // In Program the host receives playhead state changes. Any
                                    // existing subscription is removed before it is added again.
                                    playListAssetEditing.RemovePlayHeadStateChangeNotificationRequest(playHeadStateUpdateDelegate);
                                    playListAssetEditing.AddPlayHeadStateChangeNotificationRequest(playHeadStateUpdateDelegate);
                                    break;
                                }
                        }
                    }
                    // This subscription is added even when the host is null. Any existing one is
                    // removed before it is added again.
                    playListAssetEditing.RemoveNormalizedPlayHeadLocationNotificationRequest(normalizedPlayHeadUpdateDelegate);
                    // Removing first and then adding keeps one subscription even when
                    // SyncVisualHost runs many times for the same entry.
                    playListAssetEditing.AddNormalizedPlayHeadLocationNotificationRequest(normalizedPlayHeadUpdateDelegate);
                }
                else
                {
                    // No entry: the host redraws from its stored values and then switches to
                    // Passive, in that order.
                    if (visualHost != null)
                    {
                        visualHost.VisualizeCurrentState();
                        visualHost.VisualizationState = SourceTemporalControlVisualHost.VisualizationStateType.Passive;
                    }
                }
            }
        }
        #endregion

        #region Visually Related
#region background bar
        /// <summary>
        /// The brush and pen properties below pass through to the host; before Loaded their getters
        /// return null and their setters drop the value, so styling has to be applied after the
        /// host exists.
        /// </summary>
        public Brush BackgroundBarBrush
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.BackgroundBarBrush;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.BackgroundBarBrush = value;
                }
            }
        }

        public Pen BackgroundBarPen
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.BackgroundBarPen;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.BackgroundBarPen = value;
                }
            }
        }
        #endregion

#region selection bar
        public Brush SelectionBarBrush
        {
            get 
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.SelectionBarBrush; 
            }
            set 
            {
                if (visualHost != null)
                {
                    visualHost.SelectionBarBrush = value; 
                }
            }
        }

        public Pen SelectionBarPen
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.SelectionBarPen;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.SelectionBarPen = value;
                }
            }
        }
        #endregion

#region GrabWidget
        public Brush GrabWidgetBrush
        {
            get 
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.GrabWidgetBrush; 
            }
            set 
            {
                if (visualHost != null)
                {
                    visualHost.GrabWidgetBrush = value; 
                }
            }
        }

        public Pen GrabWidgetPen
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.GrabWidgetPen;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.GrabWidgetPen = value;
                }
            }
        }
#endregion

#region playhead
        public Brush PlayheadActiveBrush
        {
            get 
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.PlayheadActiveBrush; 
            }
            set 
            {
                if (visualHost != null)
                {
                    visualHost.PlayheadActiveBrush = value; 
                }
            }
        }

        public Pen PlayheadActivePen
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.PlayheadActivePen;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.PlayheadActivePen = value;
                }
            }
        }

        public Brush PlayheadPassiveBrush
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.PlayheadPassiveBrush;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.PlayheadPassiveBrush = value;
                }
            }
        }

        public Pen PlayheadPassivePen
        {
            get
            {
                if (visualHost == null)
                {
                    return null;
                }
                return visualHost.PlayheadPassivePen;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.PlayheadPassivePen = value;
                }
            }
        }

        /// <summary>
        /// Values are 0 for Active and 1 for Passive; UpdatePlayHeadState casts the entry's raw
        /// uint to this type with those values.
        /// </summary>
        public enum PlayheadStateType : int
        {
            Active,
            Passive
        }

        /// <summary>
        /// Before Loaded the getter reports Active, though nothing is stored.
        /// </summary>
        public PlayheadStateType PlayheadState
        {
            get
            {
                if (visualHost == null)
                {
                    return PlayheadStateType.Active;
                }
                return visualHost.PlayheadState;
            }
            set
            {
                if (visualHost != null)
                {
                    visualHost.PlayheadState = value;
                }
            }
        }
#endregion

        public enum Type : int
        {
            Trim,
            Duration
        }
        #endregion


        #region Monitor
        public delegate void SourcePropertiesUpdatedDelegate();
        /// <summary>
        /// The delegate is called after the point-in, point-out, transpose and template-locked
        /// transpose edits have been written; the playhead handler does not call it.
        /// </summary>
        public SourcePropertiesUpdatedDelegate SourcePropertiesUpdatedHandler{ set { sourcePropertiesUpdated = value; } }
        
        public delegate void UpdateMonitorStateDelegate(MonitorState state);
        /// <summary>
        /// The handler is given straight to the host and not kept here, so a value set before
        /// Loaded is lost.
        /// </summary>
        public UpdateMonitorStateDelegate UpdateMonitorStateHandler { set { if (visualHost != null) { visualHost.UpdateMonitorStateHandler = value; } } }
        #endregion

        #endregion
        #region PointIn, PointOut, Transpose, and PlayHead dynamic-bindings to visualHost

        #region delegate hooks

        /// <summary>
        /// Raised by the mouse handlers of this control with the control itself as sender; MouseUp
        /// is raised only when a UI control is set.
        /// </summary>
        public event SourceTemporalControlMouseUpHandler SourceTemporalControlMouseUp;
        public delegate void SourceTemporalControlMouseUpHandler(SourceTemporalControl stc, EventArgs e);

        public event SourceTemporalControlMouseDownHandler SourceTemporalControlMouseDown;
        public delegate void SourceTemporalControlMouseDownHandler(SourceTemporalControl stc, EventArgs e);

        public event SourceTemporalControlMouseMoveHandler SourceTemporalControlMouseMove;
        public delegate void SourceTemporalControlMouseMoveHandler(SourceTemporalControl stc, EventArgs e);

        #endregion

        /// <summary>
        /// Called by the host when the in point is dragged. It returns false if the entry rejects
        /// the value, or if the value was clamped but otherwise applied, so the host can redraw
        /// from the corrected value. Only fixed-length entries go past the switch; every other case
        /// returns true at once, without a refresh or a properties-updated call.
        /// </summary>
        private bool PointInChangedHandler(double normVal, bool updatePlayHeadPosition, bool refresh)
        {
            bool rtrn = true;

            // The play speed is set to 0 before the entry is edited, under the player lock and
            // before the entry lock is taken.
            lock (mediaPlayerLock)
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.SetPlaySpeed(0);
                }
            }

            lock (playListAssetEditingLock)
            {
                bool needToUpdateBackSideVisualization = false;
                // Bounds checking that is not observed to occur in the mouse button handlers in the .xaml.cs.
                if (normVal < 0.0)
                {
                    // A drag past either end is pinned: -0.2 becomes 0.0 and 1.3 becomes 1.0, and
                    // the flag records that the host's value no longer matches.
                    normVal = 0.0;
                    needToUpdateBackSideVisualization = true;
                }
                else if (normVal > 1.0)
                {
                    normVal = 1.0;
                    needToUpdateBackSideVisualization = true;
                }

                // Returning inside the lock still releases it, but skips the refresh and the
                // properties-updated call below.
                if (playListAssetEditing == null)
                {
                    return true;
                }
                else
                {
                    int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                    // Variable-length entries have no separate in point on the bar, so their cases
                    // accept the value without writing anything.
                    switch (playListAssetEditing.GetType())
                    {
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                            {
                                //
                                // Fixed length video/crossfade
                                rc = playListAssetEditing.SetNormalizedPointIn(normVal);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                break;
                            }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualsModulatorWithNativeGeometriesUserUpdateablePrimitive:
                        {
                            return true;
                        }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                        {
                            // Crossfade
                            return true;
                        }
                        default:
                            return true;
                    }
                    // The entry and the host get the same value because for fixed-length entries
                    // the playhead uses the same linear 0..1 space as the in point.
                    if (updatePlayHeadPosition)
                    {
                        playListAssetEditing.SetNormalizedPlayHeadLocation(normVal);
                        visualHost.PlayHeadLocation = normVal;
                    }

                    // Reported only after a successful set, so a clamped value still reaches the
                    // entry.
                    if (needToUpdateBackSideVisualization == true)
                    {
                        rtrn = false;
                    }
                }
            }

            // The refresh is only queued; the refresh thread reloads video, audio and the UI
            // control later, and RefreshMonitorAndPlayListUIControl skips it in Program state.
            if (refresh)
            {
                RefreshMonitorAndPlayListUIControl();
            }

            // Called outside both locks, so the callback can touch this control without waiting on
            // the entry lock.
            if (sourcePropertiesUpdated != null)
            {
                sourcePropertiesUpdated();
            }

            return rtrn;
        }

        /// <summary>
        /// Called by the host when the out point is dragged. Fixed-length entries set their out
        /// point; variable-length entries turn the slider position into seconds and set their
        /// duration. For those entries the playhead written to the entry is in curved time space,
        /// while the host keeps the slider position.
        /// </summary>
        private unsafe bool PointOutChangedHandler(double normVal, bool updatePlayHeadPosition, bool refresh)
        {
            bool rtrn = true;

            lock (mediaPlayerLock)
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.SetPlaySpeed(0);
                }
            }

            lock (playListAssetEditingLock)
            {
                bool needToUpdateBackSideVisualization = false;
                // Bounds checking that is not observed to occur in the mouse button handlers in the .xaml.cs.
                if (normVal < 0.0)
                {
                    normVal = 0.0;
                    needToUpdateBackSideVisualization = true;
                }
                else if (normVal > 1.0)
                {
                    normVal = 1.0;
                    needToUpdateBackSideVisualization = true;
                }

                // Starts equal to the slider position and is changed only when a power curve is
                // used, to give the entry's time-space playhead.
                double normalizedPlayHeadLocation = normVal;


                if (playListAssetEditing == null)
                {
                    return true;
                }
                else
                {
                    int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                    switch (playListAssetEditing.GetType())
                    {
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                            {
                                //
                                // Fixed length video/crossfade
                                rc = playListAssetEditing.SetNormalizedPointOut(normVal);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                break;
                            }
                        // Each variable-length case repeats the same steps through a different
                        // class: read the maximum, turn the slider position into seconds, then set
                        // the duration.
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                            {
                                //
                                // Variable length title
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                                if (temp == null)
                                {
                                    return true;
                                }

                                double maximumDurationArg;
                                rc = temp.GetMaximumDurationSeconds(&maximumDurationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                double normDuration;
                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (maximumDurationArg < VariableLengthedAssetDurationPowerCurveThreshold)
                                {
                                    // The condition is strict here, so a maximum of exactly 0 goes
                                    // to the power-curve branch.
                                    normDuration = CFMediaPlayerNormalizationManaged.Denormalize(normVal, maximumDurationArg);
                                }
                                else
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.DenormalizeUsingPowerCurve(normVal, maximumDurationArg, PowerCurvedSliderPower);
                                    // Cubing moves the playhead from slider space to time space: a
                                    // handle at 0.5 puts the entry's playhead at 0.125 of the
                                    // maximum.
                                    normalizedPlayHeadLocation = Math.Pow(normalizedPlayHeadLocation, PowerCurvedSliderPower);
                                }

                                rc = temp.SetDurationSeconds(normDuration);
                                // When the set fails, the current duration is read back into
                                // normDuration; false is returned only when that read succeeds,
                                // and if the read also fails the handler goes on as if the set had
                                // worked.
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    rc = temp.GetDurationSeconds(&normDuration);
                                    if (rc == (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return false;
                                }
                                break;
                            }
                        
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                            {
                                //
                                // Variable length title on storyboard track
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged;
                                if (temp == null)
                                {
                                    return true;
                                }

                                double maximumDurationArg;
                                rc = temp.GetMaximumDurationSeconds(&maximumDurationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                double normDuration;
                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (maximumDurationArg < VariableLengthedAssetDurationPowerCurveThreshold)
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.Denormalize(normVal, maximumDurationArg);
                                }
                                else
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.DenormalizeUsingPowerCurve(normVal, maximumDurationArg, PowerCurvedSliderPower);
                                    normalizedPlayHeadLocation = Math.Pow(normalizedPlayHeadLocation, PowerCurvedSliderPower);
                                }

                                rc = temp.SetDurationSeconds(normDuration);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    rc = temp.GetDurationSeconds(&normDuration);
                                    if (rc == (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return false;
                                }
                                break;
                            }

                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                            {
                                //
                                // Variable length solid color
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged temp =
                                    playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged;
                                if (temp == null)
                                {
                                    return true;
                                }

                                double maximumDurationArg;
                                rc = temp.GetMaximumDurationSeconds(&maximumDurationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                double normDuration;
                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (maximumDurationArg < VariableLengthedAssetDurationPowerCurveThreshold)
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.Denormalize(normVal, maximumDurationArg);
                                }
                                else
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.DenormalizeUsingPowerCurve(normVal, maximumDurationArg, PowerCurvedSliderPower);
                                    normalizedPlayHeadLocation = Math.Pow(normalizedPlayHeadLocation, PowerCurvedSliderPower);
                                }

                                rc = temp.SetDurationSeconds(normDuration);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    rc = temp.GetDurationSeconds(&normDuration);
                                    if (rc == (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return false;
                                }
                                break;
                            }

                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                            {
                                //
                                // Variable length cross fade
                                //
                                CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                                if (temp == null)
                                {
                                    return true;
                                }

                                double maximumDurationArg;
                                rc = temp.GetMaximumDuration(&maximumDurationArg);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                double normDuration;
                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (maximumDurationArg < VariableLengthedAssetDurationPowerCurveThreshold)
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.Denormalize(normVal, maximumDurationArg);
                                }
                                else
                                {
                                    normDuration = CFMediaPlayerNormalizationManaged.DenormalizeUsingPowerCurve(normVal, maximumDurationArg, PowerCurvedSliderPower);
                                    normalizedPlayHeadLocation = Math.Pow(normalizedPlayHeadLocation, PowerCurvedSliderPower);
                                }

                                rc = temp.SetDuration(normDuration);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    rc = temp.GetDuration(&normDuration);
                                    if (rc == (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                        return false;
                                }
                                break;
                            }
                        // Stills and modulators write no duration here but still reach the
                        // playhead update and the refresh below.
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualsModulatorWithNativeGeometriesUserUpdateablePrimitive:
                            {
                                // Variable length still / modulator
                                //
                                break;
                            }
                        default:
                            return true;
                    }

                    // The entry gets the time-space value while the host gets the slider position,
                    // because the host draws in slider space.
                    if (updatePlayHeadPosition)
                    {
                        playListAssetEditing.SetNormalizedPlayHeadLocation(normalizedPlayHeadLocation);
                        visualHost.PlayHeadLocation = normVal;
                    }

                    if (needToUpdateBackSideVisualization == true)
                    {
                        rtrn = false;
                    }
                }

            }

            if (refresh)
            {
                RefreshMonitorAndPlayListUIControl();
            }

            if (sourcePropertiesUpdated != null)
            {
                sourcePropertiesUpdated();
            }

            return rtrn;
        }

        /// <summary>
        /// Called by the host when the whole selection is dragged. Only fixed-length video supports
        /// this; every other type returns false with nothing written, no refresh and no
        /// properties-updated call.
        /// </summary>
        private bool TransposeChangedHandler(double normVal, bool updatePlayHeadPosition, bool refresh)
        {
            bool rtrn = true;

            lock (mediaPlayerLock)
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.SetPlaySpeed(0);
                }
            }

            lock (playListAssetEditingLock)
            {
                bool needToUpdateBackSideVisualization = false;
                // Bounds checking that is not observed to occur in the mouse button handlers in the .xaml.cs.
                if (normVal < 0.0)
                {
                    normVal = 0.0;
                    needToUpdateBackSideVisualization = true;
                }
                else if (normVal > 1.0)
                {
                    normVal = 1.0;
                    needToUpdateBackSideVisualization = true;
                }

                if (playListAssetEditing == null)
                {
                    return true;
                }
                else
                {
                    int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                    switch (playListAssetEditing.GetType())
                    {
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                            {
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged thisAsset_FixedLength = playListAssetEditing as 
                                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged;

                                if(thisAsset_FixedLength == null)
                                {
                                    return false;
                                }

                                // The entry moves its in and out points together; its own rules
                                // decide how a move past either end is applied.
                                rc = thisAsset_FixedLength.TransposeNormalizedTerminalPoints(normVal);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return false;
                                break;
                            }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                        {
                            // Variable-length entries have only a duration, so there is no in/out
                            // pair to shift.
                            return false;
                        }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                        {
                            // Crossfade - drag not supported in this mode - return
                            return false;
                        }
                        default:
                            {
                                return false;
                            }
                    }

                    if (updatePlayHeadPosition)
                    {
                        playListAssetEditing.SetNormalizedPlayHeadLocation(normVal);
                        visualHost.PlayHeadLocation = normVal;
                    }

                    if (needToUpdateBackSideVisualization == true)
                    {
                        rtrn = false;
                    }
                }

            }

            if (refresh)
            {
                RefreshMonitorAndPlayListUIControl();
            }

            if (sourcePropertiesUpdated != null)
            {
                sourcePropertiesUpdated();
            }

            return rtrn;
        }

        /// <summary>
        /// Called by the host to move a template-locked entry by a normalized delta. The delta is
        /// not clamped, so the result is true unless a step fails. After the move it updates the
        /// host's source coverage and puts the playhead at the entry's new in point.
        /// </summary>
        private unsafe bool TemplateLockedTransposeChangedHandler(double deltaNormVal, bool updatePlayHeadPosition, bool refresh)
        {
            bool rtrn = true;

            lock (mediaPlayerLock)
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.SetPlaySpeed(0);
                }
            }

            lock (playListAssetEditingLock)
            {
                bool needToUpdateBackSideVisualization = false;
                // Stays 0.0 unless the fixed-length case reads the in point, so the playhead goes
                // to the start for any case that reaches the update.
                double pointInFromGet = 0.0;


                if (playListAssetEditing == null)
                {
                    return true;
                }
                else
                {
                    int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                    bool isEditingETFTemplateLockedPL;
                    isEditingETFTemplateLockedPL = playListAssetEditing.IsEditingEntryExtractedFromTemplateLockedPlayList();
                    switch (playListAssetEditing.GetType())
                    {
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                            {
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged thisAsset_FixedLength = playListAssetEditing as 
                                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged;

                                if(thisAsset_FixedLength == null)
                                {
                                    return false;
                                }
                                
                                // A fixed-length entry outside a template-locked play list uses
                                // TransposeChangedHandler instead, and here it is refused.
                                if (isEditingETFTemplateLockedPL == false)
                                {
                                    // Only supported for entries of a template-locked play list
                                    return false;
                                }

                                // The delta moves the entry by that amount, not to an absolute
                                // position, which is why there is no 0..1 clamping here.
                                rc = thisAsset_FixedLength.TransposeTemplateLockedNormalizedTerminalPoints(deltaNormVal);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                { 
                                    return false;
                                }


                                // Update the content-wash boundaries
                                double newLowerBound = 0.0;
                                double newUpperBound = 1.0;
                                // The coverage bounds move with the transpose and are read back so
                                // the host's shaded area matches the entry.
                                rc = thisAsset_FixedLength.GetExtentOfNormedSourceCoverageOfLiveArea(&newLowerBound, &newUpperBound);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                {
                                    return false;
                                }

                                // Written straight to the host inside the entry lock, without a
                                // full sync.
                                visualHost.SourceCoverageLowerBoundNormed = newLowerBound;
                                visualHost.SourceCoverageUpperBoundNormed = newUpperBound;

                                // The new in point becomes the playhead position below; the return
                                // code of this read is not checked.
                                thisAsset_FixedLength.GetNormalizedPointIn(&pointInFromGet);
 
                                break;
                            }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                        {
                            return false;
                        }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                        {
                            // Crossfade - drag not supported in this mode - return
                            return false;
                        }
                        default:
                        {
                            return false;
                        }
                    }

                    // Entry and host get the same value because a fixed-length entry's playhead is
                    // linear.
                    if (updatePlayHeadPosition)
                    {
                        playListAssetEditing.SetNormalizedPlayHeadLocation(pointInFromGet);
                        visualHost.PlayHeadLocation = pointInFromGet;
                    }

                    // The flag is never set in this handler, so this branch has no effect.
                    if (needToUpdateBackSideVisualization == true)
                    {
                        rtrn = false;
                    }
                }

            }

            if (refresh)
            {
                RefreshMonitorAndPlayListUIControl();
            }

            if (sourcePropertiesUpdated != null)
            {
                sourcePropertiesUpdated();
            }

            return rtrn;
        }
        
        /// <summary>
        /// Called by the host when the playhead is dragged. It clamps the slider value to 0..1,
        /// converts it to time space for variable-length entries, and writes it to the entry.
        /// Unlike the other handlers it does not set the host's playhead and does not call the
        /// properties-updated delegate.
        /// </summary>
        private unsafe bool PlayheadChangedHandler(double normVal, bool refresh)
        {
            int errorCode = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
            bool rtrn = true;

            lock (mediaPlayerLock)
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.SetPlaySpeed(0);
                }
            }

            lock (playListAssetEditingLock)
            {
                bool needToUpdateBackSideVisualization = false;
                // Bounds checking that is not observed to occur in the mouse button handlers in the .xaml.cs.
                if (normVal < 0.0)
                {
                    normVal = 0.0;
                    needToUpdateBackSideVisualization = true;
                }
                else if (normVal > 1.0)
                {
                    normVal = 1.0;
                    needToUpdateBackSideVisualization = true;
                }

                if (playListAssetEditing == null)
                {
                    return true;
                }
                else
                {
                    switch (playListAssetEditing.GetType())
                    {
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                            {
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                                if (temp == null)
                                {
                                    return true;
                                }
                                double variableLengthMaximumDurationSeconds = 0.0;
                                errorCode = temp.GetMaximumDurationSeconds(&variableLengthMaximumDurationSeconds);
                                if (errorCode != (int)CFMediaPlayerPlayListManagedErrorCode.NoError) { return false; }
                                // Any maximum of 0 or more gets the curve, so the conversion
                                // always applies unless the maximum is negative.
                                if (variableLengthMaximumDurationSeconds >= 0.0)
                                {
                                    // Slider to time space: a drag to 0.5 sets the entry's
                                    // playhead to 0.125.
                                    normVal = Math.Pow(normVal, PowerCurvedSliderPower);
                                }
                                break;
                            }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                            {
                                CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged temp = playListAssetEditing as
                                    CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                                if (temp == null)
                                {
                                    return true;
                                }
                                double maxDur = 0.0;
                                errorCode = temp.GetMaximumDuration(&maxDur);
                                if (errorCode != (int)CFMediaPlayerPlayListManagedErrorCode.NoError) { return false; }
                                if (maxDur >= 0.0)
                                {
                                    normVal = Math.Pow(normVal, PowerCurvedSliderPower);
                                }
                                break;
                            }
                        // These types use a linear playhead, so the value goes to the entry
                        // unchanged.
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualsModulatorWithNativeGeometriesUserUpdateablePrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                        {
                            break;
                        }
                        default:
                            return true;
                    }

                    // A rejected location returns false, which skips the refresh even when one was
                    // asked for.
                    errorCode = playListAssetEditing.SetNormalizedPlayHeadLocation(normVal, true);
                    if (errorCode != (int)CFMediaPlayerPlayListManagedErrorCode.NoError) { return false; }
                    if (needToUpdateBackSideVisualization == true)
                    {
                        rtrn = false;
                    }
                }
            }
            // Reached only after a successful write or a clamp, and again a no-op outside Source
            // and SourceBin.
            if (refresh)
            {
                RefreshMonitorAndPlayListUIControl();
            }

            return rtrn;
        }
        #endregion

        #region CFMediaPlayerPlayListUIControl dynamic-binding
        #region refreshMonitorAndPlayListUIControlThread

        /// <summary>
        /// State of the refresh worker: the event wakes it, and the flag is read by the worker on
        /// each pass and cleared by PrepareForAppTermination.
        /// </summary>
        AutoResetEvent refreshMonitorAndPlayListUIControlThreadAutoResetEvent;
        Thread refreshMonitorAndPlayListUIControlThread;
        bool refreshMonitorAndPlayListUIControlThreadRunning;

        /// <summary>
        /// Asks the worker for a refresh instead of doing it on the caller's thread. Several calls
        /// before the worker wakes merge into one pass, because an AutoResetEvent that is already
        /// set stays set once. Nothing is queued before Loaded or when the monitor is in Program
        /// state.
        /// </summary>
        public void RefreshMonitorAndPlayListUIControl()
        {
            if (visualHost == null) { return; }
            // Only Source and SourceBin refresh; in Program the request is dropped.
            if (visualHost.MonitorState != MonitorState.Source &&
                visualHost.MonitorState != MonitorState.SourceBin)
            {
                return;
            }

            if (refreshMonitorAndPlayListUIControlThreadAutoResetEvent != null)
            {
                refreshMonitorAndPlayListUIControlThreadAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Worker loop: each pass refreshes the player and then the UI control, each under its own
        /// lock and never both at once, so an edit handler holding the player lock is not blocked
        /// by the UI lock.
        /// </summary>
        private void RefreshMonitorAndPlayListUIControlThreadProc()
        {
            while (refreshMonitorAndPlayListUIControlThreadRunning == true)
            {
                // Blocks until a refresh is requested or PrepareForAppTermination signals the
                // event.
                refreshMonitorAndPlayListUIControlThreadAutoResetEvent.WaitOne();

                // Checked after waking so a shutdown signal ends the thread without one last
                // refresh.
                if (refreshMonitorAndPlayListUIControlThreadRunning == false) { return; }
                lock (mediaPlayerLock)
                {
                    if (mediaPlayer != null)
                    {
                        // The video is refreshed first, then the audio, then the playhead location
                        // callbacks are called, all while the player lock is held.
                        mediaPlayer.RefreshVideo();
                        mediaPlayer.RefreshAudio();
                        mediaPlayer.CallPlayHeadLocationCallbacks();
                    }
                }

                // The UI control lock is taken only after the player lock is released.
                lock (playListUIControlLock)
                {
                    if (playListUIControl != null)
                    {
                        playListUIControl.RefreshBackPlate();
                        playListUIControl.Visualize();
                    }
                }
            }
        }
        #endregion

        #region normalizedPlayHeadUpdateThread
        // Updating the normalized play-head position during playback
        AutoResetEvent normalizedPlayHeadUpdateThreadAutoResetEvent;
        /// <summary>
        /// State of the playback playhead worker, which is woken by
        /// UpdateNormalizedPlayHeadDuringPlayback.
        /// </summary>
        Thread normalizedPlayHeadUpdateThread;
        bool normalizedPlayHeadUpdateThreadRunning;

        /// <summary>
        /// Written by the entry's notification on the caller's thread and read by the worker; only
        /// the latest value is kept, so faster updates overwrite earlier ones before the worker
        /// reads them.
        /// </summary>
        double normalizedPlayHeadLocation;

        /// <summary>
        /// The same delegate instance is added to and removed from the entry in the setter, the
        /// clear method and SyncVisualHost.
        /// </summary>
        CFMediaPlayer_double_ProcedureDelegate normalizedPlayHeadUpdateDelegate;
        /// <summary>
        /// The entry's playhead notification: it stores the time-space location and wakes the
        /// worker; it does no drawing on the caller's thread.
        /// </summary>
        public void UpdateNormalizedPlayHeadDuringPlayback(double n)
        {
            normalizedPlayHeadLocation = n;

            if (normalizedPlayHeadUpdateThreadAutoResetEvent != null)
            {
                normalizedPlayHeadUpdateThreadAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Moves the host's playhead to the latest notified location, mapping it from time space to
        /// slider space by entry type. The location is copied once per pass, so a newer value
        /// written during the pass is taken on the next wake.
        /// </summary>
        private unsafe void NormalizedPlayHeadUpdateThreadProc()
        {
            while (normalizedPlayHeadUpdateThreadRunning == true)
            {
                normalizedPlayHeadUpdateThreadAutoResetEvent.WaitOne();

                if (normalizedPlayHeadUpdateThreadRunning == false) { return; }

                // A single copy is used for the whole pass, so the mapping below works on one
                // consistent value.
                double normalizedPlayHeadLocationCopy = normalizedPlayHeadLocation;

                if (visualHost != null)
                {
                    lock (playListAssetEditingLock)
                    {
                        if (playListAssetEditing != null)
                        {
                            switch (playListAssetEditing.GetType())
                            {
                                // Fixed-length entries are linear, so the time-space value is
                                // drawn as it is.
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                                    {
                                        visualHost.PlayHeadLocation = normalizedPlayHeadLocationCopy;
                                        break;
                                    }
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                                    {
                                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                                        if (temp == null)
                                        {
                                            // This return ends the loop and so the thread, not
                                            // just the current pass.
                                            return;
                                        }
                                        double variableLengthMaximumDurationSeconds = 0.0;
                                        temp.GetMaximumDurationSeconds(&variableLengthMaximumDurationSeconds);
                                        // The maximum's return code is not checked, so a failed
                                        // read leaves 0.0 and takes the linear branch.
                                        if (variableLengthMaximumDurationSeconds <= 0.0)
                                        {
                                            visualHost.PlayHeadLocation = normalizedPlayHeadLocationCopy;
                                        }
                                        else
                                        {
                                            // Time to slider space: a playhead at 0.125 of the
                                            // duration is drawn at 0.5.
                                            visualHost.PlayHeadLocation = Math.Pow(normalizedPlayHeadLocationCopy, 1.0 / (double)PowerCurvedSliderPower);
                                        }
                                        break;
                                    }
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                                    {
                                        CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged temp = playListAssetEditing as
                                            CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                                        if (temp == null)
                                        {
                                            return;
                                        }
                                        double variableLengthMaximumDurationSeconds = 0.0;
                                        temp.GetMaximumDuration(&variableLengthMaximumDurationSeconds);
                                        if (variableLengthMaximumDurationSeconds <= 0.0)
                                        {
                                            visualHost.PlayHeadLocation = normalizedPlayHeadLocationCopy;
                                        }
                                        else
                                        {
                                            visualHost.PlayHeadLocation = Math.Pow(normalizedPlayHeadLocationCopy, 1.0 / (double)PowerCurvedSliderPower);
                                        }
                                        break;
                                    }
                                // Modulators get no playhead update from playback.
                                case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualsModulatorWithNativeGeometriesUserUpdateablePrimitive:
                                    {
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region playHeadStateUpdateThread
        // Updating the playhead state
        AutoResetEvent playHeadStateUpdateThreadAutoResetEvent;
        /// <summary>
        /// State of the playhead-state worker, which is woken by UpdatePlayHeadState.
        /// </summary>
        Thread playHeadStateUpdateThread;
        bool playHeadStateUpdateThreadRunning;

        /// <summary>
        /// Latest state reported by the entry; like the location field, only the newest value
        /// survives until the worker reads it.
        /// </summary>
        PlayheadStateType playHeadState;

        /// <summary>
        /// Added to the entry only in Program monitor state, by SetupMonitorState or
        /// SyncVisualHost.
        /// </summary>
        CFMediaPlayer_uint32_t_ProcedureDelegate playHeadStateUpdateDelegate;
        public void UpdatePlayHeadState(uint state)
        {
            // The raw value is cast without checking, so 0 becomes Active, 1 becomes Passive, and
            // any other number passes through as an unnamed value.
            playHeadState = (PlayheadStateType)state;

            if (playHeadStateUpdateThreadAutoResetEvent != null)
            {
                playHeadStateUpdateThreadAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Applies the last reported state through the PlayheadState property, which does nothing
        /// before Loaded.
        /// </summary>
        private void PlayHeadUpdateThreadProc()
        {
            while (playHeadStateUpdateThreadRunning == true)
            {
                playHeadStateUpdateThreadAutoResetEvent.WaitOne();

                if (playHeadStateUpdateThreadRunning == false) { return; }

                // The field is read without a lock, so if two states arrive before the worker
                // wakes only the second is applied.
                PlayheadState = playHeadState;
            }
        }
        #endregion
        #endregion

        #region VisualizeCurrentState (used with custom control templates to update the data to be visualized on-demand)

        // Deliberately excluded from the measurement and load-from-algorithm-class routines below is the description and type of the clip.

        public unsafe void VisualizeCurrentState()
        {
            // Reads the entry's playhead and, depending on type, its in and out points or its
            // normalized duration, then writes them straight into the host. Unlike SyncVisualHost
            // it does not touch the host's visualization state or subscriptions. Any failing
            // getter returns before the host is changed.
            lock (playListAssetEditingLock)
            {
                if (playListAssetEditing == null)
                {
                    return;
                }
                else
                {
                    int rc = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
                    // Defaults span the full bar; types with no case below keep 0 and 1 and only
                    // the playhead is updated.
                    double pointIn = 0.0;
                    double pointOut = 1.0;
                    double playHeadLocation = 0.0;
                    double srcCoverageLowerBoundPtInQuery = 0.0;
                    double srcCoverageUpperBoundPtOutQuery = 1.0;
                    bool isEditingETFTemplateLockedPL = false;
                    // The playhead is read first for every type, and the variable-length cases
                    // convert it to slider space below.
                    rc = playListAssetEditing.GetNormalizedPlayHeadLocation(&playHeadLocation);
                    if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                        return;

                    isEditingETFTemplateLockedPL = playListAssetEditing.IsEditingEntryExtractedFromTemplateLockedPlayList();


                    // This will need to eventually change with the introduction of 'soundless' source visuals... (makes for messy tempering of the monitoring process.
                    switch (playListAssetEditing.GetType())
                    {
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive:
                            {
                                // Fixed length video/crossfade
                                
                                rc = playListAssetEditing.GetNormalizedPointIn(&pointIn);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;
                                rc = playListAssetEditing.GetNormalizedPointOut(&pointOut);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;

                                // Only fixed-length video has source coverage; a crossfade keeps
                                // the defaults of 0 and 1.
                                if (playListAssetEditing.GetType() == CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive)
                                {
                                    if (isEditingETFTemplateLockedPL == true)
                                    {
                                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged video =
                                            playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;

                                        if (video != null)
                                        {
                                            rc = video.GetExtentOfNormedSourceCoverageOfLiveArea(&srcCoverageLowerBoundPtInQuery, &srcCoverageUpperBoundPtOutQuery);
                                            if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                                return;
                                        }
                                    }
                                }
                                break;
                            }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive:
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthStillPrimitive:
                            {
                                // Variable length video/solid-color/title
                                
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                                if (temp == null)
                                {
                                    return;
                                }

                                double durationSeconds = 0.0;
                                rc = temp.GetDurationSeconds(&durationSeconds);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;

                                double variableLengthMaximumDurationSeconds = 0.0;
                                rc = temp.GetMaximumDurationSeconds(&variableLengthMaximumDurationSeconds);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;

                                // The assumption here is that absurdly high-to-infinite maximum durations are indicative 
                                // of either, NOT a normalizable ultimate power, and the opposite is true with regards to
                                // some base/small MAX_DURATION number.
                                if (variableLengthMaximumDurationSeconds < 0.0)
                                {
                                    // Linear only for a negative maximum; a maximum of 0 or more
                                    // takes the power curve below.
                                    pointOut = CFMediaPlayerNormalizationManaged.Normalize(durationSeconds, variableLengthMaximumDurationSeconds);
                                }
                                else
                                {
                                    // The duration is drawn as the out point with the in point
                                    // left at 0, and the playhead is mapped with the cube root, so
                                    // 0.125 is drawn at 0.5.
                                    pointOut = CFMediaPlayerNormalizationManaged.NormalizeUsingPowerCurve(durationSeconds, variableLengthMaximumDurationSeconds, PowerCurvedSliderPower);
                                    playHeadLocation = Math.Pow(playHeadLocation, 1.0 / (double)PowerCurvedSliderPower);
                                }

                                break;
                            }
                        case CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive:
                            {
                                // Variable length crossfade
                                CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged temp = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                                if (temp == null)
                                {
                                    return;
                                }

                                double variableLengthDurationSeconds = 0.0;
                                rc = temp.GetDuration(&variableLengthDurationSeconds);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;
                                double variableLengthMaximumDurationSeconds = 0.0;
                                rc = temp.GetMaximumDuration(&variableLengthMaximumDurationSeconds);
                                if (rc != (int)CFMediaPlayerPlayListManagedErrorCode.NoError)
                                    return;

                                // Same mapping as the visual case, applied to the transition's
                                // duration.
                                if (variableLengthMaximumDurationSeconds < 0.0)
                                {
                                    pointOut = CFMediaPlayerNormalizationManaged.Normalize(variableLengthDurationSeconds, variableLengthMaximumDurationSeconds);
                                }
                                else
                                {
                                    pointOut = CFMediaPlayerNormalizationManaged.NormalizeUsingPowerCurve(variableLengthDurationSeconds, variableLengthMaximumDurationSeconds, PowerCurvedSliderPower);
                                    playHeadLocation = Math.Pow(playHeadLocation, 1.0 / (double)PowerCurvedSliderPower);
                                }

                                break;
                            }
                    }
                    // All three values are written for every type, including the defaults for
                    // types not handled above.
                    visualHost.PointIn = pointIn;
                    visualHost.PointOut = pointOut;
                    visualHost.PlayHeadLocation = playHeadLocation;
                    // Coverage is written only for template-locked entries; otherwise the host
                    // keeps whatever bounds it had.
                    if (isEditingETFTemplateLockedPL == true)
                    {
                        visualHost.SourceCoverageLowerBoundNormed = srcCoverageLowerBoundPtInQuery;
                        visualHost.SourceCoverageUpperBoundNormed = srcCoverageUpperBoundPtOutQuery;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Compares by reference under the entry lock, so it says whether this exact entry object
        /// is the one being edited; a null argument matches when no entry is set.
        /// </summary>
        public bool IsEditingPlayList(CFMediaPlayerPlayListAssetEditingManaged aepl)
        {
            bool rtrn = false;
            lock (playListAssetEditingLock)
            {
                if (aepl == playListAssetEditing)
                {
                    rtrn = true;
                }
            }
            return rtrn;
        }

        #region Fields

        /// <summary>
        /// Set once in Loaded and read by almost every member; null means the control has not
        /// loaded.
        /// </summary>
        SourceTemporalControlVisualHost visualHost;
        #region CFMedia

        /// <summary>
        /// Read and written only under mediaPlayerLock.
        /// </summary>
        CFMediaPlayerManaged mediaPlayer;
        /// <summary>
        /// Read and written only under playListAssetEditingLock; the two worker threads and the
        /// edit handlers all go through that lock.
        /// </summary>
        CFMediaPlayerPlayListAssetEditingManaged playListAssetEditing;

        /// <summary>
        /// Read and written only under playListUIControlLock.
        /// </summary>
        CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged playListUIControl;
        #endregion

        /// <summary>
        /// Exponent of the slider curve: time fraction is the slider position cubed, and the cube
        /// root maps back, so 0.5 on the bar is 0.125 of the maximum duration.
        /// </summary>
        public const int PowerCurvedSliderPower = 3;
        /// <summary>
        /// With this set to 0.0, any positive maximum duration uses the power curve and only a
        /// maximum of 0 or less is linear in the duration code that compares against it.
        /// </summary>
        public const double VariableLengthedAssetDurationPowerCurveThreshold = 0.0;
        #region Monitor

        /// <summary>
        /// Set through SourcePropertiesUpdatedHandler; a null value means edits are written without
        /// telling anyone.
        /// </summary>
        SourcePropertiesUpdatedDelegate sourcePropertiesUpdated;
        #endregion

        #endregion

    }
    
}
