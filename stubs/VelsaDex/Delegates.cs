// Stands in for the video engine (VelsaDex CFMediaPlayer): the callback delegate types the editor hands to it.
namespace VelsaDex
{
    public delegate void CFMediaPlayerProcedureDelegate();
    public delegate void CFMediaPlayer_double_ProcedureDelegate(double value);
    public delegate void CFMediaPlayer_uint32_t_ProcedureDelegate(uint value);
    public unsafe delegate void CFMediaPlayer_voidptr_ProcedureDelegate(void* pointer);
    public unsafe delegate void CFMediaPlayer_ExtractAssetEditingPlayListNotification_ProcedureDelegate(void* primaryEntryAddress, int playListType);
    public delegate void CFMediaPlayer_FileNameQuery_ProcedureDelegate(string fileName, ref string newFileName);
    public delegate void CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate(string fontPath, string osSpecificFontToken, ref string newFontPath, ref string newOSSpecificFontToken);
    public unsafe delegate void CFMediaPlayer_ImagePropertiesQuery_ProcedureDelegate(string filename, uint* width, uint* height, int* cSpcEnum, int* bdEnum, uint* numAC, uint* imgBufferSize, int* error);
    public unsafe delegate void CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate(string filename, void* pixelBuffer, uint width, uint height, int cSpcEnum, int bdEnum, uint numAC, uint pixelBufferSize, int* error);
}
