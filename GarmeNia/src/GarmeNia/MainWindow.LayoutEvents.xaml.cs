/*
 * Attaches the main window's handlers to the window and to its named XAML elements by hand, using
 * += on WPF routed and CLR events. ConnectLayoutEvents covers the window and the named controls of
 * each panel in one pass. The two smaller methods wire elements handed in by the caller, a header
 * grid and three context menu items, in the same way. The named fields are only assigned once the
 * window's XAML has been loaded, so these methods can only run after that. Each should run once,
 * because every += adds another subscription and a second call would make each handler run twice
 * per event. Many handlers are shared by several elements, so a change to one handler changes the
 * behaviour of every element wired to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Hooks every named element of the main window layout to its handler.
        private void ConnectLayoutEvents()
        {
            // Window
            this.Closing += Window_Closing;
            // Closing is raised first and carries a cancellable argument. Closed is raised
            // afterwards only if no Closing handler cancelled, and once it has fired the window
            // cannot be shown again.
            this.Closed += Window_Closed;
            // LocationChanged is raised as the window moves, repeatedly during a drag, so
            // Window_LocationChanged can run many times for one move.
            this.LocationChanged += Window_LocationChanged;
            // Activated and Deactivated come in pairs as the window becomes or stops being the
            // foreground window, for example when the user switches to another application and
            // back.
            this.Activated += Window_Activated;
            this.Deactivated += Window_Deactivated;
            // StateChanged reports a change of WindowState between Normal, Minimized and
            // Maximized. A plain resize does not raise it.
            this.StateChanged += Window_StateChanged;
            // GotFocus and LostFocus are bubbling routed events, so these handlers also run when
            // focus moves between elements inside the window, not only when the window itself
            // gains or loses focus. A child handler that marks the event handled keeps it from
            // reaching the window.
            this.GotFocus += Window_GotFocus;
            this.LostFocus += Window_LostFocus;
            // KeyDown bubbles up from the focused element, so the KeyDown handlers wired below on
            // the list boxes and the media slider run before this one. Keys that a child control
            // consumes, such as arrow keys in a list box or editing keys in a text box, are marked
            // handled there and never reach Window_KeyDown.
            this.KeyDown += Window_KeyDown;
            // Loaded is raised once the window has been laid out and is about to be rendered. Only
            // loads that happen after this subscription reach Window_Loaded.
            this.Loaded += Window_Loaded;
            // Initialized is raised once, when the window finishes initialisation. If that has
            // already happened by the time this line runs, the subscription stays in place but
            // Window_Initialized is not called for it.
            this.Initialized += Window_Initialized;

            // Header, menus and room buttons
            HelpButton.MouseEnter += HelpButton_MouseEnter;
            // MouseEnter and MouseLeave are raised on the button itself as the pointer crosses its
            // edge, once each per visit. The same Click-plus-hover trio recurs below on the step,
            // edit, browse, clear, delete and reset buttons.
            HelpButton.MouseLeave += HelpButton_MouseLeave;
            HelpButton.Click += HelpButton_Click;

            // Entering and leaving are watched on two different elements, MouseEnter on
            // MenuBackgroundRectangle and MouseLeave on MainMenu. Neither element gets the
            // opposite event, so leaving the rectangle without passing into the menu reaches no
            // handler here.
            MenuBackgroundRectangle.MouseEnter += MenuBackgroundRectangle_MouseEnter;
            MainMenu.MouseLeave += MainMenu_MouseLeave;

            // A template can be loaded from this menu item or from LoadTemplateButton near the end
            // of the method. The two use different handlers, LoadTemplateMenuItem_Click and
            // LoadTemplateButton_Click.
            LoadTemplateMenuItem.Click += LoadTemplateMenuItem_Click;
            // The movie export item goes to ExportMenuItem_Click, while the still image item below
            // has its own handler.
            ExportMovieMenuItem.Click += ExportMenuItem_Click;
            ExportStillImageMenuItem.Click += ExportStillImageMenuItem_Click;
            SelectAllMenuItem.Click += SelectAllMenuItem_Click;
            // The item named for the playlist calls the handler named for the storyboard. Look for
            // ClearStoryboardMenuItem_Click when tracing what this item does.
            ClearPlaylistMenuItem.Click += ClearStoryboardMenuItem_Click;
            PreferencesMenuItem.Click += PreferencesMenuItem_Click;
            LaunchWindowMenuItem.Click += LaunchWindowMenuItem_Click;
            LaunchImportTutorialMenuItem.Click += LaunchImportTutorialMenuItem_Click;
            LaunchEditTutorialMenuItem.Click += LaunchEditTutorialMenuItem_Click;
            UserManualMenuItem.Click += UserManualMenuItem_Click;

            // Each step button gets Click plus its own enter and leave handlers, which makes nine
            // subscriptions for the three buttons.
            Step1Button.Click += Step1Button_Click;
            Step1Button.MouseEnter += Step1Button_MouseEnter;
            Step1Button.MouseLeave += Step1Button_MouseLeave;
            Step2Button.Click += Step2Button_Click;
            Step2Button.MouseEnter += Step2Button_MouseEnter;
            Step2Button.MouseLeave += Step2Button_MouseLeave;
            Step3Button.Click += Step3Button_Click;
            Step3Button.MouseEnter += Step3Button_MouseEnter;
            Step3Button.MouseLeave += Step3Button_MouseLeave;

            // Player controls
            MuteButton.Click += MuteButton_Click;

            // The label and the value of each point share one handler, so a press on either the In
            // label or the In text reaches InText_MouseDown. MouseDown bubbles, so a press on an
            // element inside these also arrives here unless that element marks it handled.
            InLabel.MouseDown += InText_MouseDown;
            InText.MouseDown += InText_MouseDown;
            OutLabel.MouseDown += OutText_MouseDown;
            OutText.MouseDown += OutText_MouseDown;
            // SegmentDurationText also goes to OutText_MouseDown, so three elements reach that
            // handler. Inside it they can only be told apart through the sender argument.
            SegmentDurationText.MouseDown += OutText_MouseDown;

            // The split, previous, next, set-in and set-out buttons each get Click plus a hover
            // pair, fifteen subscriptions in all.
            EditSplitButton.Click += EditSplitButton_Click;
            EditSplitButton.MouseEnter += EditSplitButton_MouseEnter;
            EditSplitButton.MouseLeave += EditSplitButton_MouseLeave;
            EditPrevButton.Click += EditPrevButton_Click;
            EditPrevButton.MouseEnter += EditPrevButton_MouseEnter;
            EditPrevButton.MouseLeave += EditPrevButton_MouseLeave;
            EditNextButton.Click += EditNextButton_Click;
            EditNextButton.MouseEnter += EditNextButton_MouseEnter;
            EditNextButton.MouseLeave += EditNextButton_MouseLeave;
            SetInButton.Click += SetInButton_Click;
            SetInButton.MouseEnter += SetInButton_MouseEnter;
            SetInButton.MouseLeave += SetInButton_MouseLeave;
            SetOutButton.Click += SetOutButton_Click;
            SetOutButton.MouseEnter += SetOutButton_MouseEnter;
            SetOutButton.MouseLeave += SetOutButton_MouseLeave;

            // Play/pause and pause are separate buttons with separate handlers,
            // MediaPlayPause_Click and MediaPauseButton_Click. LoopToggleButton is hooked through
            // Click, which user clicks raise but an assignment to IsChecked in code does not.
            MediaRewind.Click += MediaRewind_Click;
            MediaBack.Click += MediaBack_Click;
            MediaPlayPause.Click += MediaPlayPause_Click;
            MediaPauseButton.Click += MediaPauseButton_Click;
            MediaForward.Click += MediaForward_Click;
            MediaFastFwd.Click += MediaFastFwd_Click;
            LoopToggleButton.Click += LoopToggleButton_Click;

            // If VolumeDownButton_Click or VolumeUpButton_Click changes VolumeSlider.Value,
            // VolumeSlider_ValueChanged runs as well. Value is coerced into Minimum..Maximum, so
            // with a Maximum of 1 and a Value of 1, a step up to 1.1 is coerced back to 1. Value
            // then does not change and no ValueChanged is raised.
            VolumeDownButton.Click += VolumeDownButton_Click;
            VolumeSlider.ValueChanged += VolumeSlider_ValueChanged;
            VolumeUpButton.Click += VolumeUpButton_Click;

            // ValueChanged is raised for any change of Value, whether it comes from a drag, a key,
            // a click on the track or an assignment in code. MediaSlider_ValueChanged therefore
            // also runs when other code moves the slider.
            MediaSlider.ValueChanged += MediaSlider_ValueChanged;
            // PreviewMouseUp tunnels from the window down to the element under the pointer.
            // MediaSlider_PreviewMouseUp therefore runs on a release even if an element inside the
            // slider handles the bubbling button-up itself.
            MediaSlider.PreviewMouseUp += MediaSlider_PreviewMouseUp;
            // PreviewKeyDown reaches MediaSlider_PreviewKeyDown before the elements inside the
            // slider see the key. If it sets Handled, MediaSlider_KeyDown is not called for that
            // key.
            MediaSlider.PreviewKeyDown += MediaSlider_PreviewKeyDown;
            // A left-button press reaches both MediaSlider_PreviewMouseDown and
            // MediaSlider_PreviewMouseLeftButtonDown, while right and middle presses reach only
            // the first. Both are tunnelling, so they run before the thumb and track inside the
            // slider see the press.
            MediaSlider.PreviewMouseDown += MediaSlider_PreviewMouseDown;
            MediaSlider.PreviewMouseLeftButtonDown += MediaSlider_PreviewMouseLeftButtonDown;
            MediaSlider.KeyDown += MediaSlider_KeyDown;

            // SizeChanged is raised after layout whenever the actual width or height changes,
            // including the first layout pass. CanvasTimeline_SizeChanged therefore runs when the
            // timeline first appears, not only on later resizes.
            CanvasTimeline.SizeChanged += CanvasTimeline_SizeChanged;
            FullScreenButton.Click += FullScreenButton_Click;

            // The video surface uses the tunnelling Preview forms for press, release, move and
            // wheel, so these handlers see the input before any element inside VideoBackground
            // does. If one of them sets Handled, the inner elements get no bubbling event for it.
            VideoBackground.PreviewMouseDown += VideoBackground_PreviewMouseDown;
            VideoBackground.PreviewMouseUp += VideoBackground_PreviewMouseUp;
            VideoBackground.PreviewMouseMove += VideoBackground_PreviewMouseMove;
            // PreviewMouseWheel carries a Delta, usually 120 per notch on a standard wheel,
            // positive when the wheel turns away from the user. Two notches in one message arrive
            // as 240.
            VideoBackground.PreviewMouseWheel += VideoBackground_PreviewMouseWheel;
            // MouseEnter and MouseLeave are not preview events. They are raised on VideoBackground
            // itself and do not depend on what inner elements do with the other mouse events.
            VideoBackground.MouseEnter += VideoBackground_MouseEnter;
            VideoBackground.MouseLeave += VideoBackground_MouseLeave;

            // Conversion settings and queue
            ConvertButton.Click += ConvertButton_Click;

            // The browse button gets the same Click-plus-hover trio as the buttons above.
            OutputDirectoryBrowseButton.Click += OutputDirectoryBrowseButton_Click;
            OutputDirectoryBrowseButton.MouseEnter += OutputDirectoryBrowseButton_MouseEnter;
            OutputDirectoryBrowseButton.MouseLeave += OutputDirectoryBrowseButton_MouseLeave;
            // The base name box has two paths in. TextChanged runs after each edit, whether typed,
            // pasted or assigned in code. KeyDown only sees keys the text box does not consume
            // itself, such as Enter in a single-line box.
            OutputBaseNameTextBox.TextChanged += OutputBaseNameTextBox_TextChanged;
            OutputBaseNameTextBox.KeyDown += OutputBaseNameTextBox_KeyDown;
            AdvancedSettingsButton.Click += AdvancedSettingsButton_Click;
            // FlipImageButton here and the HorizontalFlipCheckBox and VerticalFlipCheckBox under
            // Framing have separate handlers.
            FlipImageButton.Click += FlipImageButton_Click;

            // SelectionChanged also fires when the selection changes because items are removed or
            // selected from code, not only on a user click.
            ConversionListBox.SelectionChanged += ConversionListBox_SelectionChanged;
            // ListBox consumes navigation keys such as the arrows in its own key handling, so
            // ConversionListBox_KeyDown does not see them. ConversionListBox_PreviewKeyDown runs
            // before that handling and sees them.
            ConversionListBox.KeyDown += ConversionListBox_KeyDown;
            // A right press is caught in the tunnelling phase, before the list box item under the
            // pointer processes it.
            ConversionListBox.PreviewMouseRightButtonDown += ConversionListBox_PreviewMouseRightButtonDown;
            ConversionListBox.PreviewKeyDown += ConversionListBox_PreviewKeyDown;
            // The start/stop button is wired to StartStopButton_Click, a handler name without the
            // Conversion prefix.
            ConversionStartStopButton.Click += StartStopButton_Click;
            DeleteConversionClipButton.Click += DeleteConversionClipButton_Click;
            ConversionClearAllButton.Click += ConversionClearAllButton_Click;

            // Expanded and Collapsed are raised whenever IsExpanded changes, whether through the
            // header toggle or from code.
            ConversionDetailsExpander.Expanded += ConversionDetailsExpander_Expanded;
            ConversionDetailsExpander.Collapsed += ConversionDetailsExpander_Collapsed;
            // MouseDoubleClick is raised separately on each control along the route rather than
            // bubbling as one event. A double click inside the expander's content also raises it
            // on the expander, and Handled set by an inner control does not stop it here.
            ConversionDetailsExpander.MouseDoubleClick += ConversionDetailsExpander_MouseDoubleClick;

            // Step 2 can be reached from Step2Button or from ProceedToStep2Button, and the two use
            // different handlers.
            ProceedToStep2Button.Click += ProceedToStep2Button_Click;

            // Import bin
            ImportOpenFileButton.Click += OpenFileButton_Click;
            ImportListBox.SelectionChanged += ImportListBox_SelectionChanged;
            // Drop is only raised if AllowDrop is true on the list box or inherited from an
            // ancestor. No DragEnter or DragOver handler is wired on this list, so no code here
            // changes the drag effect while hovering.
            ImportListBox.Drop += ImportListBox_Drop;
            ImportListBox.KeyDown += ImportListBox_KeyDown;
            // As with the conversion queue, the preview handler sees keys that the list box
            // consumes for navigation, and the KeyDown handler does not.
            ImportListBox.PreviewKeyDown += ImportListBox_PreviewKeyDown;
            // The import button and the list's ImportListBoxImportFiles entry share
            // OpenFileButton_Click. ImportListBoxManualImport goes to ManualImportMenuItem_Click.
            ImportListBoxImportFiles.Click += OpenFileButton_Click;
            ImportListBoxManualImport.Click += ManualImportMenuItem_Click;
            ImportClearAllButton.Click += ImportClearAllButton_Click;
            ImportClearAllButton.MouseEnter += ImportClearAllButton_MouseEnter;
            ImportClearAllButton.MouseLeave += ImportClearAllButton_MouseLeave;
            DeleteImportClipButton.Click += DeleteImportClipButton_Click;
            DeleteImportClipButton.MouseEnter += DeleteImportClipButton_MouseEnter;
            DeleteImportClipButton.MouseLeave += DeleteImportClipButton_MouseLeave;

            // Playback, view and tool settings
            QualityComboBox.SelectionChanged += QualityComboBox_SelectionChanged;
            AspectComboBox.SelectionChanged += AspectComboBox_SelectionChanged;
            DisplayFormatComboBox.SelectionChanged += DisplayFormatComboBox_SelectionChanged;
            // The two internal channel-swap menu items have separate handlers.
            // SwapChannels_Interlaced_Internal is used under the name it has.
            InternalSwapChannelsMenuItem.Click += InternalSwapChannelsMenuItem_Click;
            SwapChannels_Interlaced_Internal.Click += SwapChannels_Interlaced_Internal_Click;
            SecondaryOpenGLComboBox.SelectionChanged += SecondaryOpenGLComboBox_SelectionChanged;
            SecondarySwapChannelsMenuItem.Click += SecondarySwapChannelsMenuItem_Click;

            ToolsComboBox.SelectionChanged += ToolsComboBox_SelectionChanged;
            // ToolEnabled is handled through ToolEnableCheckBox_Click, and the element and handler
            // names differ.
            ToolEnabled.Click += ToolEnableCheckBox_Click;
            TL.Click += TL_Click;
            TR.Click += TR_Click;
            BL.Click += BL_Click;
            BR.Click += BR_Click;
            // SkewLabel_MouseDoubleClick is shared by five elements: the size and alpha labels and
            // number displays of the tool panel, and SkewLabel in the 3D panel. A change to that
            // handler changes what a double click does on all five.
            ToolSizeLabel.MouseDoubleClick += SkewLabel_MouseDoubleClick;
            ToolSizeSlider.ValueChanged += ToolSizeSlider_ValueChanged;
            ToolSizeSlider.MouseUp += ToolSizeSlider_MouseUp;
            // Apart from MediaSlider and VideoAudioFadeInSlider, each slider here with a release
            // handler has the same method on both PreviewMouseUp and MouseUp. A release raises
            // PreviewMouseUp first and then MouseUp. The method runs twice if nothing marks the
            // release handled, and once if an inner element does. It therefore has to give the
            // same result whether it is called once or twice.
            ToolSizeSlider.PreviewMouseUp += ToolSizeSlider_MouseUp;
            ToolSizeNum.MouseDoubleClick += SkewLabel_MouseDoubleClick;
            ToolAlphaLabel.MouseDoubleClick += SkewLabel_MouseDoubleClick;
            ToolAlphaSlider.ValueChanged += ToolAlphaSlider_ValueChanged;
            ToolAlphaSlider.MouseUp += ToolAlphaSlider_MouseUp;
            ToolAlphaSlider.PreviewMouseUp += ToolAlphaSlider_MouseUp;
            ToolAlphaNum.MouseDoubleClick += SkewLabel_MouseDoubleClick;
            ToolsEnabledEye.Click += ToolsEnabledEye_Click;

            // The split value has its own label double-click handler, unlike the tool panel labels
            // above.
            SplitLabel.MouseDoubleClick += SplitLabel_MouseDoubleClick;
            SplitSlider.ValueChanged += SplitSlider_ValueChanged;
            SplitSlider.MouseUp += SplitSlider_MouseUp;
            SplitSlider.PreviewMouseUp += SplitSlider_MouseUp;
            // If SplitDecrementButton_Click or SplitIncrementButton_Click steps SplitSlider.Value,
            // SplitSlider_ValueChanged follows. With a Minimum of 0 and a Value of 0, setting -1
            // leaves Value at 0, so no ValueChanged is raised.
            SplitDecrementButton.Click += SplitDecrementButton_Click;
            SplitIncrementButton.Click += SplitIncrementButton_Click;

            // Database
            DatabaseComboBox.SelectionChanged += DatabaseComboBox_SelectionChanged;
            NewDBButton.Click += NewDBButton_Click;
            BranchDBButton.Click += BranchDBButton_Click;
            DeleteDBButton.Click += DeleteDBButton_Click;
            ImportDBButton.Click += ImportDBButton_Click;
            ExportDBButton.Click += ExportDBButton_Click;
            SidecarDBButton.Click += SidecarDBButton_Click;
            // NewDBText raises TextChanged for each keystroke. SaveDB and CancelDB have their own
            // Click handlers.
            NewDBText.TextChanged += NewDBText_TextChanged;
            SaveDB.Click += SaveDB_Click;
            CancelDB.Click += CancelDB_Click;

            EyeControlComboBox.SelectionChanged += EyeControlComboBox_SelectionChanged;
            TemplateComboBox.SelectionChanged += TemplateComboBox_SelectionChanged;

            // Titles
            TitleTextBox.TextChanged += TitleTextBox_TextChanged;
            FontNameLabel.MouseDoubleClick += FontNameLabel_MouseDoubleClick;
            TitleFontComboBox.SelectionChanged += TitleFontComboBox_SelectionChanged;

            TitleSizeLabel.MouseDoubleClick += TitleSizeLabel_MouseDoubleClick;
            // Title size, like the other title values, pairs a slider with decrement and increment
            // buttons. A button handler that changes the slider's Value causes that slider's
            // ValueChanged handler to run as well.
            TitleSizeSlider.ValueChanged += TitleSizeSlider_ValueChanged;
            TitleSizeDecrementButton.Click += TitleSizeDecrementButton_Click;
            TitleSizeIncrementButton.Click += TitleSizeIncrementButton_Click;

            TitleFillColorButton.Click += TitleFillColorButton_Click;
            // The fill, stroke colour, background colour, baseline, kerning and parallax labels
            // use PreviewMouseDoubleClick, the tunnelling form, while the other labels in this
            // method use MouseDoubleClick. The preview form reaches the label before any element
            // inside it.
            TitleFillLabel.PreviewMouseDoubleClick += TitleFillLabel_MouseDoubleClick;

            TitleStrokeWidthSlider.ValueChanged += TitleStrokeWidthSlider_ValueChanged;
            // TitleSizeDecrementButton_Copy and TitleSizeIncrementButton_Copy drive the stroke
            // width handlers, not the title size ones.
            TitleSizeDecrementButton_Copy.Click += TitleStrokeWidthDecrementButton_Click;
            TitleSizeIncrementButton_Copy.Click += TitleStrokeWidthIncrementButton_Click;
            TitleStrokeColorButton.Click += TitleStrokeColorButton_Click;
            TitleStrokeColorLabel.PreviewMouseDoubleClick += TitleStrokeColorLabel_MouseDoubleClick;

            TitleBackgroundColorButton.Click += TitleBackgroundColorButton_Click;
            TitleBackgroundColorLabel.PreviewMouseDoubleClick += TitleBackgroundColorLabel_MouseDoubleClick;

            TitleOpacityLabel.MouseDoubleClick += TitleOpacityLabel_MouseDoubleClick;
            TitleOpacitySlider.ValueChanged += TitleOpacitySlider_ValueChanged;
            TitleOpacityDecrementButton.Click += TitleOpacityDecrementButton_Click;
            TitleOpacityIncrementButton.Click += TitleOpacityIncrementButton_Click;

            TitleBaselineLabel.PreviewMouseDoubleClick += TitleBaselineLabel_MouseDoubleClick;
            TitleBaselineSlider.ValueChanged += TitleBaselineSlider_ValueChanged;
            TitleBaselineDecrementButton.Click += TitleBaselineDecrementButton_Click;
            // TitleBaselineIncrementButton1 is the baseline increment button, and the trailing 1
            // is part of its name.
            TitleBaselineIncrementButton1.Click += TitleBaselineIncrementButton_Click;

            TitleKerningLabel.PreviewMouseDoubleClick += TitleKerningLabel_MouseDoubleClick;
            TitleKerningSlider.ValueChanged += TitleKerningSlider_ValueChanged;
            TitleKerningDecrementButton.Click += TitleKerningDecrementButton_Click;
            TitleKerningIncrementButton.Click += TitleKerningIncrementButton_Click;

            TitleParallaxLabel.PreviewMouseDoubleClick += TitleParallaxLabel_MouseDoubleClick;
            TitleParallaxSlider.ValueChanged += TitleParallaxSlider_ValueChanged;
            TitleParallaxDecrementButton.Click += TitleParallaxDecrementButton_Click;
            TitleParallaxIncrementButton.Click += TitleParallaxIncrementButton_Click;

            // The two fade labels use the bubbling MouseDoubleClick, unlike the colour, baseline,
            // kerning and parallax labels above.
            TitleFadeInLabel.MouseDoubleClick += TitleFadeInLabel_MouseDoubleClick;
            TitleFadeInSlider.ValueChanged += TitleFadeInSlider_ValueChanged;
            TitleFadeInDecrementButton.Click += TitleFadeInDecrementButton_Click;
            TitleFadeInIncrementButton.Click += TitleFadeInIncrementButton_Click;

            TitleFadeOutLabel.MouseDoubleClick += TitleFadeOutLabel_MouseDoubleClick;
            TitleFadeOutSlider.ValueChanged += TitleFadeOutSlider_ValueChanged;
            TitleFadeOutDecrementButton.Click += TitleFadeOutDecrementButton_Click;
            TitleFadeOutIncrementButton.Click += TitleFadeOutIncrementButton_Click;

            // Audio
            AudioLevelLabel.MouseDoubleClick += AudioLevelLabel_MouseDoubleClick;
            AudioLevelSlider.ValueChanged += AudioLevelSlider_ValueChanged;
            AudioLevelDecrementButton.Click += AudioLevelDecrementButton_Click;
            AudioLevelIncrementButton.Click += AudioLevelIncrementButton_Click;

            AudioFadeInLabel.MouseDoubleClick += AudioFadeInLabel_MouseDoubleClick;
            AudioFadeInSlider.ValueChanged += AudioFadeInSlider_ValueChanged;
            // TitleFadeInDecrementButton1 sits in the audio group and is wired to
            // AudioFadeInDecrementButton_Click. Its increment partner carries the Audio name.
            TitleFadeInDecrementButton1.Click += AudioFadeInDecrementButton_Click;
            AudioFadeInIncrementButton.Click += AudioFadeInIncrementButton_Click;

            AudioFadeOutLabel.MouseDoubleClick += AudioFadeOutLabel_MouseDoubleClick;
            AudioFadeOutSlider.ValueChanged += AudioFadeOutSlider_ValueChanged;
            AudioFadeOutDecrementButton.Click += AudioFadeOutDecrementButton_Click;
            AudioFadeOutIncrementButton.Click += AudioFadeOutIncrementButton_Click;

            // DefaultAP is a single Click at the end of its group, as are DefaultVF, DefaultAF,
            // DefaultWS, Default3D, DefaultWB, DefaultPR, DefaultFR and DefaultLK further down,
            // each with a handler of matching name.
            DefaultAP.Click += DefaultAP_Click;

            // Video speed and fades
            SpeedHalfButton.Click += SpeedHalf_Click;
            SpeedDoubleButton.Click += SpeedDouble_Click;

            VideoPlaySpeedLabel.MouseDoubleClick += VideoPlaySpeedLabel_MouseDoubleClick;
            VideoPlaySpeedSlider.ValueChanged += VideoPlaySpeedSlider_ValueChanged;
            // The speed slider and its value box are both wired, so if either handler writes to
            // the other control, the other handler runs in turn. Setting a control to what it
            // already holds raises nothing, so the exchange settles once the text and the value
            // agree. A Value of 1 shown as 1.00 has to parse back to 1 for that to happen.
            VideoPlaySpeedValue.TextChanged += VideoPlaySpeedValue_TextChanged;
            VideoPlaySpeedDecrementButton.Click += VideoPlaySpeedDecrementButton_Click;
            VideoPlaySpeedIncrementButton.Click += VideoPlaySpeedIncrementButton_Click;

            // These check boxes use Click, which user clicks and the space key raise but an
            // assignment to IsChecked in code does not. Restoring their state from code therefore
            // runs none of these handlers.
            EnableOpticalFlowCheckBox.Click += EnableOpticalFlowCheckBox_Click;
            IgnoreSpeedRampCheckBox.Click += IgnoreSpeedRampCheckBox_Click;
            ReverseCheckBox.Click += ReverseCheckBox_Click;

            // Reset, previous, add/remove and next keyframe buttons recur for speed, 3D, white
            // balance, image and framing. Each group has its own four handlers.
            ResetSpeedKeyframesButton.Click += ResetSpeedKeyframesButton_Click;
            VideoSpeedPreviousKeyframeButton.Click += VideoSpeedPreviousKeyframeButton_Click;
            AddRemoveVideoSpeedKeyframeButton.Click += AddRemoveVideoSpeedKeyframeButton_Click;
            VideoSpeedNextKeyframeButton.Click += VideoSpeedNextKeyframeButton_Click;

            VideoSpeedRatioLabel.MouseDoubleClick += VideoSpeedRatioLabel_MouseDoubleClick;
            VideoSpeedRatioSlider.ValueChanged += VideoSpeedRatioSlider_ValueChanged;
            // The speed ratio slider and its value box follow the same two-way wiring as the play
            // speed pair above.
            VideoSpeedRatioValue.TextChanged += VideoSpeedRatioValue_TextChanged;
            VideoSpeedRatioDecrementButton.Click += VideoSpeedRatioDecrementButton_Click;
            VideoSpeedRatioIncrementButton.Click += VideoSpeedRatioIncrementButton_Click;

            VideoFadeInLabel.MouseDoubleClick += VideoFadeInLabel_MouseDoubleClick;
            VideoFadeInSlider.ValueChanged += VideoFadeInSlider_ValueChanged;
            // VideoFadeInSlider_MouseUp is on both release events, so one release can call it
            // twice.
            VideoFadeInSlider.MouseUp += VideoFadeInSlider_MouseUp;
            VideoFadeInSlider.PreviewMouseUp += VideoFadeInSlider_MouseUp;
            VideoFadeInDecrementButton.Click += VideoFadeInDecrementButton_Click;
            VideoFadeInIncrementButton.Click += VideoFadeInIncrementButton_Click;

            VideoFadeOutLabel.MouseDoubleClick += VideoFadeOutLabel_MouseDoubleClick;
            // The video fade-out handlers are spelled Silder, and so are the ValueChanged and
            // fade-out release handlers of the clip audio fades below. Search for them under that
            // spelling.
            VideoFadeOutSlider.ValueChanged += VideoFadeOutSilder_ValueChanged;
            VideoFadeOutSlider.MouseUp += VideoFadeOutSilder_MouseUp;
            VideoFadeOutSlider.PreviewMouseUp += VideoFadeOutSilder_MouseUp;
            VideoFadeOutDecrementButton.Click += VideoFadeOutDecrementButton_Click;
            VideoFadeOutIncrementButton.Click += VideoFadeOutIncrementButton_Click;

            DefaultVF.Click += DefaultVF_Click;

            // Clip audio
            VideoAudioLevelLabel.MouseDoubleClick += VideoAudioLevelLabel_MouseDoubleClick;
            VideoAudioLevelSlider.ValueChanged += VideoAudioLevelSlider_ValueChanged;
            VideoAudioLevelSlider.MouseUp += VideoAudioLevelSlider_MouseUp;
            VideoAudioLevelSlider.PreviewMouseUp += VideoAudioLevelSlider_MouseUp;
            // The clip audio level has both a release handler and a value box, so a drag can reach
            // ValueChanged, the release handler and, through any write to the box, TextChanged.
            VideoAudioLevelValue.TextChanged += VideoAudioLevelValue_TextChanged;
            VideoAudioLevelDecrementButton.Click += VideoAudioLevelDecrementButton_Click;
            VideoAudioLevelIncrementButton.Click += VideoAudioLevelIncrementButton_Click;

            VideoAudioFadeInLabel.MouseDoubleClick += VideoAudioFadeInLabel_MouseDoubleClick;
            VideoAudioFadeInSlider.ValueChanged += VideoAudioFadeInSilder_ValueChanged;
            // VideoAudioFadeInSlider is the only slider with two different release methods.
            // VideoAudioFadeInSlider_PreviewMouseUp runs first, and VideoAudioFadeInSlider_MouseUp
            // runs second, only if nothing marked the release handled.
            VideoAudioFadeInSlider.PreviewMouseUp += VideoAudioFadeInSlider_PreviewMouseUp;
            VideoAudioFadeInSlider.MouseUp += VideoAudioFadeInSlider_MouseUp;
            VideoAudioFadeInDecrementButton.Click += VideoAudioFadeInDecrementButton_Click;
            VideoAudioFadeInIncrementButton.Click += VideoAudioFadeInIncrementButton_Click;

            VideoAudioFadeOutLabel.MouseDoubleClick += VideoAudioFadeOutLabel_MouseDoubleClick;
            VideoAudioFadeOutSlider.ValueChanged += VideoAudioFadeOutSilder_ValueChanged;
            // The audio fade-out slider goes back to one method on both release events.
            VideoAudioFadeOutSlider.MouseUp += VideoAudioFadeOutSilder_MouseUp;
            VideoAudioFadeOutSlider.PreviewMouseUp += VideoAudioFadeOutSilder_MouseUp;
            VideoAudioFadeOutDecrementButton.Click += VideoAudioFadeOutDecrementButton_Click;
            VideoAudioFadeOutIncrementButton.Click += VideoAudioFadeOutIncrementButton_Click;

            DefaultAF.Click += DefaultAF_Click;

            // Working space
            InputCurveComboBox.SelectionChanged += InputCurveComboBox_SelectionChanged;
            InputCurveLabel.MouseDoubleClick += InputCurveLabel_MouseDoubleClick;
            InputCurvePower.TextChanged += InputCurveText_TextChanged;
            // LostFocus follows logical focus. Switching to another application while the box has
            // focus does not raise it.
            InputCurvePower.LostFocus += InputCurveLostFocus;
            // As with the base name box, InputCurveKeyDown only sees keys the text box does not
            // consume for editing.
            InputCurvePower.KeyDown += InputCurveKeyDown;

            // The output curve is wired the same way as the input curve, with its own handlers.
            OutputCurveComboBox.SelectionChanged += OutputCurveComboBox_SelectionChanged;
            OutputCurveLabel.MouseDoubleClick += OutputCurveLabel_MouseDoubleClick;
            OutputCurvePower.TextChanged += OutputCurveText_TextChanged;
            OutputCurvePower.LostFocus += OutputCurveLostFocus;
            OutputCurvePower.KeyDown += OutputCurveKeyDown;

            DemosaicComboBox.SelectionChanged += DemosaicComboBox_SelectionChanged;
            // DemosaicLabel reuses InputCurveLabel_MouseDoubleClick, as do PreformattedLabel and
            // LookLabel further down, which puts four labels on one handler.
            DemosaicLabel.MouseDoubleClick += InputCurveLabel_MouseDoubleClick;

            SatClipLabel.MouseDoubleClick += SatClipLabel_MouseDoubleClick;
            // The saturation clip slider has the full set: label double click, ValueChanged, the
            // same release method twice, and two step buttons.
            SatClipSlider.ValueChanged += SatClipSlider_ValueChanged;
            SatClipSlider.MouseUp += SatClipSlider_MouseUp;
            SatClipSlider.PreviewMouseUp += SatClipSlider_MouseUp;
            SatClipDecrementButton.Click += SatClipDecrementButton_Click;
            SatClipIncrementButton.Click += SatClipIncrementButton_Click;

            DefaultWS.Click += DefaultWS_Click;

            // Color matrix
            MatrixCombo.SelectionChanged += MatrixCombo_SelectionChanged;
            // ColorMatrixLabel reuses SatClipLabel_MouseDoubleClick, as does LensStyleLabel1 under
            // Framing, which puts three labels on one handler.
            ColorMatrixLabel.MouseDoubleClick += SatClipLabel_MouseDoubleClick;

            foreach (TextBox matrixBox in new TextBox[] { matrixRR, matrixRG, matrixRB, matrixRO,
                                                          matrixGR, matrixGG, matrixGB, matrixGO,
                                                          matrixBR, matrixBG, matrixBB, matrixBO })
            {
                // The twelve boxes run in three rows with the prefixes matrixR, matrixG and
                // matrixB, each with R, G, B and O suffixes in that order. All twelve share these
                // three handlers, so the handlers can only tell which box fired from the sender.
                matrixBox.TextChanged += cm_TextChanged;
                matrixBox.LostFocus += CMLostFocus;
                // KeyUp arrives after the keystroke's TextChanged, so matrix_KeyUp sees text that
                // already contains the new character.
                matrixBox.KeyUp += matrix_KeyUp;
            }

            MatrixPresets.SelectionChanged += MatrixPresetCombo_SelectionChanged;
            // SaveMatrixButton and CommitSaveMatrix share their handlers with SaveMatrixButton2
            // and CommitSaveMatrix2 under Framing. MatrixPresets shares its SelectionChanged with
            // MatrixPresets2.
            SaveMatrixButton.Click += cmSaveMatrixButton_Click;
            CommitSaveMatrix.Click += CommitSaveMatrix_Click;

            // 3D
            ControlsCheckBox3D.Click += ControlsCheckBox3D_Click;
            PreformattedComboBox.SelectionChanged += PreformattedComboBox_SelectionChanged;
            PreformattedLabel.MouseDoubleClick += InputCurveLabel_MouseDoubleClick;

            // Each 3D adjustment (horizontal, vertical, skew, zoom, keystone, depth tilt and the
            // two masks) gets six subscriptions: label double click, ValueChanged, the release
            // method twice, and decrement and increment.
            HorizontalLabel.MouseDoubleClick += HorizontalLabel_MouseDoubleClick;
            HorizontalConvergenceSlider.ValueChanged += HorizontalConvergenceSlider_ValueChanged;
            HorizontalConvergenceSlider.MouseUp += HorizontalConvergenceSlider_MouseUp;
            HorizontalConvergenceSlider.PreviewMouseUp += HorizontalConvergenceSlider_MouseUp;
            HorizontalDecrementButton.Click += HorizontalDecrementButton_Click;
            HorizontalIncrementButton.Click += HorizontalIncrementButton_Click;

            VerticalLabel.MouseDoubleClick += VerticalLabel_MouseDoubleClick;
            VerticalConvergenceSlider.ValueChanged += VerticalConvergenceSlider_ValueChanged;
            VerticalConvergenceSlider.MouseUp += VerticalConvergenceSlider_MouseUp;
            VerticalConvergenceSlider.PreviewMouseUp += VerticalConvergenceSlider_MouseUp;
            VerticalDecrementButton.Click += VerticalDecrementButton_Click;
            VerticalIncrementButton.Click += VerticalIncrementButton_Click;

            SkewLabel.MouseDoubleClick += SkewLabel_MouseDoubleClick;
            SkewSlider.ValueChanged += SkewSlider_ValueChanged;
            SkewSlider.MouseUp += SkewSlider_MouseUp;
            SkewSlider.PreviewMouseUp += SkewSlider_MouseUp;
            SkewDecrementButton.Click += SkewDecrementButton_Click;
            SkewIncrementButton.Click += SkewIncrementButton_Click;

            DZoomLabel.MouseDoubleClick += DZoomLabel_MouseDoubleClick;
            DZoomSlider.ValueChanged += DZoomSlider_ValueChanged;
            DZoomSlider.MouseUp += DZoomSlider_MouseUp;
            DZoomSlider.PreviewMouseUp += DZoomSlider_MouseUp;
            DZoomDecrementButton.Click += DZoomDecrementButton_Click;
            DZoomIncrementButton.Click += DZoomIncrementButton_Click;

            KeystoneLabel.MouseDoubleClick += KeystoneLabel_MouseDoubleClick;
            KeystoneSlider.ValueChanged += KeystoneSlider_ValueChanged;
            KeystoneSlider.MouseUp += KeystoneSlider_MouseUp;
            KeystoneSlider.PreviewMouseUp += KeystoneSlider_MouseUp;
            KeystoneDecrementButton.Click += KeystoneDecrementButton_Click;
            KeystoneIncrementButton.Click += KeystoneIncrementButton_Click;

            DepthTiltLabel.MouseDoubleClick += DepthTiltLabel_MouseDoubleClick;
            DepthTiltSlider.ValueChanged += DepthTiltSlider_ValueChanged;
            DepthTiltSlider.MouseUp += DepthTiltSlider_MouseUp;
            DepthTiltSlider.PreviewMouseUp += DepthTiltSlider_MouseUp;
            DepthTiltDecrementButton.Click += DepthTiltDecrementButton_Click;
            DepthTiltIncrementButton.Click += DepthTiltIncrementButton_Click;

            MaskLLabel.MouseDoubleClick += MaskLLabel_MouseDoubleClick;
            MaskLSlider.ValueChanged += MaskLSlider_ValueChanged;
            MaskLSlider.MouseUp += MaskLSlider_MouseUp;
            MaskLSlider.PreviewMouseUp += MaskLSlider_MouseUp;
            MaskLDecrementButton.Click += MaskLDecrementButton_Click;
            MaskLIncrementButton.Click += MaskLIncrementButton_Click;

            MaskRLabel.MouseDoubleClick += MaskRLabel_MouseDoubleClick;
            MaskRSlider.ValueChanged += MaskRSlider_ValueChanged;
            MaskRSlider.MouseUp += MaskRSlider_MouseUp;
            MaskRSlider.PreviewMouseUp += MaskRSlider_MouseUp;
            MaskRDecrementButton.Click += MaskRDecrementButton_Click;
            MaskRIncrementButton.Click += MaskRIncrementButton_Click;

            Reset3DKeyframe.Click += Reset3DKeyframe_Click;
            Previous3DKeyframe.Click += Previous3DKeyframe_Click;
            // The button is named Keyframe and its handler AddRemove3DKeyFrame_Click, with a
            // capital F. The white balance, image and framing add/remove buttons follow the same
            // pattern.
            AddRemove3DKeyframeButton.Click += AddRemove3DKeyFrame_Click;
            Next3DKeyframe.Click += Next3DKeyframe_Click;

            // SwapEyesCheckBox and AutoZoomCheckBox react to clicks only, not to IsChecked being
            // set from code.
            SwapEyesCheckBox.Click += SwapEyesCheckBox_Click;
            AutoZoomCheckBox.Click += AutoZoomCheckBox_Click;
            Default3D.Click += Default3D_Click;

            // White balance
            ControlsCheckBoxWB.Click += ControlsCheckBoxWB_Click;
            // WBPickButton is handled by WhiteBalancePick_Click, a name that differs from the
            // button's.
            WBPickButton.Click += WhiteBalancePick_Click;

            // Kelvin, tint and the three channel sliders each get the same six subscriptions as
            // the 3D sliders.
            KelvinLabel.MouseDoubleClick += KelvinLabel_MouseDoubleClick;
            KelvinSlider.ValueChanged += KelvinSlider_ValueChanged;
            KelvinSlider.MouseUp += KelvinSlider_MouseUp;
            KelvinSlider.PreviewMouseUp += KelvinSlider_MouseUp;
            KelvinDecrementButton.Click += KelvinDecrementButton_Click;
            KelvinIncrementButton.Click += KelvinIncrementButton_Click;

            TintLabel.MouseDoubleClick += TintLabel_MouseDoubleClick;
            TintSlider.ValueChanged += TintSlider_ValueChanged;
            TintSlider.MouseUp += TintSlider_MouseUp;
            TintSlider.PreviewMouseUp += TintSlider_MouseUp;
            TintDecrementButton.Click += TintDecrementButton_Click;
            TintIncrementButton.Click += TintIncrementButton_Click;

            RedWBLabel.MouseDoubleClick += RedWBLabel_MouseDoubleClick;
            RedWBSlider.ValueChanged += RedWBSlider_ValueChanged;
            RedWBSlider.MouseUp += RedWBSlider_MouseUp;
            RedWBSlider.PreviewMouseUp += RedWBSlider_MouseUp;
            RedWBDecrementButton.Click += RedWBDecrementButton_Click;
            RedWBIncrementButton.Click += RedWBIncrementButton_Click;

            GrnWBLabel.MouseDoubleClick += GrnWBLabel_MouseDoubleClick;
            GrnWBSlider.ValueChanged += GrnWBSlider_ValueChanged;
            GrnWBSlider.MouseUp += GrnWBSlider_MouseUp;
            GrnWBSlider.PreviewMouseUp += GrnWBSlider_MouseUp;
            GrnWBDecrementButton.Click += GrnWBDecrementButton_Click;
            GrnWBIncrementButton.Click += GrnWBIncrementButton_Click;

            BluWBLabel.MouseDoubleClick += BluWBLabel_MouseDoubleClick;
            BluWBSlider.ValueChanged += BluWBSlider_ValueChanged;
            BluWBSlider.MouseUp += BluWBSlider_MouseUp;
            BluWBSlider.PreviewMouseUp += BluWBSlider_MouseUp;
            BluWBDecrementButton.Click += BluWBDecrementButton_Click;
            BluWBIncrementButton.Click += BluWBIncrementButton_Click;

            ResetWBKeyframe.Click += ResetWBKeyframe_Click;
            PreviousWBKeyframe.Click += PreviousWBKeyframe_Click;
            AddRemoveWBKeyframeButton.Click += AddRemoveWBKeyFrame_Click;
            NextWBKeyframe.Click += NextWBKeyframe_Click;

            DefaultWB.Click += DefaultWB_Click;

            // Image controls
            ControlsCheckBoxIM.Click += ControlsCheckBoxIM_Click;

            // Each image adjustment repeats the six-subscription pattern. Gain, gamma and lift
            // each come as a master slider plus separate R, G and B sliders, which is 24
            // subscriptions per quantity.
            ExposureLabel.MouseDoubleClick += ExposureLabel_MouseDoubleClick;
            ExposureSlider.ValueChanged += ExposureSlider_ValueChanged;
            ExposureSlider.MouseUp += ExposureSlider_MouseUp;
            ExposureSlider.PreviewMouseUp += ExposureSlider_MouseUp;
            ExposureDecrementButton.Click += ExposureDecrementButton_Click;
            ExposureIncrementButton.Click += ExposureIncrementButton_Click;

            ContrastLabel.MouseDoubleClick += ContrastLabel_MouseDoubleClick;
            ContrastSlider.ValueChanged += ContrastSlider_ValueChanged;
            ContrastSlider.MouseUp += ContrastSlider_MouseUp;
            ContrastSlider.PreviewMouseUp += ContrastSlider_MouseUp;
            ContrastDecrementButton.Click += ContrastDecrementButton_Click;
            ContrastIncrementButton.Click += ContrastIncrementButton_Click;

            SaturationLabel.MouseDoubleClick += SaturationLabel_MouseDoubleClick;
            SaturationSlider.ValueChanged += SaturationSlider_ValueChanged;
            SaturationSlider.MouseUp += SaturationSlider_MouseUp;
            SaturationSlider.PreviewMouseUp += SaturationSlider_MouseUp;
            SaturationDecrementButton.Click += SaturationDecrementButton_Click;
            SaturationIncrementButton.Click += SaturationIncrementButton_Click;

            SharpenLabel.MouseDoubleClick += SharpenLabel_MouseDoubleClick;
            SharpenSlider.ValueChanged += SharpenSlider_ValueChanged;
            SharpenSlider.MouseUp += SharpenSlider_MouseUp;
            SharpenSlider.PreviewMouseUp += SharpenSlider_MouseUp;
            SharpenDecrementButton.Click += SharpenDecrementButton_Click;
            SharpenIncrementButton.Click += SharpenIncrementButton_Click;

            GainLabel.MouseDoubleClick += GainLabel_MouseDoubleClick;
            GainSlider.ValueChanged += GainSlider_ValueChanged;
            GainSlider.MouseUp += GainSlider_MouseUp;
            GainSlider.PreviewMouseUp += GainSlider_MouseUp;
            GainDecrementButton.Click += GainDecrementButton_Click;
            GainIncrementButton.Click += GainIncrementButton_Click;

            GainRLabel.MouseDoubleClick += GainRLabel_MouseDoubleClick;
            GainRSlider.ValueChanged += GainRSlider_ValueChanged;
            GainRSlider.MouseUp += GainRSlider_MouseUp;
            GainRSlider.PreviewMouseUp += GainRSlider_MouseUp;
            GainRDecrementButton.Click += GainRDecrementButton_Click;
            GainRIncrementButton.Click += GainRIncrementButton_Click;

            GainGLabel.MouseDoubleClick += GainGLabel_MouseDoubleClick;
            GainGSlider.ValueChanged += GainGSlider_ValueChanged;
            GainGSlider.MouseUp += GainGSlider_MouseUp;
            GainGSlider.PreviewMouseUp += GainGSlider_MouseUp;
            GainGDecrementButton.Click += GainGDecrementButton_Click;
            GainGIncrementButton.Click += GainGIncrementButton_Click;

            GainBLabel.MouseDoubleClick += GainBLabel_MouseDoubleClick;
            GainBSlider.ValueChanged += GainBSlider_ValueChanged;
            GainBSlider.MouseUp += GainBSlider_MouseUp;
            GainBSlider.PreviewMouseUp += GainBSlider_MouseUp;
            GainBDecrementButton.Click += GainBDecrementButton_Click;
            GainBIncrementButton.Click += GainBIncrementButton_Click;

            GammaLabel.MouseDoubleClick += GammaLabel_MouseDoubleClick;
            GammaSlider.ValueChanged += GammaSlider_ValueChanged;
            GammaSlider.MouseUp += GammaSlider_MouseUp;
            GammaSlider.PreviewMouseUp += GammaSlider_MouseUp;
            GammaDecrementButton.Click += GammaDecrementButton_Click;
            GammaIncrementButton.Click += GammaIncrementButton_Click;

            GammaRLabel.MouseDoubleClick += GammaRLabel_MouseDoubleClick;
            GammaRSlider.ValueChanged += GammaRSlider_ValueChanged;
            GammaRSlider.MouseUp += GammaRSlider_MouseUp;
            GammaRSlider.PreviewMouseUp += GammaRSlider_MouseUp;
            GammaRDecrementButton.Click += GammaRDecrementButton_Click;
            GammaRIncrementButton.Click += GammaRIncrementButton_Click;

            GammaGLabel.MouseDoubleClick += GammaGLabel_MouseDoubleClick;
            GammaGSlider.ValueChanged += GammaGSlider_ValueChanged;
            GammaGSlider.MouseUp += GammaGSlider_MouseUp;
            GammaGSlider.PreviewMouseUp += GammaGSlider_MouseUp;
            GammaGDecrementButton.Click += GammaGDecrementButton_Click;
            GammaGIncrementButton.Click += GammaGIncrementButton_Click;

            GammaBLabel.MouseDoubleClick += GammaBLabel_MouseDoubleClick;
            GammaBSlider.ValueChanged += GammaBSlider_ValueChanged;
            GammaBSlider.MouseUp += GammaBSlider_MouseUp;
            GammaBSlider.PreviewMouseUp += GammaBSlider_MouseUp;
            GammaBDecrementButton.Click += GammaBDecrementButton_Click;
            GammaBIncrementButton.Click += GammaBIncrementButton_Click;

            LiftLabel.MouseDoubleClick += LiftLabel_MouseDoubleClick;
            LiftSlider.ValueChanged += LiftSlider_ValueChanged;
            LiftSlider.MouseUp += LiftSlider_MouseUp;
            LiftSlider.PreviewMouseUp += LiftSlider_MouseUp;
            LiftDecrementButton.Click += LiftDecrementButton_Click;
            LiftIncrementButton.Click += LiftIncrementButton_Click;

            LiftRLabel.MouseDoubleClick += LiftRLabel_MouseDoubleClick;
            LiftRSlider.ValueChanged += LiftRSlider_ValueChanged;
            LiftRSlider.MouseUp += LiftRSlider_MouseUp;
            LiftRSlider.PreviewMouseUp += LiftRSlider_MouseUp;
            LiftRDecrementButton.Click += LiftRDecrementButton_Click;
            LiftRIncrementButton.Click += LiftRIncrementButton_Click;

            LiftGLabel.MouseDoubleClick += LiftGLabel_MouseDoubleClick;
            LiftGSlider.ValueChanged += LiftGSlider_ValueChanged;
            LiftGSlider.MouseUp += LiftGSlider_MouseUp;
            LiftGSlider.PreviewMouseUp += LiftGSlider_MouseUp;
            LiftGDecrementButton.Click += LiftGDecrementButton_Click;
            LiftGIncrementButton.Click += LiftGIncrementButton_Click;

            LiftBLabel.MouseDoubleClick += LiftBLabel_MouseDoubleClick;
            LiftBSlider.ValueChanged += LiftBSlider_ValueChanged;
            LiftBSlider.MouseUp += LiftBSlider_MouseUp;
            LiftBSlider.PreviewMouseUp += LiftBSlider_MouseUp;
            LiftBDecrementButton.Click += LiftBDecrementButton_Click;
            LiftBIncrementButton.Click += LiftBIncrementButton_Click;

            ResetImageKeyframe.Click += ResetImageKeyframe_Click;
            PreviousImageKeyframe.Click += PreviousImageKeyframe_Click;
            AddRemoveImageKeyframeButton.Click += AddRemoveImageKeyFrame_Click;
            NextImageKeyframe.Click += NextImageKeyframe_Click;

            DefaultPR.Click += DefaultPR_Click;

            // Framing
            ControlsCheckBoxFR.Click += ControlsCheckBoxFR_Click;
            // The lens style combo's handler is LensStyle_SelectionChanged, without the Combo
            // suffix of the element's name.
            LensStyleCombo.SelectionChanged += LensStyle_SelectionChanged;
            LensStyleLabel1.MouseDoubleClick += SatClipLabel_MouseDoubleClick;

            foreach (TextBox lensBox in new TextBox[] { lensSA, lensSB, lensSC, lensSD, lensSE, lensSF,
                                                        lensDA, lensDB, lensDC, lensDD, lensDE, lensDF })
            {
                // The lens boxes have their own TextChanged handler but share CMLostFocus and
                // matrix_KeyUp with the colour matrix boxes. Those two handlers therefore serve
                // twenty-four boxes and have to use the sender to tell them apart.
                lensBox.TextChanged += lens_TextChanged;
                lensBox.LostFocus += CMLostFocus;
                lensBox.KeyUp += matrix_KeyUp;
            }

            // The second preset combo and its save buttons reuse the colour matrix handlers.
            MatrixPresets2.SelectionChanged += MatrixPresetCombo_SelectionChanged;
            SaveMatrixButton2.Click += cmSaveMatrixButton_Click;
            CommitSaveMatrix2.Click += CommitSaveMatrix_Click;

            // The frame offset, vignette and keyframe controls repeat the six-subscription pattern
            // per slider.
            FrameOffsetZLabel.MouseDoubleClick += FrameOffsetZLabel_MouseDoubleClick;
            FrameOffsetZSlider.ValueChanged += FrameOffsetZSlider_ValueChanged;
            FrameOffsetZSlider.MouseUp += FrameOffsetZSlider_MouseUp;
            FrameOffsetZSlider.PreviewMouseUp += FrameOffsetZSlider_MouseUp;
            FrameOffsetZDecrementButton.Click += FrameOffsetZDecrementButton_Click;
            FrameOffsetZIncrementButton.Click += FrameOffsetZIncrementButton_Click;

            FrameOffsetXLabel.MouseDoubleClick += FrameOffsetXLabel_MouseDoubleClick;
            FrameOffsetXSlider.ValueChanged += FrameOffsetXSlider_ValueChanged;
            FrameOffsetXSlider.MouseUp += FrameOffsetXSlider_MouseUp;
            FrameOffsetXSlider.PreviewMouseUp += FrameOffsetXSlider_MouseUp;
            FrameOffsetXDecrementButton.Click += FrameOffsetXDecrementButton_Click;
            FrameOffsetXIncrementButton.Click += FrameOffsetXIncrementButton_Click;

            FrameOffsetYLabel.MouseDoubleClick += FrameOffsetYLabel_MouseDoubleClick;
            FrameOffsetYSlider.ValueChanged += FrameOffsetYSlider_ValueChanged;
            FrameOffsetYSlider.MouseUp += FrameOffsetYSlider_MouseUp;
            FrameOffsetYSlider.PreviewMouseUp += FrameOffsetYSlider_MouseUp;
            FrameOffsetYDecrementButton.Click += FrameOffsetYDecrementButton_Click;
            FrameOffsetYIncrementButton.Click += FrameOffsetYIncrementButton_Click;

            FrameOffsetRLabel.MouseDoubleClick += FrameOffsetRLabel_MouseDoubleClick;
            FrameOffsetRSlider.ValueChanged += FrameOffsetRSlider_ValueChanged;
            FrameOffsetRSlider.MouseUp += FrameOffsetRSlider_MouseUp;
            FrameOffsetRSlider.PreviewMouseUp += FrameOffsetRSlider_MouseUp;
            FrameOffsetRDecrementButton.Click += FrameOffsetRDecrementButton_Click;
            FrameOffsetRIncrementButton.Click += FrameOffsetRIncrementButton_Click;

            FrameOffsetHLabel.MouseDoubleClick += FrameOffsetHLabel_MouseDoubleClick;
            FrameOffsetHSlider.ValueChanged += FrameOffsetHSlider_ValueChanged;
            FrameOffsetHSlider.MouseUp += FrameOffsetHSlider_MouseUp;
            FrameOffsetHSlider.PreviewMouseUp += FrameOffsetHSlider_MouseUp;
            FrameOffsetHDecrementButton.Click += FrameOffsetHDecrementButton_Click;
            FrameOffsetHIncrementButton.Click += FrameOffsetHIncrementButton_Click;

            FrameOffsetDLabel.MouseDoubleClick += FrameOffsetDLabel_MouseDoubleClick;
            FrameOffsetDSlider.ValueChanged += FrameOffsetDSlider_ValueChanged;
            FrameOffsetDSlider.MouseUp += FrameOffsetDSlider_MouseUp;
            FrameOffsetDSlider.PreviewMouseUp += FrameOffsetDSlider_MouseUp;
            FrameOffsetDDecrementButton.Click += FrameOffsetDDecrementButton_Click;
            FrameOffsetDIncrementButton.Click += FrameOffsetDIncrementButton_Click;

            FrameOffsetDCenterLabel.MouseDoubleClick += FrameOffsetDCenterLabel_MouseDoubleClick;
            FrameOffsetDCenterSlider.ValueChanged += FrameOffsetDCenterSlider_ValueChanged;
            FrameOffsetDCenterSlider.MouseUp += FrameOffsetDCenterSlider_MouseUp;
            FrameOffsetDCenterSlider.PreviewMouseUp += FrameOffsetDCenterSlider_MouseUp;
            FrameOffsetDCenterDecrementButton.Click += FrameOffsetDCenterDecrementButton_Click;
            FrameOffsetDCenterIncrementButton.Click += FrameOffsetDCenterIncrementButton_Click;

            FrameOffsetDWidthLabel.MouseDoubleClick += FrameOffsetDWidthLabel_MouseDoubleClick;
            FrameOffsetDWidthSlider.ValueChanged += FrameOffsetDWidthSlider_ValueChanged;
            FrameOffsetDWidthSlider.MouseUp += FrameOffsetDWidthSlider_MouseUp;
            FrameOffsetDWidthSlider.PreviewMouseUp += FrameOffsetDWidthSlider_MouseUp;
            FrameOffsetDWidthDecrementButton.Click += FrameOffsetDWidthDecrementButton_Click;
            FrameOffsetDWidthIncrementButton.Click += FrameOffsetDWidthIncrementButton_Click;

            FrameOffsetFLabel.MouseDoubleClick += FrameOffsetFLabel_MouseDoubleClick;
            FrameOffsetFSlider.ValueChanged += FrameOffsetFSlider_ValueChanged;
            FrameOffsetFSlider.MouseUp += FrameOffsetFSlider_MouseUp;
            FrameOffsetFSlider.PreviewMouseUp += FrameOffsetFSlider_MouseUp;
            FrameOffsetFDecrementButton.Click += FrameOffsetFDecrementButton_Click;
            FrameOffsetFIncrementButton.Click += FrameOffsetFIncrementButton_Click;

            VignetteRLabel.MouseDoubleClick += VignetteRLabel_MouseDoubleClick;
            VignetteRSlider.ValueChanged += VignetteRSlider_ValueChanged;
            VignetteRSlider.MouseUp += VignetteRSlider_MouseUp;
            VignetteRSlider.PreviewMouseUp += VignetteRSlider_MouseUp;
            VignetteRDecrementButton.Click += VignetteRDecrementButton_Click;
            VignetteRIncrementButton.Click += VignetteRIncrementButton_Click;

            VignetteWLabel.MouseDoubleClick += VignetteWLabel_MouseDoubleClick;
            VignetteWSlider.ValueChanged += VignetteWSlider_ValueChanged;
            VignetteWSlider.MouseUp += VignetteWSlider_MouseUp;
            VignetteWSlider.PreviewMouseUp += VignetteWSlider_MouseUp;
            VignetteWDecrementButton.Click += VignetteWDecrementButton_Click;
            VignetteWIncrementButton.Click += VignetteWIncrementButton_Click;

            VignetteLLabel.MouseDoubleClick += VignetteLLabel_MouseDoubleClick;
            VignetteLSlider.ValueChanged += VignetteLSlider_ValueChanged;
            VignetteLSlider.MouseUp += VignetteLSlider_MouseUp;
            VignetteLSlider.PreviewMouseUp += VignetteLSlider_MouseUp;
            VignetteLDecrementButton.Click += VignetteLDecrementButton_Click;
            VignetteLIncrementButton.Click += VignetteLIncrementButton_Click;

            ResetFrameKeyframe.Click += ResetFrameKeyframe_Click;
            PreviousFrameKeyframe.Click += PreviousFrameKeyframe_Click;
            AddRemoveFrameKeyframeButton.Click += AddRemoveFrameKeyFrame_Click;
            NextFrameKeyframe.Click += NextFrameKeyframe_Click;

            // FlipImageLabel and ColonLabel share FlipImageLabel_MouseDoubleClick.
            FlipImageLabel.MouseDoubleClick += FlipImageLabel_MouseDoubleClick;
            // The flip check boxes react to Click, so setting IsChecked from code does not run
            // their handlers.
            HorizontalFlipCheckBox.Click += HorizontalFlipCheckBox_Click;
            VerticalFlipCheckBox.Click += VerticalFlipCheckBox_Click;

            MaskingComboBox.SelectionChanged += MaskingComboBox_SelectionChanged;
            MaskingLabel.MouseDoubleClick += MaskingLabel_MouseDoubleClick;
            // The masking numerator and denominator each have three paths, TextChanged on each
            // edit, LostFocus on leaving the box and KeyDown for keys the box does not consume,
            // each with its own handler.
            MaskingNumerator.TextChanged += MaskingNumText_TextChanged;
            MaskingNumerator.LostFocus += MaskingNumTextLostFocus;
            MaskingNumerator.KeyDown += MaskingNumTextKeyDown;
            ColonLabel.MouseDoubleClick += FlipImageLabel_MouseDoubleClick;
            MaskingDenominator.TextChanged += MaskingDenText_TextChanged;
            MaskingDenominator.LostFocus += MaskingDenLostFocus;
            MaskingDenominator.KeyDown += MaskingDenKeyDown;

            DefaultFR.Click += DefaultFR_Click;

            // Looks and presets
            ControlsCheckBoxLK.Click += ControlsCheckBoxLK_Click;
            LookComboBox.SelectionChanged += LookComboBox_SelectionChanged;
            LookLabel.MouseDoubleClick += InputCurveLabel_MouseDoubleClick;
            DefaultLK.Click += DefaultLK_Click;

            // NewPresetNameText_TextChanged runs on each edit of the name. Adding and deleting a
            // preset are separate buttons.
            NewPresetNameText.TextChanged += NewPresetNameText_TextChanged;
            DeletePresetButton.Click += DeletePresetButton_Click;
            AddNewPresetButton.Click += AddNewPresetButton_Click;
            // PresetsListBox_SelectionChanged also fires when the selection changes because a
            // preset is removed or selected from code.
            PresetsListBox.SelectionChanged += PresetsListBox_SelectionChanged;

            ResetAdjustmentsButton.MouseEnter += ResetAdjustmentsButton_MouseEnter;
            ResetAdjustmentsButton.MouseLeave += ResetAdjustmentsButton_MouseLeave;
            ResetAdjustmentsButton.Click += ResetAdjustmentsButton_Click;

            // Edit bin
            EditOpenFileButton.Click += EditOpenFileButton_Click;
            // The edit button and the list's EditListBoxAddTitle entry share
            // AddTitleMenuItem_Click, and the two import entries share EditOpenFileButton_Click.
            EditAddTitleButton.Click += AddTitleMenuItem_Click;

            EditClearAllButton.Click += EditClearAllButton_Click;
            EditClearAllButton.MouseEnter += EditClearAllButton_MouseEnter;
            EditClearAllButton.MouseLeave += EditClearAllButton_MouseLeave;
            DeleteEditClipButton.Click += DeleteEditClipButton_Click;
            DeleteEditClipButton.MouseEnter += DeleteEditClipButton_MouseEnter;
            DeleteEditClipButton.MouseLeave += DeleteEditClipButton_MouseLeave;

            EditListBox.SelectionChanged += EditListBox_SelectionChanged;
            // During a drag over the list, DragEnter comes once, DragOver repeats while the
            // pointer moves, and then either DragLeave or Drop ends the sequence, never both.
            EditListBox.DragEnter += EditListBox_DragEnter;
            EditListBox.DragOver += EditListBox_DragOver;
            EditListBox.DragLeave += EditListBox_DragLeave;
            EditListBox.Drop += EditListBox_Drop;
            // As on the expander, MouseDoubleClick is raised separately on each control along the
            // route, so a double click on an item also raises it on the list.
            EditListBox.MouseDoubleClick += EditListBox_MouseDoubleClick;
            EditListBox.SizeChanged += EditListBox_SizeChanged;
            EditListBox.KeyDown += EditListBox_KeyDown;
            EditListBox.PreviewKeyDown += EditListBox_PreviewKeyDown;
            // The handler named EditListBox_MouseMove is attached to the tunnelling
            // PreviewMouseMove. It therefore sees each move over the list before the items do,
            // alongside the tunnelling left-button down and up.
            EditListBox.PreviewMouseLeftButtonDown += EditListBox_PreviewMouseLeftButtonDown;
            EditListBox.PreviewMouseLeftButtonUp += EditListBox_PreviewMouseLeftButtonUp;
            EditListBox.PreviewMouseMove += EditListBox_MouseMove;

            EditListBoxImportFiles.Click += EditOpenFileButton_Click;
            EditListBoxAddTitle.Click += AddTitleMenuItem_Click;

            // Media player surfaces and playlist view
            importMediaPlayerBorder.Loaded += importMediaPlayerBorder_Loaded;
            importMediaPlayerBorder.SizeChanged += importMediaPlayerBorder_SizeChanged;
            mediaPlayerBorder.Loaded += mediaPlayerBorder_Loaded;
            mediaPlayerBorder.SizeChanged += mediaPlayerBorder_SizeChanged;

            PlaylistUIControlGrid.Loaded += PlaylistUIControlGrid_Loaded;
            // This button and LoadTemplateMenuItem load templates through different handlers.
            LoadTemplateButton.Click += LoadTemplateButton_Click;

            // The playlist border is wired to handlers named PlayListUIControlWindow rather than
            // after the border.
            PlaylistUIControlBorder.Loaded += PlayListUIControlWindow_Loaded;
            PlaylistUIControlBorder.MouseMove += PlayListUIControlWindow_MouseMove;
            // The left-button down and up handlers are separate from MouseMove. If the pointer is
            // released outside the border without mouse capture, the border gets no up event.
            PlaylistUIControlBorder.MouseLeftButtonDown += PlayListUIControlWindow_MouseLeftButtonDown;
            PlaylistUIControlBorder.MouseLeftButtonUp += PlayListUIControlWindow_MouseLeftButtonUp;
            // The drag handlers see the same DragEnter, DragOver, then DragLeave or Drop sequence
            // as the edit list.
            PlaylistUIControlBorder.DragEnter += PlayListUIControlWindow_DragEnter;
            PlaylistUIControlBorder.DragLeave += PlayListUIControlWindow_DragLeave;
            PlaylistUIControlBorder.DragOver += PlayListUIControlWindow_DragOver;
            PlaylistUIControlBorder.Drop += PlayListUIControlWindow_Drop;
            PlaylistUIControlBorder.SizeChanged += PlayListUIControlWindow_SizeChanged;
            // MouseLeave is raised on the border when the pointer leaves it, which is separate
            // from DragLeave during a drag.
            PlaylistUIControlBorder.MouseLeave += PlayListUIControlWindow_MouseLeave;
            // Right-button down and up have their own handlers, distinct from the cut, copy and
            // paste items wired by ConnectPlayListContextMenu.
            PlaylistUIControlBorder.MouseRightButtonDown += PlayListUIControlWindow_MouseRightButtonDown;
            PlaylistUIControlBorder.MouseRightButtonUp += PlayListUIControlWindow_MouseRightButtonUp;

            // The scroll bars raise ValueChanged for user scrolling and for Value set from code,
            // so code that moves them also runs these handlers.
            scrollBarPlayListUIControlHorizontal.ValueChanged += scrollBarPlayListUIControlHorizontal_ValueChanged;
            scrollBarPlayListUIControlVertical.ValueChanged += scrollBarPlayListUIControlVertical_ValueChanged;
        }

        // The header grid of the conversion details expander has no name of its own.
        private void ConnectConversionDetailsHeader(Grid headerGrid)
        {
            // A left press on the header raises PreviewMouseLeftButtonDown first, on the way down,
            // and MouseLeftButtonDown afterwards on the way up. Grid_MouseLeftButtonDown is
            // skipped if an element inside the header marks the press handled.
            headerGrid.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            headerGrid.PreviewMouseLeftButtonDown += Grid_PreviewMouseLeftButtonDown;
        }

        // Context menu of the playlist view: cut, copy and paste.
        private void ConnectPlayListContextMenu(MenuItem cutItem, MenuItem copyItem, MenuItem pasteItem)
        {
            // Each item gets one Click handler. Calling this method twice for the same items would
            // make each click run its handler twice.
            cutItem.Click += PlayListUIControlWindowContextualMenuItemCut_Click;
            copyItem.Click += PlayListUIControlWindowContextualMenuItemCopy_Click;
            pasteItem.Click += PlayListUIControlWindowContextualMenuItemPaste_Click;
        }
    }
}
