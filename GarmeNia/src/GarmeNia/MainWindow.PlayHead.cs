/*
 * Moves the source playhead to clipFrameIndex when the asset being edited is a storyboard source
 * video. It then redraws the source timeline, playlist control and player, refreshes the edit UI
 * and metadata, and updates the timecode; other asset types are left untouched.
 */
using VelsaDex;

namespace GarmeNia
{
    public partial class MainWindow
    {
        private unsafe void UpdatePlayHeadPosition()
        {
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged p = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
            if (p != null)
            {
                double normalizedPlayHeadLocation = 0;
                p.MapSourceFrameIndexToNormalizedPlaybackLocation(clipFrameIndex, &normalizedPlayHeadLocation);

                playListAssetEditing.SetNormalizedPlayHeadLocation(normalizedPlayHeadLocation);
                sourceTemporalControl.VisualizeCurrentState();

                // Update playlist control
                playListUIControl.VisualizeSync();
                mediaPlayer.RefreshVideo();
                UpdateEditUI(true);
                UpdateMetadata();

                // Only the Program monitor copies the playlist frame index into playListFrameIndex
                // before UpdateTimecode runs.
                if (MonitorState.Program == monitorState)
                {
                    uint _playListFrameIndex = 0;
                    playList.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    playListFrameIndex = _playListFrameIndex;
                }

                UpdateTimecode();
            }
        }
    }
}
