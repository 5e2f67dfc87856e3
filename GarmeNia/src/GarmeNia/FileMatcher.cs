/*
 * Finds the other-eye partner of a stereo video or photo by its name, its folder layout and its
 * MP4 header data. PatternMatch handles only names starting with 3D_. It clears the shared state
 * and climbs up to three folders above the source. From there AddFiles gathers left- and right-eye
 * candidates into m_listLeft and m_listRight, reading header stats for each through GetStats.
 * ProcessFiles then sorts both lists by timestamp and marks series, gaps and Match links.
 * MatchFiles picks the first partner of the source and stores it for the MatchFound, LeftFile,
 * RightFile and MatchPair getters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;

namespace GarmeNia
{
    ///<summary>
    /// Class radimentary to match files corresponding to the same video for eg
    /// L0004568 & R0004568 -> L => Left eye, R => Right Eye
    /// </summary>
    public class FileMatcher
    {
        /// <summary>
        /// Path of the file to pair. MatchFiles compares it with FileInfo.FullName strings, so it
        /// must be given in that same full form, or no list entry will equal it.
        /// </summary>
        private string m_sSourcePath;
        /// <summary>
        /// Holds the other-eye file of the last found pair. PatternMatch does not clear it, so
        /// after a failed run it still holds the previous pair.
        /// </summary>
        private string m_sMatchPair;
        //m_sLeftFile points to filesystem location of left eye
        //m_sRightFile points to filesystem location of right eye
        private bool m_bMatchFound;
        /// <summary>
        /// Both paths are overwritten only on success. The LeftFile and RightFile getters hide
        /// older values by checking m_bMatchFound.
        /// </summary>
        private string m_sLeftFile;
        private string m_sRightFile;
        /// <summary>
        /// Number of parent folders PatternMatch actually climbed, from 0 to 3. It is fewer than 3
        /// when the path runs out of parents.
        /// </summary>
        private int iDepth;
        /// <summary>
        /// Entries are lower case, and every lookup lower-cases the extension first, so .MP4 and
        /// .mp4 both pass.
        /// </summary>
        private List<string> SupportedExtensions = new List<string>() { ".mp4", ".jpg", ".mov" };
	    enum Eye {Left='R', Right='S'};

            //Heavy Weight: File list populated.
            private List<FileDescriptor> m_listLeft = new List<FileDescriptor>();
            /// <summary>
            /// Filled by AddFiles or FallBackDirectoryMatch, sorted and annotated by ProcessFiles,
            /// then scanned by MatchFiles. PatternMatch clears both lists at the start of each run.
            /// A file can land in both lists, or twice in one list, when several name patterns fit
            /// it.
            /// </summary>
            private List<FileDescriptor> m_listRight = new List<FileDescriptor>();

        /// <summary>
        /// Setting the path immediately reruns the whole scan and match, so this setter does disk
        /// I/O and replaces all result state.
        /// </summary>
        public string SourcePath { set { m_sSourcePath = value; PatternMatch(); } }
        /// <summary>
        /// Holds the other eye's file from the last successful match. Check MatchFound first,
        /// because a later failed run leaves this value unchanged.
        /// </summary>
        public string MatchPair { get { return m_sMatchPair; } }
        public bool MatchFound { get { return m_bMatchFound; } }
        /// <summary>
        /// Returns an empty string rather than an older path when the last run found no pair.
        /// </summary>
        public string LeftFile { get { if (m_bMatchFound) return m_sLeftFile; else return ""; } }
        public string RightFile { get { if(m_bMatchFound) return m_sRightFile; else return ""; } }



        //class constructor
        public FileMatcher(string sPath)
        {
            // Stores the path only. No scan happens until PatternMatch is called or SourcePath is
            // set.
            m_sSourcePath = sPath;
        }


        //function initiates process of matching. return true of their is a match 
        public bool PatternMatch()
        {
            // Result state is reset before the early return below, so a name without the 3D_
            // prefix leaves MatchFound false and LeftFile and RightFile empty.
            iDepth = 0;
            m_bMatchFound = false;
            m_listLeft.Clear();
            m_listRight.Clear();
            string sFileName = Path.GetFileNameWithoutExtension(m_sSourcePath);


            string sCurrentDir = m_sSourcePath;
            // Only source names starting with 3D_, in any case, are processed. Every other name
            // returns false before the disk is touched.
            if (sFileName.StartsWith("3D_", StringComparison.OrdinalIgnoreCase))
            {
                // iDepth is reset on each call, so every call climbs at most 3 levels. The scan
                // then starts that far up the tree, from the file's own path.
                while (iDepth<3)
                {
                    // Example: C:\a\b\c\3D_L0001.MP4 gives C:\a\b\c, then C:\a\b, then C:\a. The
                    // scan root becomes C:\a, and the source's own folder lies at level 2 of the
                    // walk. A root path yields null and ends the climb early.
                    string sParent = Path.GetDirectoryName(sCurrentDir);
                    if (sParent != null)
                    {
                        sCurrentDir = sParent;
                        iDepth++;
                    }
                    else
                        break;
                }

            }
            else
                return false;

            // Walks from the climbed folder down to level 3, so sibling and cousin folders of the
            // source within that range are searched for partners.
            AddFiles(new DirectoryInfo(sCurrentDir), 0);

            // Must run after AddFiles, so that GetStats has already filled the timestamps used for
            // sorting.
            ProcessFiles();

            // Runs last on the filled and annotated lists; only this step can set m_bMatchFound.
            MatchFiles();

            return m_bMatchFound;

        }

        /// <summary>
        /// Collects candidate files from dir and recurses into subfolders while level is below 3.
        /// Each descriptor is tagged with its depth, so MatchFiles only pairs files found at the
        /// same depth. Each call has its own try, so a failing subfolder does not stop its
        /// siblings. A failure inside dir itself drops the rest of dir's files and subfolders.
        /// </summary>
        private void AddFiles(DirectoryInfo dir, int level)
        {
            try
            {
                List<FileInfo> files = new List<FileInfo>();
                // The patterns overlap. A file such as L0001L.mp4 is returned by both L*.* and
                // *L.*, so it is added twice.
                files.AddRange(dir.GetFiles("3D_*.*"));
                files.AddRange(dir.GetFiles("L*.*"));
                files.AddRange(dir.GetFiles("R*.*"));
                // support for right eye naming convention used by GP3 prototypes
                files.AddRange(dir.GetFiles("*L.*"));
                files.AddRange(dir.GetFiles("*R.*"));
                // support for right eye naming convention used by GP3 Black
                files.AddRange(dir.GetFiles("3L*.*"));
                files.AddRange(dir.GetFiles("3R*.*"));
                foreach (FileInfo file in files)
                {
                    // Support for new naming convention, allow both .jpg and .mp4
                    string ext = Path.GetExtension(file.Name);
            
                    // The wildcard searches are broad; this keeps only .mp4, .jpg and .mov files.
                    if (SupportedExtensions.Contains(ext.ToLower()))
                    {
                        // Two descriptors are made because one name can pass both the left and the
                        // right test, for example L0001R. Each list needs its own object to carry
                        // its own series and Match state.
                        FileDescriptor item = new FileDescriptor();
                        FileDescriptor item1 = new FileDescriptor();
    
                        string sFileName = Path.GetFileNameWithoutExtension(file.Name);
                        // Left-eye forms are an L prefix, a 3L prefix, a 3D_L prefix or an L
                        // suffix, all ignoring case. The right-eye test below runs independently
                        // of this one.
                        if (sFileName.StartsWith("3D_L", StringComparison.OrdinalIgnoreCase) || sFileName.StartsWith("L", StringComparison.OrdinalIgnoreCase) || sFileName.EndsWith("L", StringComparison.OrdinalIgnoreCase)|| sFileName.StartsWith("3L", StringComparison.OrdinalIgnoreCase))
                        {
                            item.sFileName = file.FullName;
                            item.sDirectory = file.DirectoryName;
                            item.iLevel = level;
                            // Fills timestamp, duration and size from the MP4 header. Files whose
                            // first bytes do not have the expected MP4 layout keep the
                            // descriptor's starting values.
                            GetStats(item);
    			            m_listLeft.Add(item);
                        }
                        // Support for new naming convention
                        if (sFileName.StartsWith("3D_R", StringComparison.OrdinalIgnoreCase) || sFileName.StartsWith("R", StringComparison.OrdinalIgnoreCase) || sFileName.EndsWith("R", StringComparison.OrdinalIgnoreCase) || sFileName.StartsWith("3R", StringComparison.OrdinalIgnoreCase))
                        {
                            item1.sFileName = file.FullName;
                            item1.sDirectory = file.DirectoryName;
                            item1.iLevel = level;
                            GetStats(item1);
    			            m_listRight.Add(item1);
                        }
                    }
    	        }

                // Levels 0 to 3 are scanned, four folder levels in all; deeper folders are
                // ignored.
                if (level<3)
                {
                    DirectoryInfo[] subDirs = dir.GetDirectories();
                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        AddFiles(subDir, level + 1);
                    }
                }
            }
            catch (Exception)
            {
                // Errors such as denied access are ignored, and the lists keep whatever was added
                // before the failure.
                ; //ok
            }
        }
        // This uses the old Left/Right directory approach
        private void FallBackDirectoryMatch()
        {
            // Pairs files through sibling eye folders instead of scanning a tree. The source's own
            // folder is tested first for left-folder names, then for right-folder names. A file in
            // it is added to both lists only when its generated partner exists in the paired
            // folder. Both tests run, so a folder name holding both a left and a right token is
            // processed twice.
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(m_sSourcePath));
            try
            {
                if (dir.Name.ToLower().Contains("left") ||
                    dir.Name.ToUpper().Contains("SLV_L") ||
                    dir.Name.ToUpper().Contains("S3D_L") ||
                    dir.Name.ToUpper().Contains("G_3D_L"))
                {
                    // The path is lower-cased for the left-to-right swap, then upper-cased for the
                    // token swaps, so pairDirName ends up all upper case. For example,
                    // C:\Clips\Left becomes C:\CLIPS\RIGHT. Replace works on the whole path, so
                    // every "left" in parent folders is swapped too. File.Exists then finds the
                    // partner only where path lookup ignores case.
                    string pairDirName = dir.FullName.ToLower().Replace("left", "right");
                    pairDirName = pairDirName.ToUpper().Replace("SLV_L", "MST_R");
                    // support for right eye naming convention used by GP3 prototypes
                    pairDirName = pairDirName.ToUpper().Replace("S3D_L", "M3D_R");
                    // support for right eye naming convention used by GP3 Black
                    pairDirName = pairDirName.ToUpper().Replace("G_3D_L", "G_3D_R");
                    List<FileInfo> files = new List<FileInfo>();
                    // Only files in this folder that share the source's extension are considered.
                    files.AddRange(dir.GetFiles("*" + Path.GetExtension(m_sSourcePath)));
                    foreach (FileInfo file in files)
                    {
                        FileDescriptor item = new FileDescriptor();
                        FileDescriptor pairitem = new FileDescriptor();
                        // GenerateMatchingShortFileName returns the bare name when no eye rule
                        // fits. Comparing against the name without extension therefore drops files
                        // that have no partner form.
                        string newFileName = GenerateMatchingShortFileName(file.Name);
                        if (newFileName != null && newFileName != Path.GetFileNameWithoutExtension(file.Name))
                        {
                            newFileName = Path.Combine(pairDirName, newFileName);
                            if (File.Exists(newFileName))
                            {
                                item.sDirectory = dir.FullName;
                                // Level 0 is used on both sides, so the level check in MatchFiles
                                // passes for fallback pairs.
                                item.iLevel = 0;
                                item.sFileName = file.FullName;
                                GetStats(item);
                                m_listLeft.Add(item);
                                pairitem.sDirectory = pairDirName;
                                pairitem.sFileName = newFileName;
                                pairitem.iLevel = 0;
                                GetStats(pairitem);
                                m_listRight.Add(pairitem);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                if (dir.Name.ToLower().Contains("right") ||
                    dir.Name.ToUpper().Contains("MST_R") ||
                    dir.Name.ToUpper().Contains("M3D_R") ||
                    dir.Name.ToUpper().Contains("G_3D_R"))
                {
                    // Mirror of the left branch: here the source folder holds right-eye files, and
                    // each partner is looked up in the left folder.
                    string pairDirName = dir.FullName.ToLower().Replace("right", "left");
                    pairDirName = pairDirName.ToUpper().Replace("MST_R", "SLV_L");
                    // support for right eye naming convention used by GP3 prototypes
                    pairDirName = pairDirName.ToUpper().Replace("M3D_R", "S3D_L");
                    // support for right eye naming convention used by GP3 Black
                    pairDirName = pairDirName.ToUpper().Replace("G_3D_R", "G_3D_L");
                    List<FileInfo> files = new List<FileInfo>();
                    files.AddRange(dir.GetFiles("*" + Path.GetExtension(m_sSourcePath)));
                    foreach (FileInfo file in files)
                    {
                        FileDescriptor item = new FileDescriptor();
                        FileDescriptor pairitem = new FileDescriptor();
                        string newFileName = GenerateMatchingShortFileName(file.Name);
                        if (newFileName != null && newFileName != Path.GetFileNameWithoutExtension(file.Name))
                        {
                            newFileName = Path.Combine(pairDirName, newFileName);
                            if (File.Exists(newFileName))
                            {
                                // The file found in this folder goes to m_listRight and its
                                // generated partner to m_listLeft, which keeps each list
                                // eye-specific.
                                pairitem.sFileName = file.FullName;
                                GetStats(pairitem);
                                m_listRight.Add(pairitem);
                                item.sDirectory = pairDirName;
                                item.sFileName = newFileName;
                                item.iLevel = 0;
                                GetStats(item);
                                m_listLeft.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
        }
        /// <summary>
        /// Finds the partner of the source file itself. The source is first looked for in
        /// m_listLeft and paired with the first right entry that passes. Only if that finds nothing
        /// is it looked for in m_listRight. Candidates are tried in the timestamp order that
        /// ProcessFiles left, and the first one that passes wins.
        /// </summary>
        private void MatchFiles()
        {
	        try 
	        {
                DirectoryInfo dirFinal = new DirectoryInfo(Path.GetDirectoryName(m_sSourcePath));

                string dirName = dirFinal.Name.ToUpper();
		        List<FileInfo> files = new List<FileInfo>();
                string sExt = Path.GetExtension(m_sSourcePath);
                foreach(FileDescriptor leftFile in m_listLeft)
                {
                    // CompareTo is a culture-aware string comparison. Only the entry equal to the
                    // source path is paired here; every other left entry is skipped.
                    if(leftFile.sFileName.CompareTo(m_sSourcePath)!=0)
                    {
                       continue;
                    }

                   foreach(FileDescriptor rightFile in m_listRight)
                   {
                       // Short-circuit order matters. DirectoryMatch runs only after the levels
                       // agree, and it sets bBawaNaming on both descriptors, which the MP4 test
                       // below then reads.
                       if (leftFile.iLevel != rightFile.iLevel ||
                           !DirectoryMatch(leftFile, rightFile) ||
                           !FileNameMatch(leftFile.sFileName, rightFile.sFileName) ||
                           leftFile.iHeight != rightFile.iHeight ||
                           leftFile.iWidth != rightFile.iWidth
                           )
                       {
                           continue;
                       }
                       // Because && binds tighter than ||, the timestamp window applies only when
                       // both files have bBawaNaming set. The duration window applies to every MP4
                       // pair. Example: a left timestamp of 100 with a right of 102 lies inside
                       // 97..103 and passes, while 103 fails. Left 10.0 s with right 11.5 s
                       // passes, while right 12.0 s fails.
                       if (sExt.ToUpper() == ".MP4" &&
                           (leftFile.bBawaNaming && rightFile.bBawaNaming &&
                           !(leftFile.uiTimeStamp - 3 < rightFile.uiTimeStamp && rightFile.uiTimeStamp < leftFile.uiTimeStamp + 3) ||
                           (leftFile.fDuration - 2 >= rightFile.fDuration) ||
                           (rightFile.fDuration >= leftFile.fDuration + 2)))
                       {
                           continue;
                       }

                       m_bMatchFound = true;
                       m_sLeftFile = leftFile.sFileName;
                       m_sRightFile = rightFile.sFileName;

                       // MatchPair always names the other eye's file: the right file here, and the
                       // left file in the second loop.
                       m_sMatchPair = rightFile.sFileName;
                        return;
                   }


               }

               // Reached only when the source is not in the left list or found no passing right
               // partner. Here the candidate tests are level, folder, name and, for MP4 files, the
               // timing windows.
               foreach(FileDescriptor rightFile in m_listRight)
               {
                    if(rightFile.sFileName.CompareTo(m_sSourcePath)!=0)
                    continue;

                   foreach(FileDescriptor leftFile in m_listLeft)
                   {
                       if (leftFile.iLevel != rightFile.iLevel ||
                           !DirectoryMatch(leftFile, rightFile) ||
                           !FileNameMatch(leftFile.sFileName, rightFile.sFileName))
                       {
                           continue;
                       }
                       if (sExt.ToUpper() == ".MP4" &&
                           (leftFile.bBawaNaming && rightFile.bBawaNaming &&
                           !(leftFile.uiTimeStamp -3 < rightFile.uiTimeStamp && rightFile.uiTimeStamp < leftFile.uiTimeStamp +3) ||
                           (leftFile.fDuration - 2 >= rightFile.fDuration) ||
                           (rightFile.fDuration >= leftFile.fDuration + 2)))
                           continue;


           		        m_bMatchFound = true;
		                m_sRightFile = rightFile.sFileName;
                        m_sLeftFile = leftFile.sFileName;

                        m_sMatchPair = leftFile.sFileName;
                        return;
                   }
                }
	        }
	        catch(Exception e) 
	        {
		        // Any exception ends the search with m_bMatchFound still false, as PatternMatch
		        // left it.
		        ; //do nothing.
            }

        }
        /// <summary>
        /// Two eye files belong together when their folders share a parent, e.g. D:\DCIM\100G3D_L
        /// and D:\DCIM\100G3D_R, or when both sit in one folder. If the left folder contains three
        /// digits followed by G3D_L (case-sensitive), the right folder must contain three digits
        /// and G3D_R. In that case both get bBawaNaming set as a side effect; the digits need not
        /// be equal. An exception returns true.
        /// </summary>
        private bool DirectoryMatch(FileDescriptor leftFile, FileDescriptor rightFile)
        {
            try
            {
                string sLeft = Path.GetDirectoryName(leftFile.sDirectory);
                string sRight = Path.GetDirectoryName(rightFile.sDirectory);
                if (sLeft != sRight)
                {
                    return false;
                }

                Match match = Regex.Match(leftFile.sDirectory, @"\d{3}G3D_L");
                if (match.Success)
                {
                    leftFile.bBawaNaming = true;

                    match = Regex.Match(rightFile.sDirectory, @"\d{3}G3D_R");
                    if (match.Success)
                    {
                        rightFile.bBawaNaming = true;

                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception)
            {
                ;
            }
            return true;
        }
        /// <summary>
        /// Decides whether two paths name the same shot for the two eyes. The left extension must
        /// be supported, and both extensions must be identical in a case-sensitive comparison, so
        /// .MP4 and .mp4 do not pair. Each name rule compares what is left after removing the eye
        /// marker, ignoring case: L0004568 and R0004568 both reduce to 0004568. Errors return
        /// false.
        /// </summary>
        private bool FileNameMatch(string sLeftFile, string sRightFile)
        {
            try
	        {

                string t1 = Path.GetExtension(sLeftFile);
                if (!SupportedExtensions.Contains(t1.ToLower()))
                {
                    return false;
                }
                string t2 = Path.GetExtension(sRightFile);
                if (t1 != t2)
                {
                    return false;
                }

                string sFiL = Path.GetFileNameWithoutExtension(sLeftFile);
                string sFiR = Path.GetFileNameWithoutExtension(sRightFile);


                // A 3D_L name fails the plain L prefix test, so it needs this rule of its own.
                if (sFiL.StartsWith("3D_L", StringComparison.OrdinalIgnoreCase) && sFiR.StartsWith("3D_R", StringComparison.OrdinalIgnoreCase) && sFiL.Substring(4).Equals(sFiR.Substring(4), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (sFiL.StartsWith("L", StringComparison.OrdinalIgnoreCase) && sFiR.StartsWith("R", StringComparison.OrdinalIgnoreCase) && sFiL.Substring(1).Equals(sFiR.Substring(1), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (sFiL.StartsWith("3L", StringComparison.OrdinalIgnoreCase) && sFiR.StartsWith("3R", StringComparison.OrdinalIgnoreCase) && sFiL.Substring(2).Equals(sFiR.Substring(2), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                // Suffix rule: 0001L and 0001R both become 0001 once the last character is
                // removed.
                if (sFiL.EndsWith("L", StringComparison.OrdinalIgnoreCase) && sFiR.EndsWith("R", StringComparison.OrdinalIgnoreCase) && sFiL.Remove(sFiL.Length - 1).Equals(sFiR.Remove(sFiR.Length - 1), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

	        }
	        catch(Exception)
	        {
		        ;
            }

            return false;
        }
        /// <summary>
        /// Builds the other eye's file name, extension included, from a name in either eye's form.
        /// An unsupported extension gives null. When no rule applies, the result is the name
        /// without extension, and callers use that to detect the case. A name that fits both a left
        /// and a right rule ends with the right-to-left flip: L001R.mp4 first becomes R001R.mp4,
        /// then L001L.mp4.
        /// </summary>
        private string GenerateMatchingShortFileName(string fileName)
        {
            string newFileName = null;
            // Support for new naming convention, allow .mp4, jpg
            string ext = Path.GetExtension(fileName);
            if (!SupportedExtensions.Contains(ext.ToLower()))
            {
                return null;
            }
            string sFileWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
   
            newFileName = sFileWithoutExtension;


	        // Example: 3D_L0001.mp4 becomes 3D_R0001.mp4, and L0004568.MP4 becomes R0004568.MP4.
	        // The extension keeps its original case.
	        if (sFileWithoutExtension.StartsWith("3D_L",StringComparison.OrdinalIgnoreCase)) 
            {
                newFileName = "3D_R" + sFileWithoutExtension.Substring(4) + ext;
            }
            else if (sFileWithoutExtension.StartsWith("L",StringComparison.OrdinalIgnoreCase)) 
            {
                newFileName = "R" + sFileWithoutExtension.Substring(1) + ext;
            }
            else if (sFileWithoutExtension.EndsWith("L",StringComparison.OrdinalIgnoreCase)) 
            {
                // The suffix test runs before the 3L prefix test, so 3L0L becomes 3L0R rather than
                // 3R0L.
                newFileName = sFileWithoutExtension.Substring(0,sFileWithoutExtension.Length - 1) + "R" + ext;
            }
            else if (sFileWithoutExtension.StartsWith("3L",StringComparison.OrdinalIgnoreCase)) 
            {
                newFileName = "3R" + sFileWithoutExtension.Substring(2, sFileWithoutExtension.Length-2) + ext;
            }
            // Support for new naming convention 
            if (sFileWithoutExtension.StartsWith("3D_R",StringComparison.OrdinalIgnoreCase)||  
                sFileWithoutExtension.StartsWith("R", StringComparison.OrdinalIgnoreCase)||
                sFileWithoutExtension.EndsWith("R", StringComparison.OrdinalIgnoreCase) || 
                sFileWithoutExtension.StartsWith("3R", StringComparison.OrdinalIgnoreCase)) 
            {
                // flip L and R if this is for the right eye ("reverse match")
                if (sFileWithoutExtension.StartsWith("3D_R", StringComparison.OrdinalIgnoreCase))
                {
                    newFileName = "3D_L" + sFileWithoutExtension.Substring(4) + ext;
                }
                else if (sFileWithoutExtension.StartsWith("R", StringComparison.OrdinalIgnoreCase))
                {
                    newFileName = "L" + sFileWithoutExtension.Substring(1) + ext;
                }
                else if (sFileWithoutExtension.EndsWith("R", StringComparison.OrdinalIgnoreCase))
                {
                    newFileName = sFileWithoutExtension.Substring(0, sFileWithoutExtension.Length - 1) + "L" + ext;
                }
                else if (sFileWithoutExtension.StartsWith("3R", StringComparison.OrdinalIgnoreCase))
                {
                    newFileName = "3L" + sFileWithoutExtension.Substring(2, sFileWithoutExtension.Length - 2) + ext;
                }
            }
            return newFileName;
        }
 
        /// <summary>
        /// Reads the first 1024 bytes. When they hold an ftyp box followed by a moov box, it walks
        /// the moov children from byte 40, looking for mvhd and the first trak's tkhd. Files under
        /// 1024 bytes, or with any other layout, leave the descriptor's stats unchanged.
        /// </summary>
        private void GetStats(FileDescriptor item)
        {
            string sFileName = item.sFileName;
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                fs = new System.IO.FileStream(sFileName, System.IO.FileMode.Open ,System.IO.FileAccess.Read ,System.IO.FileShare.Read);
                if (fs == null)
		            return;

                if (fs.Length < 1024)
		            return;

                br = new System.IO.BinaryReader(fs);

                byte[] MP4data = new byte[1024];

                br.Read(MP4data, 0, 1024);

                // ftyp must occupy bytes 4-7 and moov bytes 36-39, which means the ftyp box is
                // exactly 32 bytes long.
                if ((MP4data[4] == 'f') && (MP4data[5] == 't') && (MP4data[6] == 'y') && (MP4data[7] == 'p') &&
                    (MP4data[36] == 'm') && (MP4data[37] == 'o') && (MP4data[38] == 'o') && (MP4data[39] == 'v'))
                {
                    uint atom_size;
                    uint offset=40;

                    // Box sizes are big-endian 32-bit values. Offset 40 is the header of the first
                    // child box inside moov.
                    atom_size = ((uint)MP4data[offset] << 24 |
                        (uint)MP4data[offset + 1] << 16 |
                        (uint)MP4data[offset + 2] << 8 |
                        MP4data[offset + 3]);
                    // A zero size ends the walk. Fields up to offset+89 are read, so an index past
                    // byte 1023 throws and is caught below, leaving fields already set in place.
                    while (atom_size > 0 && offset < 1024)
                    {
                        if ((MP4data[offset + 4] == 'm') && (MP4data[offset + 5] == 'v') && (MP4data[offset + 6] == 'h') && (MP4data[offset + 7] == 'd'))
                        {
                            // In a version 0 mvhd, bytes 16-19 after the box start hold the
                            // modification time, 20-23 the timescale and 24-27 the duration.
                            // fDuration is therefore in seconds: a duration of 90000 at timescale
                            // 1000 gives 90.0.
                            item.uiTimeStamp = ((uint)MP4data[offset + 16] << 24 |
                                (uint)MP4data[offset + 17] << 16 |
                                (uint)MP4data[offset + 18] << 8 |
                                MP4data[offset + 19]);
                            item.fDuration = (float)((uint)MP4data[offset + 24] << 24 |
                                (uint)MP4data[offset + 25] << 16 |
                                (uint)MP4data[offset + 26] << 8 |
                                MP4data[offset + 27]) /
                                ((uint)MP4data[offset + 20] << 24 |
                                (uint)MP4data[offset + 21] << 16 |
                                (uint)MP4data[offset + 22] << 8 |
                                MP4data[offset + 23]);
                        }
                        if ((MP4data[offset + 4] == 't') && (MP4data[offset + 5] == 'k') &&
                            (MP4data[offset + 6] == 'h') && (MP4data[offset + 7] == 'd'))
                        {
                            // In a version 0 tkhd, width and height are 16.16 fixed-point values
                            // at bytes 84 and 88. Only the two integer-part bytes are read, so
                            // 1920.0 gives 1920. The walk stops at this first tkhd.
                            item.iWidth = MP4data[offset + 84] << 8 |
                                MP4data[offset + 85];
                            item.iHeight = MP4data[offset + 88] << 8 |
                                MP4data[offset + 89];
                            break;
                        }
                        // For trak, the walk steps past its 8-byte header into its children
                        // instead of skipping the box, so its tkhd is the next box read.
                        if ((MP4data[offset + 4] == 't') && (MP4data[offset + 5] == 'r') && (MP4data[offset + 6] == 'a') && (MP4data[offset + 7] == 'k'))
                        {
                            offset += 8;
                            atom_size = ((uint)MP4data[offset] << 24 |
                                (uint)MP4data[offset + 1] << 16 |
                                (uint)MP4data[offset + 2] << 8 |
                                MP4data[offset + 3]);

                        }
                        else
                        {
                            // Any other box is skipped whole using its size.
                            offset += atom_size;
                            atom_size = ((uint)MP4data[offset] << 24 |
                                (uint)MP4data[offset + 1] << 16 |
                                (uint)MP4data[offset + 2] << 8 |
                                MP4data[offset + 3]);

                        }
                    }
                }
		        if (br != null) br.Close();
		        if (fs != null) fs.Close();


            }
            catch (Exception)
            {
		        ;//do nothing
            }
        }
        /// <summary>
        /// workhorse function which performs the energy heavy lifting. 
        /// m_listLeft and m_listRight are needed to be sorted by timestamp, before we can call MarkSeries and MatchSeries
        /// </summary>
        private void ProcessFiles()
        {
            // List.Sort is not stable, so entries with equal timestamps have no fixed order among
            // themselves.
            m_listLeft.Sort(
                delegate(FileDescriptor file1, FileDescriptor file2)
                {
                    return file1.uiTimeStamp.CompareTo(file2.uiTimeStamp);
                }
                );
            m_listRight.Sort(
                delegate(FileDescriptor file1, FileDescriptor file2)
                {
                    return file1.uiTimeStamp.CompareTo(file2.uiTimeStamp);
                }
                );

            // Left and right are numbered independently, each starting at series 1, so series
            // numbers only mean something within one list. MatchSeries depends on both this order
            // and these marks.
            MarkSeries(m_listLeft);
            MarkSeries(m_listRight);
            MatchSeries();

        }
        /// <summary>
        /// Checks whether item2 is series of item1. series refers to the look of file e.g. L0004686 and path 100JALTETOR should be similar for two clips to be considered part of a series
        /// </summary>
        /// <param name="itemA"></param>
        /// <param name="itemB"></param>
        /// <returns></returns>
        private bool IsSeries(FileDescriptor itemA, FileDescriptor itemB)
        {
            string pathA = Path.GetFullPath(itemA.sFileName);
            string pathB = Path.GetFullPath(itemB.sFileName);

	        // Neighbours can share a series only when they have equal size and level and are
	        // different files.
	        if (itemA.iWidth != itemB.iWidth || itemA.iHeight != itemB.iHeight || itemA.iLevel != itemB.iLevel ||
		        (pathA.CompareTo(pathB) == 0))
			            return false;


                string fileNameA = Path.GetFileNameWithoutExtension(pathA);
                string fileNameB = Path.GetFileNameWithoutExtension(pathB);

                // The eight-character minimum keeps MarkSeries' reads of characters 4 to 7 inside
                // the name; the characters themselves are not compared here.
                if (fileNameA == null || fileNameA.Length < 8 ||
                    fileNameB == null || fileNameB.Length < 8
                    )
                    return false;    
    	 
	        return true;
        }
                
        //Revised algorithm
        //We exctract the sequense forming series; so that perhaps partial match can happen.
        //GL0012222.jpg
        //GL0012223.jpg     <- In sequence
        //GL0012224.jpg     <- In sequence
        //GL0013000.jpg     <- Not in sequence
        //GL0011334.jpg     <- Not In sequence 
        //
        //The first series has start and end defined.
        //Second series has start and end defined.
        private void MarkSeries(List<FileDescriptor> files)
        {
            // Walks a timestamp-sorted list, comparing each file with its predecessor. When the
            // number in name characters 4-7 rises, the next file joins the current series. It gets
            // an iTimeGap equal to its timestamp minus the predecessor's. The predecessor becomes
            // the series start, with gap 0, if it is not yet in this series. A drop in number, or
            // a failed IsSeries, bumps the series number instead without marking either file.
            FileDescriptor prev = null, next = null;
            uint m_series = 1;
            foreach (FileDescriptor item in files)
            {
                next = item;
                if (prev != null)
                {
                    if (IsSeries(prev, next))
                    {
                        // test if second, etc. occurance of existing series
                        string prevFileName = Path.GetFileNameWithoutExtension(prev.sFileName);
                        string nextFileName = Path.GetFileNameWithoutExtension(next.sFileName);
                        int prevNum;
                        int nextNum;

                        char[] _prevFileName = prevFileName.ToCharArray();
                        char[] _nextFileName = nextFileName.ToCharArray();

                        // Characters are read as digits by subtracting '0' (48): L0004568 gives
                        // 4*1000+5*100+6*10+8 = 4568. Non-digit characters give meaningless values
                        // rather than an error.
                        prevNum = (_prevFileName[4] - 48) * 1000 + (_prevFileName[5] - 48) * 100 + (_prevFileName[6] - 48) * 10 + (_prevFileName[7] - 48);
                        nextNum = (_nextFileName[4] - 48) * 1000 + (_nextFileName[5] - 48) * 100 + (_nextFileName[6] - 48) * 10 + (_nextFileName[7] - 48);
                        // Any increase counts, not only +1. 4568 followed by 4571 still continues
                        // the series, while 4568 followed by 4568 or 4500 starts a new one.
                        if (nextNum >= prevNum+1)
                        {
                            // series already watched, this time started at the beginning (not a restart after a break)
                            // mark the beginning with dt=0, the rest with dt=t_current - t_last
                            if (prev.uiSeries != m_series)
                            {
                                prev.iTimeGap = 0;
                                prev.uiSeries = m_series;
                            }
                            // Example: prev at 1000 and next at 1030 give an iTimeGap of 30.
                            // Sorting keeps next's timestamp at or above prev's, so the unsigned
                            // difference is never negative.
                            next.iTimeGap = (int)(next.uiTimeStamp - prev.uiTimeStamp); //Patch: VS 9.0: Will generate compilation error without type conversion.
                            next.uiSeries = m_series;

                        }
                        else
                        {
                            // this series has already been completed (ignore it)
                            // and we continue marking the next series
                            m_series++;
                        }
                    }
                    else
                    {
                        // series started
                        m_series++;
                    }
                }
                prev = next;
            }
        }
        //Matching logic -:
        //1. Each file is connected to pair with corresponding pair based on previously calculated Timestamp
        //2. Correct for blacked and skipped files
        private void MatchSeries()
        {
            // Links left and right descriptors through Match in two phases. First, each pair of
            // consecutive same-series right files is compared with every pair of consecutive
            // same-series left files. Both pairs are linked at match level 1 when durations agree
            // within 2 seconds and gaps agree within a tolerance. Then a loop pairs the remaining
            // single files and recomputes their gaps as if matched files were gone. It repeats
            // with a higher match level until a pass links nothing.
            bool m_newMatchesFound;
            int m_matchLevel = 1;
            FileDescriptor prevRightFile = null;
            FileDescriptor curRightFile = null;
            FileDescriptor prevLeftFile = null;
            FileDescriptor curLeftFile = null;

            foreach (FileDescriptor curRightFileTmp in m_listRight)
            {
                curRightFile = curRightFileTmp;
                if (prevRightFile != null && prevRightFile.uiSeries > 0 && prevRightFile.uiSeries == curRightFile.uiSeries)
                {
                    prevLeftFile = null;
                    foreach (FileDescriptor curLeftFileTmp in m_listLeft)
                    {
                        curLeftFile = curLeftFileTmp;
                        if (prevLeftFile != null
                            && prevLeftFile.uiSeries == curLeftFile.uiSeries
                            && prevLeftFile.iWidth == prevRightFile.iWidth
                            && prevLeftFile.iHeight == prevRightFile.iHeight
                            && prevLeftFile.iLevel == prevRightFile.iLevel
                            )
                        {
                            // The gap tolerance comes from the right file's gap: up to 1000 allows
                            // ±1, above 1000 ±2, above 10000 ±3 and above 100000 ±4.
                            int delta = 1;
                            if (prevRightFile.iTimeGap > 1000) delta = 2;
                            if (prevRightFile.iTimeGap > 10000) delta = 3;
                            if (prevRightFile.iTimeGap > 100000) delta = 4;

                            // Example: right gaps of 30 then 31 and left gaps of 30 then 32 give
                            // delta 1. 30 lies within 29..31 and 31 within 31..33, so with
                            // durations inside 2 seconds all four files are linked.
                            if (prevLeftFile.Match == null
                                && prevLeftFile.fDuration - 2 < prevRightFile.fDuration
                                && prevRightFile.fDuration < prevLeftFile.fDuration + 2
                                && curLeftFile.fDuration - 2 < curRightFile.fDuration
                                && curRightFile.fDuration < curLeftFile.fDuration + 2

                                && prevLeftFile.iTimeGap - delta <= prevRightFile.iTimeGap
                                && prevRightFile.iTimeGap <= prevLeftFile.iTimeGap + delta
                                && curLeftFile.iTimeGap - delta <= curRightFile.iTimeGap
                                && curRightFile.iTimeGap <= curLeftFile.iTimeGap + delta
                                )
                            {
                                prevRightFile.Match = prevLeftFile;
                                prevLeftFile.Match = prevRightFile;
                                curRightFile.Match = curLeftFile;
                                curLeftFile.Match = curRightFile;

                                prevLeftFile.iMatchLevel = m_matchLevel;
                                prevRightFile.iMatchLevel = m_matchLevel;
                                curLeftFile.iMatchLevel = m_matchLevel;
                                curRightFile.iMatchLevel = m_matchLevel;
                            }
                        }
                        // The left window slides over every entry, so every consecutive left pair
                        // is tried against each right pair.
                        prevLeftFile = curLeftFile;
                    }
                }
                prevRightFile = curRightFile;
            }

            // correct images taken with timelapse
            do
            {
                // Levels from 2 upward record which pass of this loop linked a pair. A file is
                // linked here only while its Match is null, and each continuing pass links at
                // least one pair, so the loop ends within the list sizes.
                m_matchLevel++;
                m_newMatchesFound = false;

                foreach (FileDescriptor curRightFileTmp in m_listRight)
                {
                    curRightFile = curRightFileTmp;

                    // Each unmatched right file takes the first unmatched left file, in timestamp
                    // order, with the same size and level whose duration and gap agree, then stops
                    // searching.
                    if (curRightFile.Match == null)
                    {
                        // test if a matching pair of video snippets can be found (after this frame)
                        foreach (FileDescriptor curLeftFileTmp in m_listLeft)
                        {

                            curLeftFile = curLeftFileTmp;

                            if (curLeftFile.Match == null && curLeftFile.iWidth == curRightFile.iWidth
                                 && curLeftFile.iHeight == curRightFile.iHeight
                                 && curLeftFile.iLevel == curRightFile.iLevel
                                 )
                            {

                                int delta = 1;
                                if (curRightFile.iTimeGap > 1000) delta = 2;
                                if (curRightFile.iTimeGap > 10000) delta = 3;
                                if (curRightFile.iTimeGap > 100000) delta = 4;

                                if (curLeftFile.fDuration - 2 < curRightFile.fDuration && curRightFile.fDuration < curLeftFile.fDuration + 2
                                     && curLeftFile.iTimeGap - delta <= curRightFile.iTimeGap
                                    && curRightFile.iTimeGap <= curLeftFile.iTimeGap + delta
                                    )
                                {
                                    curRightFile.Match = curLeftFile;
                                    curLeftFile.Match = curRightFile;
                                    curLeftFile.iMatchLevel = m_matchLevel;
                                    curRightFile.iMatchLevel = m_matchLevel;
                                    m_newMatchesFound = true;
                                    break;
                                }
                            }
                        }

                    }
                }


                // Gaps of unmatched files are zeroed before being recomputed, so a file with no
                // earlier compatible unmatched neighbour ends with gap 0.
                foreach (FileDescriptor curRightFileTmp in m_listRight)
                {
                    if (curRightFileTmp.Match == null)
                    {
                        curRightFileTmp.iTimeGap = 0;
                    }
                }


                foreach (FileDescriptor curLeftFileTmp in m_listLeft)
                {
                    if (curLeftFileTmp.Match == null)
                    {
                        curLeftFileTmp.iTimeGap = 0;
                    }
                }

                //Foreach entry in right
                //if null
                //Get next richt.
                int _look;
                int _index = 0;

                // For each unmatched right file, the nearest later unmatched right file of the
                // same size and level gets its gap measured from it. Example: unmatched at 100,
                // matched at 130 and unmatched at 170 gives the last file a gap of 70, as if the
                // matched file were absent.
                foreach (FileDescriptor curRightFileTmp in m_listRight)
                {
                    curRightFile = curRightFileTmp;
                    if (curRightFile.Match == null)
                    {
                        //Get next series.
                        _look = _index + 1;
                        // _index is the current entry's position, so the search starts just after
                        // it. _look then walks forward until it reaches a compatible file or the
                        // end of the list.
                        if (_look < m_listRight.Count)
                        {
                            FileDescriptor nextRightFile = m_listRight.ElementAt(_look);
                            while (nextRightFile != null)
                            {

                                if (nextRightFile.Match == null
                                        && nextRightFile.iWidth == curRightFile.iWidth
                                        && nextRightFile.iHeight == curRightFile.iHeight
                                        && nextRightFile.iLevel == curRightFile.iLevel
                                        )
                                {
                                    nextRightFile.iTimeGap = (int)(nextRightFile.uiTimeStamp - curRightFile.uiTimeStamp);

                                    break;

                                }
                                _look++;
                                if (_look < m_listRight.Count)
                                    nextRightFile = m_listRight.ElementAt(_look);
                                else nextRightFile = null; ;
                            }
                        }
                    }
                    _index++;
                }


                _index = 0;
                // Same gap recomputation for the left list, so the next pass compares left and
                // right gaps measured the same way.
                foreach (FileDescriptor curLeftFileTmp in m_listLeft)
                {
                    curLeftFile = curLeftFileTmp;

                    if (curLeftFile.Match == null)
                    {
                        //Get next richt.
                        _look = _index + 1;
                        if (_look < m_listLeft.Count)
                        {
                            FileDescriptor nextLeftFile = m_listLeft.ElementAt(_look);
                            while (nextLeftFile != null)
                            {

                                if (nextLeftFile.Match == null
                                        && nextLeftFile.iWidth == curLeftFile.iWidth
                                        && nextLeftFile.iHeight == curLeftFile.iHeight
                                        && nextLeftFile.iLevel == curLeftFile.iLevel
                                        )
                                {
                                    nextLeftFile.iTimeGap = (int)(nextLeftFile.uiTimeStamp - curLeftFile.uiTimeStamp);

                                    break;

                                }
                                _look++;
                                if (_look < m_listLeft.Count)
                                    nextLeftFile = m_listLeft.ElementAt(_look);
                                else nextLeftFile = null; ;
                            }
                        }
                    }
                    _index++;
                }

            }
            while (m_newMatchesFound == true);
	    }
    }
}
