/*
 * Holds the input file name, output file name and transcode settings for one conversion. Each
 * value can be supplied through one of the three constructors or replaced later by its setter. Any
 * value left unset stays null.
 */
using System.Windows;

namespace GarmeNia
{  
    public class ManagedConverter
    {
        string inputFileName;
        string outputFileName;
        TranscodeSettings settings;

        public ManagedConverter()
        {
            ;
        }

        public ManagedConverter(string iName, string oName)
        {
            inputFileName = iName;
            outputFileName = oName;
        }
        
        public ManagedConverter(string iName, string oName, TranscodeSettings set)
        {
            inputFileName = iName;
            outputFileName = oName;
            settings = set;
        }

        public void SetInput(string iName)
        {
            inputFileName = iName;
        }
        
        public void SetOutput(string oName)
        {
            outputFileName = oName;
        }

        public void SetSettings(TranscodeSettings set)
        {
            settings = set;
        }
    }

}
