using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;

namespace VelsaDex
{
    /// <summary>
    /// Horizontal strip that draws a trim or duration range, its grab widgets and a playhead, and
    /// turns left-button drags into normalized values offered to client delegates. Values are held
    /// normalized to 0..1 and multiplied by denormalizationSize.Width only when drawing or when
    /// converting mouse movement.
    /// </summary>
    public class SourceTemporalControlVisualHost : FrameworkElement
    {
        #region constructor and utility functions

        /// <summary>
        /// Definition for the constructor function of the class
        /// </summary>
        /// <param name="denormalizationSizeArg">Size allocated within which all visualization and interactions occur</param>
        public SourceTemporalControlVisualHost(Size denormalizationSizeArg)
        {
            // Create collection of visual children
            visualChildren = new VisualCollection(this);

            // Start visualization thread
            visualizationThreadAutoResetEvent = new System.Threading.AutoResetEvent(false);
            // The running flag must be true before Start, because the thread loop tests it on
            // entry and would exit at once if it were still false.
            visualizationThreadRunning = true;
            // Redraws run on this dedicated thread, which waits on the auto reset event and then
            // marshals the rebuild onto the element's dispatcher. Several Set calls made before
            // the thread wakes collapse into a single redraw.
            visualizationThread = new System.Threading.Thread(new System.Threading.ThreadStart(VisualizationThreadProc));
            visualizationThread.SetApartmentState(System.Threading.ApartmentState.STA);
            visualizationThread.Start();

            // Set the denormalizationSize member variable
            denormalizationSize = denormalizationSizeArg;

            // Initialize visual dimensions
            barHeight = 0.0;
            // All four dimensions stay zero until SetupVisualDimensions is called, and the redraw
            // skips all drawing while any of them is zero, so nothing appears before then.
            grabWidgetWidth = 0.0;
            grabWidgetHeight = 0.0;
            grabWidgetDanglerWidth = 0.0;

            // Initialize visual appearance settings
            backgroundBarBrush = new LinearGradientBrush(Brushes.DarkGray.Color, Brushes.Black.Color, 90.0);
            backgroundBarPen = null;
            backgroundBarBrushNonFocused = new LinearGradientBrush(Brushes.DarkGray.Color, Brushes.Black.Color, 90.0);
            backgroundBarPenNonFocused = null;
            selectionBarBrush = new LinearGradientBrush(Color.FromRgb(211, 211, 150), Brushes.Gray.Color, 90.0);
            selectionBarPen = null;
            selectionBarBrushNonFocused = new LinearGradientBrush(Brushes.DarkGray.Color, Brushes.Gray.Color, 90.0);
            selectionBarPen = null;
            grabWidgetBrush = new LinearGradientBrush(Brushes.Yellow.Color, Brushes.Yellow.Color, 90.0);
            grabWidgetPen = null;
            grabWidgetBrushNonFocused = new LinearGradientBrush(Brushes.DarkGray.Color, Brushes.DarkGray.Color, 90.0);
            grabWidgetPenNonFocused = null;
            playheadActiveBrush = new LinearGradientBrush(Brushes.WhiteSmoke.Color, Brushes.WhiteSmoke.Color, 90.0);
            playheadActivePen = new Pen();
            playheadActivePen.Brush = Brushes.Black;
            playheadActivePen.Thickness = 0.5;
            playheadActivePen.StartLineCap = PenLineCap.Round;
            playheadActivePen.EndLineCap = PenLineCap.Round;
            playheadActivePen.DashCap = PenLineCap.Round;
            playheadActivePen.LineJoin = PenLineJoin.Round;
            playheadActivePen.DashStyle = DashStyles.Solid;
            playheadPassiveBrush = new LinearGradientBrush(Brushes.Gray.Color, Brushes.Gray.Color, 90.0);
            // The passive playhead shares the active pen object, so a change made to that pen
            // instance shows up in both playhead states.
            playheadPassivePen = playheadActivePen;

            // Setup mouse callbacks
            this.MouseLeftButtonDown += new MouseButtonEventHandler(SourceTemporalControlVisualHost_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(SourceTemporalControlVisualHost_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(SourceTemporalControlVisualHost_MouseMove);

            // Initialize state
            playheadState = SourceTemporalControl.PlayheadStateType.Active;
            visualizationState = VisualizationStateType.Passive;
            isEditingTemplateLockedPlayList = false;
            templateRestriction = TemplateRestriction.None;
            templateLockedPlayListType = PlayListType.None;
            isEditingEntryWithTrivialSpeedRamp = true;
            playbackBeginsInForwardDirection = false;
            templateEntryOptionalReplaceIgnoresSpeedRamp = false;
            // This runs after the event and the thread are created, so its redraw request is
            // delivered; with dimensions still zero, that redraw only clears the children.
            SetupState(0.0, 1.0, 0.5, true, true);
        }
        /// <summary>
        /// Definition for the prepare for application termination helper function of the class
        /// </summary>
        public void PrepareForAppTermination()
        {
            // Exit visualization thread
            if (visualizationThread != null)
            {
                // The flag is cleared before the event is set so that the woken thread sees false
                // after WaitOne and returns without drawing. In the reverse order it could draw
                // one more frame.
                visualizationThreadRunning = false;
                visualizationThreadAutoResetEvent.Set();
                // Only the reference is dropped and the thread is not joined, so the thread may
                // still be finishing its current iteration when this method returns. Later
                // VisualizeCurrentState calls still set the event, but nothing waits on it any
                // more.
                visualizationThread = null;
            }
        }
        /// <summary>
        /// Definition for the setup visual dimensions public member function of the class
        /// </summary>
        /// <param name="barHeightArg">Height of the bar used to visualize the control</param>
        /// <param name="grabWidgetWidthArg">Width of the grab widget</param>
        /// <param name="grabWidgetHeightArg">Height portion of the grab widget below the bar</param>
        /// <param name="grabWidgetDanglerWidthArg">Width and height portion of the grab widget locating the corresponding point</param>
        public void SetupVisualDimensions(double barHeightArg, double grabWidgetWidthArg, double grabWidgetHeightArg, double grabWidgetDanglerWidthArg)
        {
            // Check if dimensions invalid
            if (barHeightArg <= 0.0 || grabWidgetWidthArg <= 0.0 || grabWidgetHeightArg <= 0.0 || grabWidgetDanglerWidthArg <= 0.0)
            {
                // A call with any non-positive dimension is ignored entirely, not applied in part,
                // so the previous dimensions stay in effect.
                return; // Invalid dimension arguments
            }

            // Setup visual dimensions
            barHeight = barHeightArg;
            grabWidgetWidth = grabWidgetWidthArg;
            grabWidgetHeight = grabWidgetHeightArg;
            grabWidgetDanglerWidth = grabWidgetDanglerWidthArg;

            VisualizeCurrentState();
        }
        /// <summary>
        /// Definition for the setup state public member function of the class for standard method of setup
        /// </summary>
        /// <param name="pointInNormedArg">In point normalized value</param>
        /// <param name="pointOutNormedArg">Out point normalized value</param>
        /// <param name="playheadNormedArg">Play head normalized value</param>
        /// <param name="isEditingEntryWithTrivialSpeedRampArg">Is editing entry with trivial speed ramp</param>
        /// <param name="playbackBeginsInForwardDirectionArg">Playback begins in forward direction</param>
        public void SetupState(double pointInNormedArg, double pointOutNormedArg, double playheadNormedArg, bool isEditingEntryWithTrivialSpeedRampArg, bool playbackBeginsInForwardDirectionArg)
        {
            // Check whether normalized points within range
            if (pointInNormedArg < 0.0 || pointInNormedArg > 1.0 || pointOutNormedArg < 0.0 || pointOutNormedArg > 1.0 || playheadNormedArg < 0.0 || playheadNormedArg > 1.0)
            {
                // A call with any value outside 0..1 is ignored entirely, so the previous state
                // and type remain. Nothing checks that the in point is at or below the out point.
                return; // Normalized points not in range
            }

            // Setup normalized points
            pointInNormed = pointInNormedArg;
            pointOutNormed = pointOutNormedArg;
            playheadNormed = playheadNormedArg;
            // Outside template mode the source coverage simply follows the in and out range.
            sourceCoverageLowerBoundNormed = pointInNormed;
            sourceCoverageUpperBoundNormed = pointOutNormed;

            // Setup playhead state, enabled meaning its within the duration
            if (pointInNormed <= playheadNormed && playheadNormed < pointOutNormed)
            {
                playheadState = SourceTemporalControl.PlayheadStateType.Active;
            }
            else
            {
                playheadState = SourceTemporalControl.PlayheadStateType.Passive;
            }

            this.type = SourceTemporalControl.Type.Trim;
            // Every SetupState overload drops template locked editing, so a caller has to set
            // IsEditingTemplateLockedPlayList and TemplateRestriction again after calling it.
            isEditingTemplateLockedPlayList = false;
            templateRestriction = TemplateRestriction.None;
            templateLockedPlayListType = PlayListType.None;
            isEditingEntryWithTrivialSpeedRamp = isEditingEntryWithTrivialSpeedRampArg;
            playbackBeginsInForwardDirection = playbackBeginsInForwardDirectionArg;
            templateEntryOptionalReplaceIgnoresSpeedRamp = false;

            VisualizeCurrentState();
        }
        /// <summary>
        /// Definition for the setup state public member function of the class for standard method of setup
        /// </summary>
        /// <param name="durationPointNormedArg">Entry duration normalized value</param>
        /// <param name="playheadNormedArg">Play head normalized value</param>
        public void SetupState(double durationPointNormedArg, double playheadNormedArg)
        {
            // Check whether normalized points within range
            if (durationPointNormedArg < 0.0 || durationPointNormedArg > 1.0 || playheadNormedArg < 0.0 || playheadNormedArg > 1.0)
            {
                // The range check here covers only the duration and the playhead; the in point is
                // always set to 0.
                return; // Normalized points not in range
            }

            // Setup normalized points
            pointInNormed = 0.0;
            pointOutNormed = durationPointNormedArg;
            playheadNormed = playheadNormedArg;
            sourceCoverageLowerBoundNormed = pointInNormed;
            sourceCoverageUpperBoundNormed = pointOutNormed;

            // Setup playhead state, enabled meaning its within the duration
            if (pointInNormed <= playheadNormed && playheadNormed < pointOutNormed)
            {
                playheadState = SourceTemporalControl.PlayheadStateType.Active;
            }
            else
            {
                playheadState = SourceTemporalControl.PlayheadStateType.Passive;
            }

            // In Duration mode only the out widget is drawn, and a drag on it or on the selection
            // bar becomes a Duration drag that moves the out point.
            this.type = SourceTemporalControl.Type.Duration;
            isEditingTemplateLockedPlayList = false;
            templateRestriction = TemplateRestriction.None;
            templateLockedPlayListType = PlayListType.None;
            isEditingEntryWithTrivialSpeedRamp = true;
            // Duration mode fixes these flags at forward, trivial speed ramp and no ignore, so the
            // template inversion can never apply to it.
            playbackBeginsInForwardDirection = true;
            templateEntryOptionalReplaceIgnoresSpeedRamp = false;

            VisualizeCurrentState();
        }
        /// <summary>
        /// Definition for the setup state public member function of the class for template mode method of setup
        /// </summary>
        /// <param name="pointInNormedArg">In point normalized value</param>
        /// <param name="pointOutNormedArg">Out point normalized value</param>
        /// <param name="sourceCoverageLowerBoundNormedArg">Source coverage lower bound normalized value</param>
        /// <param name="sourceCoverageUpperBoundNormedArg">Source coverage upper bound normalized value</param>
        /// <param name="templateLockedPlayListTypeArg">Template locked play list type</param>
        /// <param name="isEditingEntryWithTrivialSpeedRampArg">Is editing entry with trivial speed ramp</param>
        /// <param name="playbackBeginsInForwardDirectionArg">Playback begins in forward direction</param>
        /// <param name="templateEntryOptionalReplaceIgnoresSpeedRampArg">Template entry optional replace ignores speed ramp</param>
        /// <param name="playheadNormedArg">Play head normalized value</param>
        public void SetupState(double pointInNormedArg, double pointOutNormedArg, double sourceCoverageLowerBoundNormedArg, double sourceCoverageUpperBoundNormedArg, PlayListType templateLockedPlayListTypeArg, bool isEditingEntryWithTrivialSpeedRampArg, bool playbackBeginsInForwardDirectionArg, bool templateEntryOptionalReplaceIgnoresSpeedRampArg, double playheadNormedArg)
        {
            // Check whether normalized points within range
            if (pointInNormedArg < 0.0 || pointInNormedArg > 1.0 || pointOutNormedArg < 0.0 || pointOutNormedArg > 1.0 || sourceCoverageLowerBoundNormedArg < 0.0 || sourceCoverageLowerBoundNormedArg > 1.0 || sourceCoverageUpperBoundNormedArg < 0.0 || sourceCoverageUpperBoundNormedArg > 1.0 || playheadNormedArg < 0.0 || playheadNormedArg > 1.0)
            {
                // The range check covers each value on its own; nothing enforces that the coverage
                // bounds bracket the in and out points.
                return; // Normalized points not in range
            }

            // Setup normalized points 
            pointInNormed = pointInNormedArg;
            pointOutNormed = pointOutNormedArg;
            playheadNormed = playheadNormedArg;
            // In template mode the source coverage is given separately from the in and out points
            // and is used only to place the template transpose bar.
            sourceCoverageLowerBoundNormed = sourceCoverageLowerBoundNormedArg;
            sourceCoverageUpperBoundNormed = sourceCoverageUpperBoundNormedArg;

            // Setup playhead state, enabled meaning its within the duration
            if (pointInNormed <= playheadNormed && playheadNormed < pointOutNormed)
            {
                playheadState = SourceTemporalControl.PlayheadStateType.Active;
            }
            else
            {
                playheadState = SourceTemporalControl.PlayheadStateType.Passive;
            }

            this.type = SourceTemporalControl.Type.Trim;
            isEditingTemplateLockedPlayList = false;
            templateRestriction = TemplateRestriction.None;
            templateLockedPlayListType = templateLockedPlayListTypeArg;
            isEditingEntryWithTrivialSpeedRamp = isEditingEntryWithTrivialSpeedRampArg;
            playbackBeginsInForwardDirection = playbackBeginsInForwardDirectionArg;
            templateEntryOptionalReplaceIgnoresSpeedRamp = templateEntryOptionalReplaceIgnoresSpeedRampArg;

            VisualizeCurrentState();
        }
        /// <summary>
        /// Definition for the setup denormalization size public member function of the class
        /// </summary>
        /// <param name="denormalizationSizeArg">Size allocated within which all visualization and interactions occur</param>
        public void SetDenormalizationSize(Size denormalizationSizeArg)
        {
            // Set the denormalizationSize member variable
            denormalizationSize = new Size(denormalizationSizeArg.Width, denormalizationSizeArg.Height);
        }

        #endregion

        #region properties

        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PointIn property
        /// </summary>
        public double PointIn
        {
            get
            {
                return pointInNormed;
            }
            // Out of range values are clamped rather than rejected, unlike SetupState. The
            // playhead state is not recomputed here, so the active or passive look can go stale.
            set
            {
                // Clip point in value
                if (value < 0.0)
                {
                    value = 0.0;
                }
                else if (value > 1.0)
                {
                    value = 1.0;
                }

                pointInNormed = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PointOut property
        /// </summary>
        public double PointOut
        {
            get
            {
                return pointOutNormed;
            }
            set
            {
                // Clip point out value
                if (value < 0.0)
                {
                    value = 0.0;
                }
                else if (value > 1.0)
                {
                    value = 1.0;
                }

                pointOutNormed = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's SourceCoverageLowerBoundNormed property
        /// </summary>
        public double SourceCoverageLowerBoundNormed
        {
            get
            {
                return sourceCoverageLowerBoundNormed;
            }
            set
            {
                // Clip source coverage lower bound normed value
                if (value < 0.0)
                {
                    value = 0.0;
                }
                else if (value > 1.0)
                {
                    value = 1.0;
                }

                sourceCoverageLowerBoundNormed = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's SourceCoverageUpperBoundNormed property
        /// </summary>
        public double SourceCoverageUpperBoundNormed
        {
            get
            {
                return sourceCoverageUpperBoundNormed;
            }
            set
            {
                // Clip source coverage upper bound normed value
                if (value < 0.0)
                {
                    value = 0.0;
                }
                else if (value > 1.0)
                {
                    value = 1.0;
                }

                sourceCoverageUpperBoundNormed = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's IsEditingTemplateLockedPlayList property
        /// </summary>
        public bool IsEditingTemplateLockedPlayList
        {
            get
            {
                return isEditingTemplateLockedPlayList;
            }
            set
            {
                isEditingTemplateLockedPlayList = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's TemplateRestriction property
        /// </summary>
        public TemplateRestriction TemplateRestriction
        {
            get
            {
                return templateRestriction;
            }
            set
            {
                templateRestriction = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayHeadLocation property
        /// </summary>
        public double PlayHeadLocation
        {
            get
            {
                return playheadNormed;
            }
            // The value is clamped to 0..1 and stored without asking the playheadChanged delegate,
            // so setting it from code never calls back to the client.
            set
            {
                // Clip playhead value
                if (value < 0.0)
                {
                    value = 0.0;
                }
                else if (value > 1.0)
                {
                    value = 1.0;
                }

                playheadNormed = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's SourceTemporalControlType property
        /// </summary>
        public SourceTemporalControl.Type SourceTemporalControlType
        {
            get
            {
                return type;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayheadState property
        /// </summary>
        public SourceTemporalControl.PlayheadStateType PlayheadState
        {
            get
            {
                return playheadState;
            }
            // Set directly, this overrides the in range rule that SetupState applies, until the
            // next SetupState call.
            set
            {
                playheadState = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's VisualizationState property
        /// </summary>
        public VisualizationStateType VisualizationState
        {
            get
            {
                return visualizationState;
            }
            set
            {
                visualizationState = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PointInChanged delegate
        /// </summary>
        public TerminalPointChangedDelegate PointInChanged
        {
            // The delegate properties are write only, and each one holds a single handler;
            // assigning again replaces the previous one. A null handler makes the matching drag
            // result count as rejected.
            set
            {
                pointInChanged = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PointOutChanged delegate
        /// </summary>
        public TerminalPointChangedDelegate PointOutChanged
        {
            set
            {
                pointOutChanged = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's TransposeChanged delegate
        /// </summary>
        public TerminalPointChangedDelegate TransposeChanged
        {
            set
            {
                transposeChanged = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's TemplateLockedTransposeChanged delegate
        /// </summary>
        public TerminalPointChangedDelegate TemplateLockedTransposeChanged
        {
            set
            {
                templateLockedTransposeChanged = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's Sync delegate
        /// </summary>
        public SyncDelegate Sync
        {
            set
            {
                sync = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayheadChanged delegate
        /// </summary>
        public PlayHeadPositionChangedDelegate PlayheadChanged
        {
            set
            {
                playheadChanged = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's UpdateMonitorState delegate
        /// </summary>
        public SourceTemporalControl.UpdateMonitorStateDelegate UpdateMonitorStateHandler
        {
            set
            {
                updateMonitorState = value;
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's BackgroundBarBrush property
        /// </summary>
        public Brush BackgroundBarBrush
        {
            get
            {
                return backgroundBarBrush;
            }
            set
            {
                backgroundBarBrush = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's BackgroundBarPen property
        /// </summary>
        public Pen BackgroundBarPen
        {
            get
            {
                return backgroundBarPen;
            }
            set
            {
                backgroundBarPen = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's SelectionBarBrush property
        /// </summary>
        public Brush SelectionBarBrush
        {
            get
            {
                return selectionBarBrush;
            }
            set
            {
                selectionBarBrush = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's SelectionBarPen property
        /// </summary>
        public Pen SelectionBarPen
        {
            get
            {
                return selectionBarPen;
            }
            set
            {
                selectionBarPen = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's GrabWidgetBrush property
        /// </summary>
        public Brush GrabWidgetBrush
        {
            get
            {
                return grabWidgetBrush;
            }
            set
            {
                grabWidgetBrush = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's GrabWidgetPen property
        /// </summary>
        public Pen GrabWidgetPen
        {
            get
            {
                return grabWidgetPen;
            }
            set
            {
                grabWidgetPen = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayheadActiveBrush property
        /// </summary>
        public Brush PlayheadActiveBrush
        {
            get
            {
                return playheadActiveBrush;
            }
            set
            {
                playheadActiveBrush = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayheadActivePen property
        /// </summary>
        public Pen PlayheadActivePen
        {
            get
            {
                return playheadActivePen;
            }
            set
            {
                playheadActivePen = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayheadPassiveBrush property
        /// </summary>
        public Brush PlayheadPassiveBrush
        {
            get
            {
                return playheadPassiveBrush;
            }
            set
            {
                playheadPassiveBrush = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's PlayheadPassivePen property
        /// </summary>
        public Pen PlayheadPassivePen
        {
            get
            {
                return playheadPassivePen;
            }
            set
            {
                playheadPassivePen = value;

                VisualizeCurrentState();
            }
        }
        /// <summary>
        /// Definition for the SourceTemporalControlVisualHost user control's MonitorState property
        /// </summary>
        public MonitorState MonitorState
        {
            get
            {
                return monitorState;
            }
            set
            {
                monitorState = value;

                VisualizeCurrentState();
            }
        }

        #endregion

        #region FrameworkElement overrides

        // Override VisualChildrenCount property
        protected override int VisualChildrenCount
        {
            // The drawn primitives are plain DrawingVisuals kept in visualChildren. The index
            // lists below map child positions to the widgets, for hit testing.
            get { return visualChildren.Count; }
        }
        // Override GetVisualChildren function
        protected override Visual GetVisualChild(int index)
        {
            // Check index range
            if (index < 0 || index >= visualChildren.Count)
            {
                // WPF calls this only with indices below VisualChildrenCount. The count can still
                // shrink while a redraw clears the collection, hence the check.
                throw new ArgumentOutOfRangeException();
            }

            // Return child at requested index
            return visualChildren[index];
        }

        #endregion

        #region private member variables

        // Visual children collection
        private VisualCollection visualChildren;
        // Indices of child objects corresponding to visualization selection bar
        private ArrayList visualChildrenSelectionBarIndices = new ArrayList();
        // Indices of child objects corresponding to source coverage bounds bar
        private ArrayList visualChildrenSourceCoverageBoundsBarIndices = new ArrayList();
        // Indices of child objects corresponding to in point grab widget
        private ArrayList visualChildrenInPointIndices = new ArrayList();
        // Indices of child objects corresponding to out point grab widget
        private ArrayList visualChildrenOutPointIndices = new ArrayList();
        // Indices of child objects corresponding to template transpose terminal bar 
        private ArrayList visualChildrenTransposeTerminalBarIndices = new ArrayList();
        // Indices of child objects corresponding to playhead widget
        private ArrayList visualChildrenPlayheadIndices = new ArrayList();
        // Last mouse down date time
        private DateTime lastMouseDownDateTime = DateTime.Now;
        // Denormalization size
        private Size denormalizationSize;
        // Normalized points
        private double pointInNormed;
        private double pointOutNormed;
        private double playheadNormed;
        private double sourceCoverageLowerBoundNormed;
        private double sourceCoverageUpperBoundNormed;
        private bool isEditingTemplateLockedPlayList;
        private TemplateRestriction templateRestriction;
        private bool isEditingEntryWithTrivialSpeedRamp = true;
        private bool playbackBeginsInForwardDirection = true;
        // Visual dimensions
        private double barHeight;
        private double grabWidgetWidth;
        private double grabWidgetHeight;
        private double grabWidgetDanglerWidth;
        // Visual appearance settings
        private Brush backgroundBarBrush;
        private Pen backgroundBarPen;
        private Brush backgroundBarBrushNonFocused;
        private Pen backgroundBarPenNonFocused;
        private Brush selectionBarBrush;
        private Pen selectionBarPen;
        private Brush selectionBarBrushNonFocused;
        private Pen selectionBarPenNonFocused;
        private Brush grabWidgetBrush;
        private Pen grabWidgetPen;
        private Brush grabWidgetBrushNonFocused;
        private Pen grabWidgetPenNonFocused;
        private Brush playheadActiveBrush;
        private Pen playheadActivePen;
        private Brush playheadPassiveBrush;
        private Pen playheadPassivePen;
        // Misc states
        private SourceTemporalControl.Type type;
        private SourceTemporalControl.PlayheadStateType playheadState;
        private MonitorState monitorState;
        private Point previousMouseLocation;
        private SelectableObjectType selectedObject;
        private VisualizationStateType visualizationState;
        private PlayListType templateLockedPlayListType;
        private bool templateEntryOptionalReplaceIgnoresSpeedRamp = false;
        // Delegate members
        private TerminalPointChangedDelegate pointInChanged;
        private TerminalPointChangedDelegate pointOutChanged;
        private TerminalPointChangedDelegate transposeChanged;
        private TerminalPointChangedDelegate templateLockedTransposeChanged;
        private PlayHeadPositionChangedDelegate playheadChanged;
        private SyncDelegate sync;
        private SourceTemporalControl.UpdateMonitorStateDelegate updateMonitorState;
        // Visualization thread
        private System.Threading.Thread visualizationThread;
        private bool visualizationThreadRunning;
        private System.Threading.AutoResetEvent visualizationThreadAutoResetEvent;
        // Mouse state
        private MouseButtonState leftMouseButtonState;

        #endregion

        #region mouse events

        /// <summary>
        /// Definition for the mouse left button down event handler of the class
        /// </summary>
        private void SourceTemporalControlVisualHost_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handle mouse down
            leftMouseButtonState = MouseButtonState.Pressed;
            // The selection is reset before the hit test, so a click on empty strip or on the
            // background bar leaves no object selected and a later move does nothing apart from
            // calling sync.
            selectedObject = SelectableObjectType.None;
	        // Capture keeps MouseMove and MouseLeftButtonUp coming while the pointer leaves the
	        // strip, which the drag clamping at X below 0 or above Width depends on.
	        this.CaptureMouse();
            // Positions are taken relative to the sender, which is this element, so X lines up
            // with the drawn coordinates from 0 to denormalizationSize.Width.
            previousMouseLocation = e.GetPosition((UIElement)sender);

            // First allow hit test visitor callback to check if it needs to override whether editable object allow editing and invoke corresponding relevant monitor state changed callbacks
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(SourceTemporalControlVisualHost_HitTestResultCallback), new PointHitTestParameters(previousMouseLocation));

            // Enable template locked play list mode in which editing is restricted, but clipboards etc must still work for the source currently corresponding to the play list
            if (isEditingTemplateLockedPlayList)
            {
                // With ReplacementOptional, or with no restriction, the hit test choice stands.
                // Any other restriction keeps only a playhead hit and drops every other selection.
                switch (templateRestriction)
                {
                    case TemplateRestriction.None:
                    case TemplateRestriction.ReplacementOptional:
                        break;
                    default:
                        // Restrict editing to the play head only. Clipboards must work exactly regardless of context mode.
                        if (selectedObject != SelectableObjectType.Playhead)
                        {
                            selectedObject = SelectableObjectType.None;
                        }
                        break;
                }
            }

            // Record current date time as the last mouse down date time
            lastMouseDownDateTime = DateTime.Now;

            // The redraw requested here runs on another thread, so the index lists seen by the
            // next hit test belong to whichever redraw has finished by then.
            VisualizeCurrentState();
        }
        /// <summary>
        /// Definition for the mouse left button up event handler of the class
        /// </summary>
        private void SourceTemporalControlVisualHost_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handle mouse up
            this.ReleaseMouseCapture();

            // Check if delta-t from mouse down is under set threshold to enable single click to reposition play head functionality
            DateTime currentDateTime = DateTime.Now;
            TimeSpan sinceMouseDown = currentDateTime - lastMouseDownDateTime;
            double maxSecondsSinceMouseDownForPlayheadReposition = 0.25;
            Point currentMousePosition = e.GetPosition((UIElement)sender);
            // A press and release within 0.25 s counts as a click that jumps the playhead to the
            // pointer, whatever was selected, even after a short drag. For example, a release at X
            // 150 on a 600 wide strip offers 0.25.
            if (sinceMouseDown.TotalSeconds < maxSecondsSinceMouseDownForPlayheadReposition)
            {
                // Reposition play head corresponding to the mouse location
                double currentMouseLocationNormed = currentMousePosition.X / denormalizationSize.Width;
                if (currentMouseLocationNormed < 0.0)
                {
                    currentMouseLocationNormed = 0.0;
                }
                else if (currentMouseLocationNormed > 1.0)
                {
                    currentMouseLocationNormed = 1.0;
                }

                // Call playhead position changed delegate first, since it might affect terminal point positions when snapping, followed by terminal point position since it might affect
                // playhead position when trim
                bool shouldUpdatePlayheadLocation;
                // The position is offered with refresh true, and it is stored only when the client
                // returns true; a missing handler means no move.
                shouldUpdatePlayheadLocation = (playheadChanged != null && playheadChanged(currentMouseLocationNormed, true));
                if (shouldUpdatePlayheadLocation == true)
                {
                    playheadNormed = currentMouseLocationNormed;
                }

                // sync runs even when the playhead was rejected, so the client can bring its own
                // state back in line.
                if (sync != null)
                {
                    sync();
                }
            }
            
            leftMouseButtonState = MouseButtonState.Released;
            // Clearing the selection ends the drag, so later moves without a new press return
            // early because of the released button state.
            selectedObject = SelectableObjectType.None;

            VisualizeCurrentState();
        }
        /// <summary>
        /// Definition for the mouse move event handler of the class
        /// </summary>
        private void SourceTemporalControlVisualHost_MouseMove(object sender, MouseEventArgs e)
        {
            // Check if mouse button is pressed
            if (leftMouseButtonState == MouseButtonState.Released)
            {
                // This early return relies on the stored state, not on e.LeftButton, so a release
                // that happens outside the window still counts as held until the next button up
                // arrives here.
                return; // Do nothing if mouse button is not pressed
            }

            // Determine the amount of horizontal displacement in the mouse location normalized to the actors denormalization size
            Point currentMouseLocation = e.GetPosition((UIElement)sender);
            // This is the displacement since the last accepted anchor as a fraction of the width.
            // For example, a 30 px move on a 600 px strip gives 0.05.
            double currentPrevDisplacementNormed = CFMediaPlayerNormalizationManaged.Normalize(currentMouseLocation.X - previousMouseLocation.X, denormalizationSize.Width);

            // Initialize potential new values of points, and appropriate invokation of state change notifications
            double pointInNormedNew = pointInNormed;
            double pointOutNormedNew = pointOutNormed;
            double playheadNormedNew = playheadNormed;
            // Despite its name, this flag is false when clamping to an edge happened. It is passed
            // as the delegates' refresh argument, so hitting an edge asks the client not to
            // refresh.
            bool captureReachedBoundaryForAbsoluteCurrentMouseLocation = true;  // Capture whether in the end a boundary normed was imposed by clipping
            // When refresh is false the anchor is not advanced, so once the pointer comes back in,
            // the displacement is measured from the last point that was inside the strip.
            bool refresh = true;

            // Perform action corresponding to selection
            switch (selectedObject)
            {
                case SelectableObjectType.In:
                    {
                        // Clip pointInNormedNew when past width
                        if (currentMouseLocation.X < 0.0)
                        {
                            // Beyond the left edge the in point snaps to 0 instead of moving by
                            // the displacement, so a fast drag out of the strip still reaches the
                            // edge.
                            pointInNormedNew = 0.0;
                            captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                            refresh = false;
                        }
                        else if (currentMouseLocation.X > denormalizationSize.Width)
                        {
                            pointInNormedNew = 1.0;
                            captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                            refresh = false;
                        }
                        else
                        {
                            // Inside the strip the move is relative to the current stored value,
                            // not to where the pointer is. A rejected move still advances the
                            // anchor, so that distance is lost and the widget falls behind the
                            // pointer.
                            pointInNormedNew += currentPrevDisplacementNormed;

                            // Clip new in point normed value within range
                            if (pointInNormedNew < 0.0)
                            {
                                pointInNormedNew = 0.0;
                            }
                            else if (pointInNormedNew > 1.0)
                            {
                                pointInNormedNew = 1.0;
                            }
                        }

                        // Update previousMouseLocationif we havent reached a boundary
                        if (refresh == true)
                        {
                            previousMouseLocation = currentMouseLocation;
                        }

                        // Invoke corresponding state change notifications to application
                        bool newPointAccepted = false;
                        if (pointInChanged != null)
                        {
                            // Nothing is applied here unless the client accepts. The in point may
                            // pass the out point, since no ordering check is made.
                            newPointAccepted = pointInChanged(pointInNormedNew, true, captureReachedBoundaryForAbsoluteCurrentMouseLocation);
                        }

                        // Decode client response to accepted/rejected new point
                        if (newPointAccepted == true)
                        {
                            pointInNormed = pointInNormedNew;
                        }                        
                    }
                    break;
                case SelectableObjectType.Out:
                // A Duration drag behaves the same as an out point drag and reports through
                // pointOutChanged.
                case SelectableObjectType.Duration:
                    {
                        // Clip pointOutNormedNew when past bounds
                        if (currentMouseLocation.X < 0.0)
                        {
                            pointOutNormedNew = 0.0;
                            captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                            refresh = false;
                        }
                        else if (currentMouseLocation.X > denormalizationSize.Width)
                        {
                            pointOutNormedNew = 1.0;
                            captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                            refresh = false;
                        }
                        else
                        {
                            pointOutNormedNew += currentPrevDisplacementNormed;
                            if (pointOutNormedNew < 0.0)
                            {
                                pointOutNormedNew = 0.0;
                            }
                            else if (pointOutNormedNew > 1.0)
                            {
                                pointOutNormedNew = 1.0;
                            }
                        }

                        // Update previousMouseLocationif we havent reached a boundary
                        if (refresh == true)
                        {
                            previousMouseLocation = currentMouseLocation;
                        }

                        // Invoke corresponding state change notifications to application
                        bool newPointAccepted = false;
                        if (pointOutChanged != null)
                        {
                            newPointAccepted = pointOutChanged(pointOutNormedNew, true, captureReachedBoundaryForAbsoluteCurrentMouseLocation);
                        }

                        // Decode client response to accepted/rejected new point
                        if (newPointAccepted == true)
                        {
                            pointOutNormed = pointOutNormedNew;
                        }                        
                    }
                    break;
                case SelectableObjectType.SelectionBar:
                    // The selection bar moves the whole range only in Trim mode; in any other mode
                    // nothing moves, but the redraw and sync below still run.
                    if (type == SourceTemporalControl.Type.Trim)
                    {
                        // Okay, we want to reject the request to move the pointInNormedNew and pointOutNormedNew not only if they are outside bounds but also if a unit step in either direction would carry them past 1.0
                        // This allows the transpose bar to maintain the trim duration throughout its motion. The trim duration becomes uniformly maintained to both ends.
                        if (pointInNormedNew + currentPrevDisplacementNormed < 0.0 || pointOutNormedNew + currentPrevDisplacementNormed < 0.0)
                        {
                            pointOutNormedNew -= pointInNormedNew;
                            pointInNormedNew = 0.0;

                            captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                            refresh = false;
                        }
                        else if (pointInNormedNew + currentPrevDisplacementNormed > 1.0 || pointOutNormedNew + currentPrevDisplacementNormed > 1.0)
                        {
                            pointInNormedNew = 1.0 - (pointOutNormedNew - pointInNormedNew);
                            pointOutNormedNew = 1.0;

                            captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                            refresh = false;
                        }
                        else
                        {
                            pointInNormedNew += currentPrevDisplacementNormed;
                            pointOutNormedNew += currentPrevDisplacementNormed;
                        }

                        // Update previousMouseLocationif we havent reached a boundary
                        if (refresh == true)
                        {
                            previousMouseLocation = currentMouseLocation;
                        }

                        // Invoke corresponding state change notifications to application
                        bool newPointAccepted = false;
                        if (transposeChanged != null)
                        {
                            // Only the new in point is passed; the client is expected to derive
                            // the out point from the unchanged length.
                            newPointAccepted = transposeChanged(pointInNormedNew, true, captureReachedBoundaryForAbsoluteCurrentMouseLocation);
                        }

                        // Decode client response to accepted/rejected new point
                        if (newPointAccepted == true)
                        {
                            // Maintain trim duration
                            pointInNormed = pointInNormedNew;
                            pointOutNormed = pointOutNormedNew;
                        }
                    }
                    break;
                case SelectableObjectType.TemplateTransposeBar:
                case SelectableObjectType.TemplatePlaybackLiveAreaBar:
                    // This case only applies with template locking and a restriction. The mouse
                    // down handler removes this selection for any restriction other than
                    // ReplacementOptional, so in practice it is reached only with
                    // ReplacementOptional.
                    if (type == SourceTemporalControl.Type.Trim && isEditingTemplateLockedPlayList == true && templateRestriction != TemplateRestriction.None)
                    {
                        // Important note: In this case since we are editing part of a locked template, we must update the values of pointInNormed and pointOutNormed ourselves. This case is not handled as in other cases
                        //                 where the delegate will internally manipulate the values of pointInNormed and pointOutNormed as necessary and call us back to refresh the monitor keeping
                        //                 track of the play head position in the monitor also.

                        // Can only transpose for NLE document with video asset segments corresponding to source editing storyboards. Clip pointInNormedNew and pointOutNormedNew when past bounds
                        if (templateLockedPlayListType == PlayListType.AssetEditingStoryboardSourceVideo)
                        {
                            // Dragging the live area bar is allowed only with a trivial speed
                            // ramp. The transpose bar itself has no such limit.
                            if ((selectedObject != SelectableObjectType.TemplatePlaybackLiveAreaBar) || isEditingEntryWithTrivialSpeedRamp == true)
                            {
                                // The displacement is clamped so the range stays inside 0..1. For
                                // example, with the in point at 0.1, a step of -0.3 becomes -0.1.
                                if (currentPrevDisplacementNormed < -pointInNormed)
                                {
                                    currentPrevDisplacementNormed = -pointInNormed;
                                    captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                                }
                                else if (currentPrevDisplacementNormed + pointOutNormed > 1.0)
                                {
                                    currentPrevDisplacementNormed = 1.0 - pointOutNormed;
                                    captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                                }
                                else
                                {
                                    // The anchor advances only when no clamping happened, so
                                    // overshoot past an edge has to be won back before the range
                                    // moves in the other direction again.
                                    previousMouseLocation = currentMouseLocation;
                                }

                                // Invoke corresponding state change notifications to application
                                bool newPointAccepted = false;
                                if (templateLockedTransposeChanged != null)
                                {
                                    // Here the delegate receives the displacement and not an
                                    // absolute point, and after acceptance this control shifts the
                                    // in and out points itself.
                                    newPointAccepted = templateLockedTransposeChanged(currentPrevDisplacementNormed, true, captureReachedBoundaryForAbsoluteCurrentMouseLocation);
                                }

                                // Decode client response to accepted/rejected new point
                                if (newPointAccepted == true)
                                {
                                    // Maintain trim duration
                                    pointInNormed += currentPrevDisplacementNormed;
                                    pointOutNormed += currentPrevDisplacementNormed;
                                }
                            }
                        }
                    }
                    break;
                case SelectableObjectType.Playhead:
                    // Clip playheadNormedNew when past width
                    if (currentMouseLocation.X < 0.0)
                    {
                        playheadNormedNew = 0.0;
                        captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                        refresh = false;
                    }
                    else if (currentMouseLocation.X > denormalizationSize.Width)
                    {
                        playheadNormedNew = 1.0;
                        captureReachedBoundaryForAbsoluteCurrentMouseLocation = false;
                        refresh = false;
                    }
                    else
                    {
                        playheadNormedNew += currentPrevDisplacementNormed;

                        // Clip new playhead normed value within 0.0 and 1.0
                        if (playheadNormedNew < 0.0)
                        {
                            playheadNormedNew = 0.0;
                        }
                        else if (playheadNormedNew > 1.0)
                        {
                            playheadNormedNew = 1.0;
                        }
                    }

                    // Update previousMouseLocationif we havent reached a boundary
                    if (refresh == true)
                    {
                        previousMouseLocation = currentMouseLocation;
                    }

                    // Invoke corresponding state change notifications to application
                    bool newPlayheadPositionAccepted = false;
                    if (playheadChanged != null)
                    {
                        // The playhead delegate takes only the value and the edge flag. There is
                        // no update playhead argument here, unlike the terminal point delegates.
                        newPlayheadPositionAccepted = playheadChanged(playheadNormedNew, captureReachedBoundaryForAbsoluteCurrentMouseLocation);
                    }

                    // Decode client response to accepted/rejected new point
                    if (newPlayheadPositionAccepted == true)
                    {
                        // The playhead state is not recomputed on a drag, so a playhead dragged
                        // out of the trim range keeps its current look.
                        playheadNormed = playheadNormedNew;
                    }
                    break;
            }

            VisualizeCurrentState();

            // sync runs after every move with the button held, even when nothing was selected or
            // every change was rejected.
            if (sync != null)
            {
                sync();
            }
        }

        #endregion

        #region visualization

        /// <summary>
        /// Definition for the function performd on state change to visualize the almost current state of the control. The visualization at any given point is a little delayed due to the use of a dispatcher delegate
        /// </summary>
        public void VisualizeCurrentState()
        {
            // This only signals the drawing thread and returns at once. After
            // PrepareForAppTermination the signal goes unanswered, so no more redraws happen.
            if (visualizationThreadAutoResetEvent != null)
            {
                visualizationThreadAutoResetEvent.Set();
            }
        }
        /// <summary>
        /// Definition for the function performd on state change to visualize the almost current state of the control. The visualization at any given point is a little delayed due to the use of a dispatcher delegate
        /// </summary>
        public void VisualizationThreadProc()
        {
            // The WaitOne blocks until a Set call. A termination request is noticed only once the
            // wait wakes up, which is why the flag is checked again right after it.
            while (visualizationThreadRunning)
            {
                visualizationThreadAutoResetEvent.WaitOne();
                if (visualizationThreadRunning == false)
                {
                    return;
                }

                // Any exception in a redraw is swallowed so the thread keeps serving later
                // requests. A redraw that fails part way can leave the control with only some of
                // its visuals.
                try
                {
                    // This thread never owns the element's dispatcher, so in practice the rebuild
                    // always takes the Invoke path below. The two copies need to be kept
                    // identical.
                    if (this.Dispatcher.CheckAccess() == true)
                    {
                        // Clear out current visuals
                        visualChildren.Clear();
                        visualChildrenInPointIndices.Clear();
                        visualChildrenOutPointIndices.Clear();
                        visualChildrenTransposeTerminalBarIndices.Clear();
                        visualChildrenSelectionBarIndices.Clear();
                        visualChildrenSourceCoverageBoundsBarIndices.Clear();
                        visualChildrenPlayheadIndices.Clear();

                        // First check if visual dimensions have been appropriately set, since otherwise we have no meaningful visualization achievable
                        if (barHeight <= 0.0 || grabWidgetWidth <= 0.0 || grabWidgetHeight <= 0.0 || grabWidgetDanglerWidth <= 0.0)
                        {
                            // This return leaves the thread loop and stops all future redraws,
                            // unlike the return inside the Invoke delegate, which only ends one
                            // redraw.
                            return;
                        }

                        // Create background bar
                        CreateDrawingVisualsBackgroundBar();

                        // Create content dependent on active visualization state
                        switch (visualizationState)
                        {
                            // Passive state draws only the background, and with no widgets present
                            // the hit test can select nothing.
                            case VisualizationStateType.Active:
                                // Create visuals corresponding to selection bar and the extremal point grab widgets
                                if (isEditingTemplateLockedPlayList == true && templateRestriction != TemplateRestriction.None)
                                {
                                    // When a template restricts editing, the in and out grab
                                    // widgets are never drawn, so they cannot be hit.
                                    CreateDrawingVisualsSelectionBar();
                                    // The outer check already rules out TemplateRestriction.None,
                                    // so the transpose bar is drawn only under
                                    // ReplacementOptional.
                                    if (templateLockedPlayListType == PlayListType.AssetEditingStoryboardSourceVideo && (templateRestriction == TemplateRestriction.None || templateRestriction == TemplateRestriction.ReplacementOptional))
                                    {
                                        CreateDrawingVisualsTemplateTransposeBar();
                                    }
                                }
                                else
                                {
                                    CreateDrawingVisualsSelectionBar();
                                    CreateDrawingVisualsTerminalPointGrabWidgets();
                                }

                                // Create visuals corresponding to the playhead
                                CreateDrawingVisualsPlayhead();
                                break;
                            case VisualizationStateType.Passive:
                                break;
                        }
                    }
                    else
                    {
                        // Invoke blocks this thread until the UI thread has rebuilt the visuals,
                        // so redraws never overlap. A redraw request that comes in meanwhile stays
                        // signalled and causes one more pass.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate()
                            {
                                // Clear out current visuals
                                visualChildren.Clear();
                                visualChildrenInPointIndices.Clear();
                                visualChildrenOutPointIndices.Clear();
                                visualChildrenTransposeTerminalBarIndices.Clear();
                                visualChildrenSelectionBarIndices.Clear();
                                visualChildrenSourceCoverageBoundsBarIndices.Clear();
                                visualChildrenPlayheadIndices.Clear();

                                // First check if visual dimensions have been appropriately set, since otherwise we have no meaningful visualization achievable
                                if (barHeight == 0.0 || grabWidgetWidth == 0.0 || grabWidgetHeight == 0.0 || grabWidgetDanglerWidth == 0.0)
                                {
                                    return;
                                }

                                // Create background bar
                                CreateDrawingVisualsBackgroundBar();

                                // Create content dependent on active visualization state
                                switch (visualizationState)
                                {
                                    case VisualizationStateType.Active:
                                        // Create visuals corresponding to selection bar and the extremal point grab widgets
                                        if (isEditingTemplateLockedPlayList == true && templateRestriction != TemplateRestriction.None)
                                        {
                                            CreateDrawingVisualsSelectionBar();
                                            if (templateLockedPlayListType == PlayListType.AssetEditingStoryboardSourceVideo && (templateRestriction == TemplateRestriction.None || templateRestriction == TemplateRestriction.ReplacementOptional))
                                            {
                                                CreateDrawingVisualsTemplateTransposeBar();
                                            }
                                        }
                                        else
                                        {
                                            CreateDrawingVisualsSelectionBar();
                                            CreateDrawingVisualsTerminalPointGrabWidgets();
                                        }

                                        // Create visuals corresponding to the playhead
                                        CreateDrawingVisualsPlayhead();
                                        break;
                                    case VisualizationStateType.Passive:
                                        break;
                                }
                            }
                        ));
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Definition for the create drawing visuals background bar function of the class
        /// </summary>
        private void CreateDrawingVisualsBackgroundBar()
        {
            // Check monitor state
            DrawingVisual visual = null;
            // Only the Source and SourceBin monitor states use the focused appearance; every other
            // state, the default included, uses the non-focused brush and pen.
            switch (monitorState)
            {
                case MonitorState.Source:
                case MonitorState.SourceBin:
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(0.0, 0.0), new Point(denormalizationSize.Width, barHeight)), backgroundBarBrush, backgroundBarPen);
                    if (visual != null)
                    {
                        visualChildren.Add(visual);
                    }
                    break;
                default:
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(0.0, 0.0), new Point(denormalizationSize.Width, barHeight)), backgroundBarBrushNonFocused, backgroundBarPenNonFocused);
                    if (visual != null)
                    {
                        visualChildren.Add(visual);
                    }
                    break;
            }
        }
        /// <summary>
        /// Definition for the create drawing visuals selection bar function of the class
        /// </summary>
        private void CreateDrawingVisualsSelectionBar()
        {
            // Check monitor state
            DrawingVisual visual = null;
            switch (monitorState)
            {
                case MonitorState.Source:
                case MonitorState.SourceBin:
                    // The bar spans from the in point to the out point. For example, on a 600 wide
                    // strip with in 0.2 and out 0.5 it covers x 180 wide starting at 120. An out
                    // point below the in point gives a negative width.
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointInNormed * denormalizationSize.Width, 0.0), new Size((pointOutNormed - pointInNormed) * denormalizationSize.Width, barHeight)), selectionBarBrush, selectionBarPen);
                    if (visual != null)
                    {
                        visualChildren.Add(visual);
                        // IndexOf is called right after Add, so it gives the position the new
                        // visual was just given. The hit test later matches visuals against these
                        // positions.
                        visualChildrenSelectionBarIndices.Add(visualChildren.IndexOf(visual));
                    }
                    break;
                default:
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointInNormed * denormalizationSize.Width, 0.0), new Size((pointOutNormed - pointInNormed) * denormalizationSize.Width, barHeight)), selectionBarBrushNonFocused, selectionBarPenNonFocused);
                    if (visual != null)
                    {
                        visualChildren.Add(visual);
                        visualChildrenSelectionBarIndices.Add(visualChildren.IndexOf(visual));
                    }
                    break;
            }
        }
        /// <summary>
        /// Definition for the create drawing visuals terminal point grab widgets function of the class
        /// </summary>
        private void CreateDrawingVisualsTerminalPointGrabWidgets()
        {
            // Check monitor state
            DrawingVisual visual = null;
            switch (monitorState)
            {
                case MonitorState.Source:
                case MonitorState.SourceBin:
                    // Create out point grab widget
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointOutNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrush, grabWidgetPen);
                    // Unlike the bars, this adds the result without a null check.
                    visualChildren.Add(visual);
                    visualChildrenOutPointIndices.Add(visualChildren.IndexOf(visual));
                    // The tab sits under the bar, starting at y barHeight and grabWidgetHeight
                    // tall. For example, with a width of 10 and the point at x 300, it spans 295
                    // to 305.
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointOutNormed * denormalizationSize.Width - 0.5 * grabWidgetWidth, barHeight), new Size(grabWidgetWidth, grabWidgetHeight)), grabWidgetBrush, grabWidgetPen);
                    visualChildren.Add(visual);
                    visualChildrenOutPointIndices.Add(visualChildren.IndexOf(visual));
                    // Create in point grab widget only for trim mode. In duration mode, out point is only non-source coverage related visual
                    if (type == SourceTemporalControl.Type.Trim)
                    {
                        visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointInNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrush, grabWidgetPen);
                        visualChildren.Add(visual);
                        visualChildrenInPointIndices.Add(visualChildren.IndexOf(visual));
                        visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointInNormed * denormalizationSize.Width - 0.5 * grabWidgetWidth, barHeight), new Size(grabWidgetWidth, grabWidgetHeight)), grabWidgetBrush, grabWidgetPen);
                        visualChildren.Add(visual);
                        visualChildrenInPointIndices.Add(visualChildren.IndexOf(visual));
                    }
                    break;
                default:
                    // Create out point grab widget
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointOutNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                    visualChildren.Add(visual);
                    visualChildrenOutPointIndices.Add(visualChildren.IndexOf(visual));
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointOutNormed * denormalizationSize.Width - 0.5 * grabWidgetWidth, barHeight), new Size(grabWidgetWidth, grabWidgetHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                    visualChildren.Add(visual);
                    visualChildrenOutPointIndices.Add(visualChildren.IndexOf(visual));
                    // Create in point grab widget only for trim mode. In duration mode, out point is only non-source coverage related visual
                    if (type == SourceTemporalControl.Type.Trim)
                    {
                        visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointInNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                        visualChildren.Add(visual);
                        visualChildrenInPointIndices.Add(visualChildren.IndexOf(visual));
                        visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(pointInNormed * denormalizationSize.Width - 0.5 * grabWidgetWidth, barHeight), new Size(grabWidgetWidth, grabWidgetHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                        visualChildren.Add(visual);
                        visualChildrenInPointIndices.Add(visualChildren.IndexOf(visual));
                    }
                    break;
            }
        }
        /// <summary>
        /// Definition for the create drawing visuals template transpose bar function of the class
        /// </summary>
        private void CreateDrawingVisualsTemplateTransposeBar()
        {
            // Check monitor state
            DrawingVisual visual = null;

            // Compute whether the locations of terminal points needs to be inverted, which affects their start positions and ensures that they are actually always first as the start positions
            // is always closer to the zero axis than the end position on timeline
            double displayedPointInNormed = sourceCoverageLowerBoundNormed;
            double displayedPointOutNormed = sourceCoverageUpperBoundNormed;

            if (isEditingTemplateLockedPlayList == true && templateRestriction != TemplateRestriction.None && templateLockedPlayListType == PlayListType.AssetEditingStoryboardSourceVideo)
            {
                // if playbackBeginsInForwardDirection==false ->  source coverage data has to be inverted
                if (playbackBeginsInForwardDirection == false && isEditingEntryWithTrivialSpeedRamp == false && templateEntryOptionalReplaceIgnoresSpeedRamp == false)
                {
                    double displayedPointInNormedTemp = displayedPointInNormed;
                    displayedPointInNormed = 1.0 - displayedPointOutNormed;
                    displayedPointOutNormed = 1.0 - displayedPointInNormedTemp;
                }
            }

            switch (monitorState)
            {
                case MonitorState.Source:
                case MonitorState.SourceBin:
                    // Create transpose bar with grab widget out stub exactly like the timeline out point
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(displayedPointInNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrush, grabWidgetPen);
                    visualChildren.Add(visual);
                    // Nothing ever adds to the source coverage bounds list, so the live area bar
                    // selection can never be reached through the hit test.
                    visualChildrenTransposeTerminalBarIndices.Add(visualChildren.IndexOf(visual));
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(displayedPointOutNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrush, grabWidgetPen);
                    visualChildren.Add(visual);
                    visualChildrenTransposeTerminalBarIndices.Add(visualChildren.IndexOf(visual));
                    // The lower tab spans both coverage ends plus half a tab width on each side,
                    // so it can be grabbed anywhere along the range.
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(displayedPointInNormed * denormalizationSize.Width - 0.5 * grabWidgetWidth, barHeight), new Point(displayedPointOutNormed * denormalizationSize.Width + 0.5 * grabWidgetWidth, barHeight + grabWidgetHeight)), grabWidgetBrush, grabWidgetPen);
                    visualChildren.Add(visual);
                    visualChildrenTransposeTerminalBarIndices.Add(visualChildren.IndexOf(visual));
                    break;
                default:
                    // Create transpose bar with grab widget out stub exactly like the timeline out point
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(displayedPointInNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                    visualChildren.Add(visual);
                    visualChildrenTransposeTerminalBarIndices.Add(visualChildren.IndexOf(visual));
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(displayedPointOutNormed * denormalizationSize.Width - 0.5 * grabWidgetDanglerWidth, 0.0), new Size(grabWidgetDanglerWidth, barHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                    visualChildren.Add(visual);
                    visualChildrenTransposeTerminalBarIndices.Add(visualChildren.IndexOf(visual));
                    visual = DrawingVisualHelper.CreateDrawingVisual.Rect(new Rect(new Point(displayedPointInNormed * denormalizationSize.Width - 0.5 * grabWidgetWidth, barHeight), new Point(displayedPointOutNormed * denormalizationSize.Width + 0.5 * grabWidgetWidth, barHeight + grabWidgetHeight)), grabWidgetBrushNonFocused, grabWidgetPenNonFocused);
                    visualChildren.Add(visual);
                    visualChildrenTransposeTerminalBarIndices.Add(visualChildren.IndexOf(visual));
                    break;
            }
        }
        /// <summary>
        /// Definition for the create drawing visuals playhead function of the class
        /// </summary>
        private void CreateDrawingVisualsPlayhead()
        {
            // Setup parameters corresponding to the playhead state
            Brush brushCurrent = null;
            Pen penCurrent = null;
            switch (playheadState)
            {
                case SourceTemporalControl.PlayheadStateType.Active:
                    brushCurrent = playheadActiveBrush;
                    penCurrent = playheadActivePen;
                    break;
                case SourceTemporalControl.PlayheadStateType.Passive:
                    brushCurrent = playheadPassiveBrush;
                    penCurrent = playheadPassivePen;
                    break;
                // Any other playhead state draws no playhead, which also makes the playhead
                // impossible to hit.
                default:
                    return;
            }

            // Create playhead visual
            DrawingVisual visual = DrawingVisualHelper.CreateDrawingVisual.Polygon(new Point(playheadNormed * denormalizationSize.Width, -(0.5 * barHeight)), new Point(playheadNormed * denormalizationSize.Width + 0.5 * barHeight + 0.5 * barHeight, 0.5 * barHeight), new Point(playheadNormed * denormalizationSize.Width, barHeight + 0.5 * barHeight), new Point(playheadNormed * denormalizationSize.Width - 0.5 * barHeight - 0.5 * barHeight, 0.5 * barHeight), brushCurrent, penCurrent);
            visualChildren.Add(visual);
            // The playhead is added last, so it lies on top of every other visual and is hit first
            // wherever it overlaps them.
            visualChildrenPlayheadIndices.Add(visualChildren.IndexOf(visual));
        }
        /// <summary>
        /// Definition for the hit test result callback of the class
        /// </summary>
        /// <param name="result">Result of the hit test, from which to extract the object hit and its nature</param>
        /// <returns>Continue or stop hit test</returns>
        public HitTestResultBehavior SourceTemporalControlVisualHost_HitTestResultCallback(HitTestResult result)
        {
            // Check if the visual hit corresponds to a drawable
            if (result.VisualHit.GetType() == typeof(DrawingVisual))
            {
                // Override editing enabling if needed
                if (isEditingTemplateLockedPlayList && templateRestriction != TemplateRestriction.None)
                {
                    DrawingVisual visual = (DrawingVisual)result.VisualHit;

                    // Include the template transpose bar terminal points in the selection choices
                    if (visualChildrenTransposeTerminalBarIndices.Contains(visualChildren.IndexOf(visual)) == true)
                    {
                        switch (type)
                        {
                            case SourceTemporalControl.Type.Trim:
                                selectedObject = SelectableObjectType.TemplateTransposeBar;

                                // Update monitor state to source if invokation enabled. It can also later get determined that this choice must be overridden.
                                if (updateMonitorState != null)
                                {
                                    // Selecting a widget switches the monitor state to Source. The
                                    // mouse down handler may then clear the selection, but this
                                    // call has already been made.
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            default:
                                selectedObject = SelectableObjectType.None;
                                break;
                        }
                        return HitTestResultBehavior.Stop;
                    }
                    // Include the source coverage bounds bar in the selection choices
                    else if (visualChildrenSourceCoverageBoundsBarIndices.Contains(visualChildren.IndexOf(visual)) == true && isEditingEntryWithTrivialSpeedRamp == true)
                    {
                        switch (type)
                        {
                            case SourceTemporalControl.Type.Trim:
                                selectedObject = SelectableObjectType.TemplatePlaybackLiveAreaBar;

                                // Update monitor state to source if invokation enabled. It can also later get determined that this choice must be overridden.
                                if (updateMonitorState != null)
                                {
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            default:
                                selectedObject = SelectableObjectType.None;
                                break;
                        }
                        return HitTestResultBehavior.Stop;
                    }
                    // Include the playhead as a legally selectable object even in these template modes, so that the user has some visual cue to navigate the source clips current content within the template
                    else if (visualChildrenPlayheadIndices.Contains(visualChildren.IndexOf(visual)) == true)
                    {
                        selectedObject = SelectableObjectType.Playhead;

                        // Update monitor state to source if invokation enabled. It can also later get determined that this choice must be overridden.
                        if (updateMonitorState != null)
                        {
                            // The playhead stays selectable under every template restriction,
                            // which matches the mouse down filter keeping only playhead hits.
                            updateMonitorState(MonitorState.Source);
                        }
                        return HitTestResultBehavior.Stop;
                    }
                }
                // Select corresponding selectableObject, and invoke corresponding state change notification if invokation enabled. It can also later get determined that this choice must be overridden.
                else
                {
                    DrawingVisual visual = (DrawingVisual)result.VisualHit;
                    if (visualChildrenInPointIndices.Contains(visualChildren.IndexOf(visual)) == true)
                    {
                        // An in point hit outside Trim mode selects nothing but still stops the
                        // hit test.
                        switch (type)
                        {
                            case SourceTemporalControl.Type.Trim:
                                selectedObject = SelectableObjectType.In;
                                if (updateMonitorState != null)
                                {
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            default:
                                selectedObject = SelectableObjectType.None;
                                break;
                        }
                        return HitTestResultBehavior.Stop;
                    }
                    else if (visualChildrenOutPointIndices.Contains(visualChildren.IndexOf(visual)) == true)
                    {
                        switch (type)
                        {
                            case SourceTemporalControl.Type.Trim:
                                selectedObject = SelectableObjectType.Out;
                                if (updateMonitorState != null)
                                {
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            // In Duration mode both the out widget and the selection bar map to a
                            // Duration drag.
                            case SourceTemporalControl.Type.Duration:
                                // Action corresponding to out notion in duration mode is called duration
                                selectedObject = SelectableObjectType.Duration;
                                if (updateMonitorState != null)
                                {
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            default:
                                selectedObject = SelectableObjectType.None;
                                break;
                        }
                        return HitTestResultBehavior.Stop;
                    }
                    else if (visualChildrenSelectionBarIndices.Contains(visualChildren.IndexOf(visual)) == true)
                    {
                        switch (type)
                        {
                            case SourceTemporalControl.Type.Trim:
                                selectedObject = SelectableObjectType.SelectionBar;
                                if (updateMonitorState != null)
                                {
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            case SourceTemporalControl.Type.Duration:
                                // Action corresponding to selection bar notion in duration mode is called duration
                                selectedObject = SelectableObjectType.Duration;
                                if (updateMonitorState != null)
                                {
                                    updateMonitorState(MonitorState.Source);
                                }
                                break;
                            default:
                                selectedObject = SelectableObjectType.None;
                                break;
                        }
                        return HitTestResultBehavior.Stop;
                    }
                    else if (visualChildrenPlayheadIndices.Contains(visualChildren.IndexOf(visual)) == true)
                    {
                        selectedObject = SelectableObjectType.Playhead;
                        if (updateMonitorState != null)
                        {
                            updateMonitorState(MonitorState.Source);
                        }
                        return HitTestResultBehavior.Stop;
                    }
                }
            }

            // Refresh selection bar, in point grab widget arrays, and continue hit test
            visualChildrenSelectionBarIndices.Clear();
            visualChildrenInPointIndices.Clear();
            return HitTestResultBehavior.Continue;
        }

        #endregion
        #region enumerations and delegates

        /// <summary>
        /// Definition of the enumeration of the types of selectable object within UI of the class
        /// </summary>
        public enum SelectableObjectType
        {
            /// <summary>
            /// None means a drag is either ignored or only reports sync.
            /// </summary>
            None,

            In,
            Out,
            Duration,
            SelectionBar,

            /// <summary>
            /// The two template selections are reachable only while a template is locked and a
            /// restriction is set.
            /// </summary>
            TemplateTransposeBar,
            TemplatePlaybackLiveAreaBar,

            Playhead
        }
        /// <summary>
        /// Definition for the terminal points delegate of the class
        /// called in: SourceTemporalControlVisualHost_MouseMove
        /// </summary>
        /// <param name="normVal">normalized value of change corresponding to player or duration state</param>
        /// <param name="updatePlayHeadPosition">should updatePlayHeadPosition or clone the previous playheads position? will be always true in our mode except for some cases when the delegate action should should prevent refresh cascade</param>
        /// <param name="refresh">should refresh screen or not</param>
        /// <returns>boolean - should accept point or not</returns>
        public delegate bool TerminalPointChangedDelegate(double normVal, bool updatePlayHeadPosition, bool refresh);
        /// <summary>
        /// The playhead delegate returns true to accept the position. Its refresh argument is false
        /// when the value was clamped at an edge during a drag.
        /// </summary>
        public delegate bool PlayHeadPositionChangedDelegate(double normVal, bool refresh);
        public delegate void SyncDelegate();

        /// <summary>
        /// Definition of the enumeration of the types of visualization states of the class
        /// </summary>
        public enum VisualizationStateType
        {
            Active,
            Passive
        }
        #endregion
    }
}
