/*
 * Builds the main window's startup state and manages project files. InitGUI sets control
 * visibility from the display format, the monitor count and appSettings.UILevel.
 * CheckInstallMetrics turns pending install counters in the registry into web requests and
 * analytics events. SetPathsFromRegistry resolves install, lookup-table, override and database
 * paths. InitializeCFManagedPlayer creates and configures the media player. The project methods
 * snapshot window state into a Project, compare it with the saved JSON file to detect changes,
 * clear the storyboard, and save through a backup file that is restored if the written file fails
 * verification.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Security;
using System.Diagnostics;
using System.Media;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.Cache;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Collections;
using System.Windows.Interop;
using Ionic.Zip;
using Microsoft.Win32;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelsaDex;


namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        #region Initialization / Rendering
        /// <summary>
        /// Visibility is set in several passes, and a later pass overrides an earlier one for the
        /// same control. For example, AutoZoomCheckBox is collapsed in the default pass and made
        /// visible again in the pro 3D pass, so it ends visible at every UILevel. Only UILevel 1
        /// turns on the extended panels.
        /// </summary>
        private void InitGUI()
        {
            //Get the margin/thickness
            Thickness t = PresetsScroller.Margin;
            //Update images
            try
            {
                // A failure to load the logo is swallowed, so the rest of the layout is still
                // applied and the image keeps its previous source.
                JalteTorLogoV20.Source = new BitmapImage(new Uri("StudioLogos/JalteTor_Studio_Logo2.png", UriKind.Relative));
                JalteTorLogoV20.Width = 140;
                JalteTorLogoV20.Height = 54;
            }
            catch (Exception e)
            {
            }
            //Basic UI
            //3D Stuff, Extended GUI
            NewLookStack.Visibility = Visibility.Visible;
            // Thickness is a struct, so the copy read at the top is changed here and then assigned
            // back; changing it alone would not move the scroller.
            t.Top = 24;
            PresetsScroller.Margin = t; 
            ExpandWS.Visibility = Visibility.Collapsed;
            // The 3D expander shows only when the display format index is 2 or higher; indexes 0
            // and 1 hide it.
            if (DisplayFormatComboBox.SelectedIndex < 2)
            {
                Expand3D.Visibility = Visibility.Collapsed;
            }
            else
            {
                Expand3D.Visibility = Visibility.Visible;
            }
            ViewStackPanel.Visibility = Visibility.Visible;
            // External display controls appear only when Windows Forms reports more than one
            // connected screen.
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                ExtDisplayStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                ExtDisplayStackPanel.Visibility = Visibility.Collapsed;
            }
            ExpandWB.Visibility = Visibility.Visible;
            ExpandPR.Visibility = Visibility.Visible;
            ExpandFR.Visibility = Visibility.Visible;
            ExpandLK.Visibility = Visibility.Collapsed;
            MaskingNumerator.Visibility = Visibility.Collapsed;
            MaskingDenominator.Visibility = Visibility.Collapsed;
            ColonLabel.Visibility = Visibility.Collapsed;
            VideoSpeedRatioStack.Visibility = Visibility.Collapsed;
            VideoSpeedControlPointStack.Visibility = Visibility.Collapsed;
            ToolsStackPanel.Visibility = Visibility.Collapsed;
            DatabaseStackPanel.Visibility = Visibility.Collapsed;
            EyeControlStackPanel.Visibility = Visibility.Collapsed;
            PreformattedStackPanel.Visibility = Visibility.Collapsed;
            MaskingStackPanel.Visibility = Visibility.Collapsed;
            Premium3D.Visibility = Visibility.Collapsed;
            Professional3D.Visibility = Visibility.Collapsed;
            PremiumWB.Visibility = Visibility.Collapsed;
            PremiumPR.Visibility = Visibility.Collapsed;
            TemplateStackPanel.Visibility = Visibility.Collapsed;
            //Set default default UI
            Default3DStackPanel.Visibility = Visibility.Visible;
            AutoZoomCheckBox.Visibility = Visibility.Collapsed;
            Default3D.Visibility = Visibility.Visible;
            DefaultWBStackPanel.Visibility = Visibility.Visible;
            DefaultPRStackPanel.Visibility = Visibility.Visible;
            DefaultFRStackPanel.Visibility = Visibility.Visible;
            // Hidden, unlike Collapsed, keeps the layout space of the curve power controls, so the
            // surrounding controls do not shift.
            InputCurvePower.Visibility = Visibility.Hidden;
            OutputCurvePower.Visibility = Visibility.Hidden;
            FrameOffsetDCenterStack.Visibility = Visibility.Collapsed;
            FrameOffsetDWidthStack.Visibility = Visibility.Collapsed;
            VignetteRadiusStack.Visibility = Visibility.Collapsed;
            VignetteWidthStack.Visibility = Visibility.Collapsed;
            VignetteLevelStack.Visibility = Visibility.Collapsed; 
            NewLookStack.Visibility = Visibility.Visible;
            // The aspect, lens style and custom paste controls follow the same UILevel test as the
            // extended block below; any other value, not only 0, gives the basic layout.
            if (appSettings.UILevel == 1)
            {
                AspectStackPanel.Visibility = Visibility.Visible;
                LensStyleStackPanel.Visibility = Visibility.Visible;
                CustomPasteMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                AspectStackPanel.Visibility = Visibility.Collapsed;
                LensStyleStackPanel.Visibility = Visibility.Collapsed;
                CustomPasteMenuItem.Visibility = Visibility.Collapsed;
            }
            //Professional, extended UI
            if (appSettings.UILevel == 1)
            {
                // Several of these panels were already collapsed earlier in this method, so this
                // branch decides their final state for the extended level.
                VideoSpeedRatioStack.Visibility = Visibility.Visible;
                VideoSpeedControlPointStack.Visibility = Visibility.Visible;
                ToolsStackPanel.Visibility = Visibility.Visible;
                DatabaseStackPanel.Visibility = Visibility.Visible;
                WSControlsCanvas.Visibility = Visibility.Visible;
                WSControlsStackPanel.Visibility = Visibility.Visible;
                MaskingStackPanel.Visibility = Visibility.Visible;
                Premium3D.Visibility = Visibility.Visible;
                PremiumWB.Visibility = Visibility.Visible;
                PremiumPR.Visibility = Visibility.Visible;
                LKControlsCanvas.Visibility = Visibility.Visible;
                LKControlsStackPanel.Visibility = Visibility.Visible;
                DefaultWBStackPanel.Visibility = Visibility.Visible;
                DefaultPRStackPanel.Visibility = Visibility.Visible;
                DefaultFRStackPanel.Visibility = Visibility.Visible;
                ExpandWS.Visibility = Visibility.Visible;
                ExpandLK.Visibility = Visibility.Visible;
                VignetteRadiusStack.Visibility = Visibility.Visible;
                PreformattedStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                VideoSpeedRatioStack.Visibility = Visibility.Collapsed;
                VideoSpeedControlPointStack.Visibility = Visibility.Collapsed;
                ToolsStackPanel.Visibility = Visibility.Collapsed;
                DatabaseStackPanel.Visibility = Visibility.Collapsed;
                WSControlsCanvas.Visibility = Visibility.Collapsed;
                WSControlsStackPanel.Visibility = Visibility.Collapsed;
                MaskingStackPanel.Visibility = Visibility.Collapsed;
                Premium3D.Visibility = Visibility.Collapsed;
                PremiumWB.Visibility = Visibility.Collapsed;
                PremiumPR.Visibility = Visibility.Collapsed;
                LKControlsCanvas.Visibility = Visibility.Collapsed;
                LKControlsStackPanel.Visibility = Visibility.Collapsed;
                DefaultWBStackPanel.Visibility = Visibility.Visible;
                DefaultPRStackPanel.Visibility = Visibility.Visible;
                DefaultFRStackPanel.Visibility = Visibility.Visible;
                ExpandWS.Visibility = Visibility.Collapsed;
                ExpandLK.Visibility = Visibility.Collapsed;
                VignetteRadiusStack.Visibility = Visibility.Collapsed;
                PreformattedStackPanel.Visibility = Visibility.Collapsed;
            }
            //Pro 3d controls
            Default3DStackPanel.Visibility = Visibility.Visible;
            // These three are set unconditionally after the UILevel branches, so they override the
            // collapse of AutoZoomCheckBox in the default pass.
            AutoZoomCheckBox.Visibility = Visibility.Visible;
            Default3D.Visibility = Visibility.Visible;
            if (appSettings.UILevel == 1)
            {
                ToolsStackPanel.Visibility = Visibility.Visible;
                DatabaseStackPanel.Visibility = Visibility.Visible;
                EyeControlStackPanel.Visibility = Visibility.Visible;
                Professional3D.Visibility = Visibility.Visible;
            }
            else
            {
                ToolsStackPanel.Visibility = Visibility.Collapsed;
                DatabaseStackPanel.Visibility = Visibility.Collapsed;
                EyeControlStackPanel.Visibility = Visibility.Collapsed;
                Professional3D.Visibility = Visibility.Collapsed;
            }
        }
 
        /// <summary>
        /// Turns pending counters under the per-user vendor key into reported events. For each
        /// product name and install type, the pending value N causes N web requests. Each response
        /// whose trimmed body matches a fixed string counts as one success and sends an analytics
        /// event. Successes are then moved from the pending counter to its Total counterpart, so
        /// failed attempts stay pending for a later run. Any exception after the prefix lookup ends
        /// the whole method silently and skips the remaining products and install types.
        /// </summary>
        private void CheckInstallMetrics()
        {
            // The product names must match the subkey names under the vendor key and the branches
            // below that map each name to a request prefix and product label.
            string[] appNames = new string[] {"JalteTor Studio", "JalteTor Studio Premium", "JalteTor Studio Professional"};
            string[] installTypes = new string[] {"NewInstall", "Reinstall"};
            string testPrefix = "";
            
            try
            {
                //SOFTWARE\JalteTor
                RegistryKey rootKey = Registry.CurrentUser;
                // The key is opened writable even though only TestPrefix is read from it; if
                // opening throws, the method returns before any request is made.
                RegistryKey subKey = rootKey.OpenSubKey(@"SOFTWARE\JalteTor", true);
                if(subKey != null)
                {
                    object testKey = subKey.GetValue("TestPrefix");
                    if (testKey != null) testPrefix = System.Convert.ToString(testKey);        
                }
            }
            catch (Exception)
            {
                // Nothing is reported when the root vendor key cannot be read; an absent key
                // simply leaves the prefix empty.
                return;
            }

            try
            {
                // Six combinations in total: three product subkeys, each with two install types.
                foreach(string appName in appNames)
                {
                
                    string appPath = string.Format(@"SOFTWARE\JalteTor\{0}", appName);
                    
                    foreach(string installType in installTypes)
                    {
                    
                        object installTypeObject = null;
                        int installTypeValue = 0;
                        int updateCount = 0;
                        
                        RegistryKey rootKey = Microsoft.Win32.Registry.CurrentUser;
                        // OpenSubKey returns null for a product that was never installed, and that
                        // combination is then skipped.
                        RegistryKey subKey = rootKey.OpenSubKey(appPath, true);
                        
                        if(subKey != null)
                        {
                            installTypeObject = subKey.GetValue(installType);
                            
                            if(installTypeObject != null)
                            {
                            
                                // This is the number of pending events. A value of zero or less
                                // makes the request loop below run no times, and nothing is
                                // written back.
                                installTypeValue = System.Convert.ToInt32(installTypeObject);
                                
                                int totalValue = 0;
                                
                                // The running total sits beside each pending value, for example
                                // TotalNewInstall next to NewInstall. When it is missing, it is
                                // treated as 0.
                                string totalName = string.Format("Total{0}", installType);
                                installTypeObject = subKey.GetValue(totalName);
                                
                                if(installTypeObject != null)
                                {
                                    totalValue = System.Convert.ToInt32(installTypeObject);
                                }
                                
                                 
                                string appSuffix = "";
                                
                                if(installType == "NewInstall") appSuffix = "new";
                                else if(installType == "Reinstall") appSuffix = "reinst";
                                else continue;
                                
                                string appPrefix = "";
                                string productName = "";
                                
                                if(appName == "JalteTor Studio")
                                {
                                    appPrefix = "jaltetor_studio";
                                    productName = "GarmeNia";
                                }
                                else if(appName == "JalteTor Studio Premium")
                                {
                                    appPrefix = "jaltetor_studioprem";
                                    productName = "GarmeNiaPremium";
                                }
                                else if(appName == "JalteTor Studio Professional")
                                {
                                    appPrefix = "jaltetor_studiopro";
                                    productName = "GarmeNiaPro";
                                }
                                else continue;                                
 
                                long tDrive = 0;
                                long uDrive = 0;
                                
                                // Drive sizes are re-read for each pending combination. A drive
                                // query that throws leaves both values at 0 without stopping the
                                // report.
                                DriveInfo[] driveInfos = DriveInfo.GetDrives();
                                
                                try
                                {
                                 
                                    foreach ( DriveInfo d in driveInfos)
                                    {
                                        if(d.Name.ToUpper().Contains("C:"))
                                        {
                                            // Integer division by 1024 three times gives whole
                                            // gibibytes, rounded down; for example 500,107,862,016
                                            // bytes gives 465.
                                            tDrive = d.TotalSize / 1024 / 1024 / 1024;
                                            uDrive = (d.TotalSize - d.AvailableFreeSpace) / 1024 / 1024 / 1024;
                                        }
                                    }
                                    
                                }
                                catch (Exception)
                                {
                                    
                                }
                                
                                string GFXSettings = "";
                                
                                // The WMI query lists display configurations; only DeviceName and
                                // DriverVersion are kept from each, and null properties are
                                // skipped.
                                ManagementObjectSearcher GFXsearcher = new ManagementObjectSearcher ("SELECT * FROM Win32_DisplayConfiguration");
                                
                                try
                                {
                                    foreach(ManagementObject GFXmo in GFXsearcher.Get())
                                    {
                                        string GFXname = "";
                                        string GFXdriverVersion = "";
                                        
                                        foreach(PropertyData property in GFXmo.Properties)
                                        {
                                    
                                            if(property != null && property.Value != null)
                                            {
                                                if(property.Name == "DeviceName") GFXname = property.Value.ToString();
                                                else if(property.Name == "DriverVersion") GFXdriverVersion = property.Value.ToString();
                                            }
                                        }
                                        
                                        GFXSettings = string.Format("{0}:{1}@{2}", GFXSettings, GFXname, GFXdriverVersion);
                                    }
                                }
                                catch (Exception)
                                {
                                
                                }
                                
                                // The test prefix from the registry is placed first in the file
                                // name, so a non-empty prefix points the requests at a different
                                // file name.
                                string metricsURI = string.Format("http://software.vendor.example/PC/{0}{1}_{2}.txt", testPrefix, appPrefix, appSuffix);
                                
                                // One request per pending event. A request that throws, for
                                // example on an HTTP error, aborts through the outer catch before
                                // the counters for this combination are written back.
                                for(int i=0; i<installTypeValue; i++)
                                {
                                    HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                                    
                                    HttpWebRequest testRequest = (HttpWebRequest)WebRequest.Create(metricsURI);
                                    testRequest.CachePolicy = noCachePolicy;
                                    // The system details are sent in the User-Agent header in the
                                    // form "os:... app:... df:total:used gfx:...".
                                    testRequest.UserAgent = string.Format("os:{0} app:{1} df:{2}:{3} gfx:{4}", new object[] { Environment.OSVersion.ToString(), productName, tDrive, uDrive, GFXSettings });
                                    
                                    HttpWebResponse testResponse = (HttpWebResponse)testRequest.GetResponse();
                                    Stream testStream = testResponse.GetResponseStream();
                                
                                    // Only an OK status leads to the body being read and compared;
                                    // other statuses count as no success for this attempt.
                                    if(testResponse.StatusCode == HttpStatusCode.OK)
                                    {
                                        string testString = null;
                                        int count = 0;
                                        byte[] buf = new byte[8192];

                                        StringBuilder testBuilder = new StringBuilder();
                                        do
                                        {
                                              // The body is read in 8 KB blocks until Read returns
                                              // 0, and each block is decoded as ASCII and
                                              // appended.
                                              count = testStream.Read(buf, 0, buf.Length);
                                                
                                              if(count != 0)
                                              {
                                                  testString = System.Text.Encoding.ASCII.GetString(buf, 0, count);
                                                  testBuilder.Append(testString);
                                              }
                                        }
                                        while (count > 0); // any more data to read?	
                                        
                                        testResponse.Close();

                                        // The comparison is exact after trimming whitespace, so
                                        // any other body is treated as a failed attempt and the
                                        // event stays pending.
                                        if(testBuilder.ToString().Trim() == "http://vendor.example")
                                        {
                                            updateCount++;
                                            
                                            if(installType == "NewInstall")
                                            {
                                                analyticsManager.SendNewInstallEvent();
                                            }
                                            else if(installType == "Reinstall")
                                            {
                                                analyticsManager.SendReinstallEvent();
                                            }
                                        }
                                    }
                                }
                                
                                // Example: NewInstall 3 and TotalNewInstall 5 with two matching
                                // responses become NewInstall 1 and TotalNewInstall 7.
                                if(updateCount > 0)
                                {
                                    // Both values are written as DWORD so that Convert.ToInt32
                                    // reads them back on the next run.
                                    subKey.SetValue(installType, installTypeValue - updateCount, RegistryValueKind.DWord);
                                    subKey.SetValue(totalName, totalValue + updateCount, RegistryValueKind.DWord);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolves the paths in three stages. Machine-wide install locations come first. The
        /// per-user color-processing key then overrides the lookup-table path, the override path
        /// and the database name. Finally the per-user studio key is created if it is absent. Each
        /// stage swallows its own exceptions, so a missing key leaves earlier values in place.
        /// </summary>
        private void SetPathsFromRegistry()
        {
            string RalneRioRegKey = @"SOFTWARE\RalneRio\ColorProcessing";
            // Try Local Machine for install locations
            try
            {
                RegistryKey LocalMachineKey = Registry.LocalMachine;
                // OpenSubKey returns null when the key is absent, and the following GetValue then
                // throws into the catch. productDirectory keeps the value it had before this call.
                LocalMachineKey = LocalMachineKey.OpenSubKey(@"SOFTWARE\JalteTor\InstallSpots");
                // The current productDirectory serves as the default, so an absent ProductDir
                // value leaves it unchanged.
                productDirectory = LocalMachineKey.GetValue("ProductDir", productDirectory).ToString();
                toolsDirectory = LocalMachineKey.GetValue("JalteTorTools", "C:/Program Files/JalteTor/Tools").ToString();
                commonFilesDir = LocalMachineKey.GetValue("Common Files", "NONE").ToString();
                // The "NONE" marker means "Common Files" was absent, so the older "CommonFilesDir"
                // name is tried, and after that the RalneRio data root.
                if (commonFilesDir.Equals("NONE"))
                {
                    commonFilesDir = LocalMachineKey.GetValue("CommonFilesDir", Utils.GetRalneRioDataRootPath()).ToString();
                }
                LocalMachineKey.Close();
            }
            catch
            {
                // this is ok, will look at current user, too
            }
            // These must be built after commonFilesDir is settled and before the per-user lookup,
            // which uses them as its defaults.
            LUTsPath = commonFilesDir + "\\RalneRio\\LUTs";
            OverridePath = commonFilesDir + "\\RalneRio";
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                rk = rk.OpenSubKey(RalneRioRegKey);
                // A missing per-user RalneRio key throws here, and the paths from common files
                // stay in effect.
                LUTsPath = (string)rk.GetValue("LUTPath", LUTsPath);
                OverridePath = (string)rk.GetValue("OverridePath", OverridePath);
                // Without a DBPath value, activeDB becomes "db".
                activeDB = rk.GetValue("DBPath", "db").ToString();
                rk.Close();
            }
            catch (Exception ex)
            {
                
            }

            // Create a JalteTor key if it doesn't exist
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                // Only existence is ensured here; no values are written into the new key.
                if (!Utils.SubKeyExists(rk, REG_STUDIO_PATH))
                {
                    rk.CreateSubKey(REG_STUDIO_PATH);
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Initialization order matters. The media-foundation support is initialized before the
        /// player is constructed. InitManaged runs before any setting or notification request. The
        /// static acquisition comes last.
        /// </summary>
        private void InitializeCFManagedPlayer()
        {
            CFMediaPlayerMediaFoundationSupportManaged.Initialize();
            mediaPlayer = new CFMediaPlayerManaged();
            mediaPlayer.InitManaged();
            // The resolution, queue depth, image quantity and failure threshold values are passed
            // through as they stand.
            mediaPlayer.SetResolution(2);

            // The delegate is stored in a field rather than a local, so the same instance stays
            // referenced for as long as the window lives.
            clipFrameIndexUpdateDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(UpdateClipFrameIndexDuringPlayback);
            mediaPlayer.AddFrameIndexPlayHeadLocationNotificationRequest(clipFrameIndexUpdateDelegate);

            // The query delegates below are only constructed here, and each wraps one handler
            // method of this window.
            mediaPlayerPlaybackStoppedInternallyDelegate = new CFMediaPlayerProcedureDelegate(MediaPlayerPlaybackStoppedInternally);

            fileNameQueryDelegate = new CFMediaPlayer_FileNameQuery_ProcedureDelegate(FileNameQuery);
            templatePathQueryDelegate = new CFMediaPlayer_FileNameQuery_ProcedureDelegate(TemplateFileNameQuery);
            fontPropertiesQueryDelegate = new CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate(FontPropertiesQuery);

            mediaPlayer.SetAsyncRenderPipelineQueueDepth(14);
            mediaPlayer.SetImageManagerTargetImageQuantity(43);
            mediaPlayer.SetAsyncFailureCancelThreshold(2);

            mediaPlayer.AddPlaybackStoppedInternallyNotificationRequest(mediaPlayerPlaybackStoppedInternallyDelegate);
            // AcquireStatics is called once the instance has been set up and registered for both
            // notifications.
            CFMediaPlayerManaged.AcquireStatics();
        }
        #region Project Files
        /// <summary>
        /// Snapshots the window state into a Project: page, list selections, the three bins, the
        /// serialized playlist, template details and tutorial flags. IsCurrentProjectDirty
        /// serializes this result to JSON and compares it with the saved file text. A field added
        /// here therefore also changes which projects count as unchanged.
        /// </summary>
        private Project CompileCurrentProject(string fileLocation)
        {
            Project newProject = new Project();
            newProject.savedpath = fileLocation;
            newProject.activepage = (int)this.currentState;

            // Each list selection is read on the control's own dispatcher. Invoke is synchronous,
            // so the value is stored before the method continues, which allows this to run from a
            // background thread.
            if (EditListBox.Dispatcher.CheckAccess())
            {
                newProject.selectededitclip = EditListBox.SelectedIndex;
            }
            else
            {
                EditListBox.Dispatcher.Invoke(new Action(delegate
                {
                    newProject.selectededitclip = EditListBox.SelectedIndex;
                }));
            }

            if (ImportListBox.Dispatcher.CheckAccess())
            {
                newProject.selectedimportclip = ImportListBox.SelectedIndex;
            }
            else
            {
                ImportListBox.Dispatcher.Invoke(new Action(delegate
                {
                    newProject.selectedimportclip = ImportListBox.SelectedIndex;
                }));
            }

            if (ConversionListBox.Dispatcher.CheckAccess())
            {
                newProject.selectedexportclip = ConversionListBox.SelectedIndex;
            }
            else
            {
                ConversionListBox.Dispatcher.Invoke(new Action(delegate
                {
                    newProject.selectedexportclip = ConversionListBox.SelectedIndex;
                }));
            }

            // save the bins
            newProject.ImportBin = new SerialImportItem[clipList.Count];
            // The bins are copied in list order through their serializable wrappers, so the order
            // in the file matches the UI order.
            for (int i = 0; i < clipList.Count; i++)
            {
                newProject.ImportBin[i] = new SerialImportItem(clipList.ElementAt(i));
            }

            newProject.ConversionBin = new SerialConversionItem[conversionQueue.Count];
            for (int i = 0; i < conversionQueue.Count; i++)
            {
                newProject.ConversionBin[i] = new SerialConversionItem(conversionQueue.ElementAt(i));
            }

            newProject.EditBin = new SerialEditItem[editList.Count];
            for (int i = 0; i < editList.Count; i++)
            {
                newProject.EditBin[i] = new SerialEditItem(editList.ElementAt(i));
            }

            // The playlist is stored as the array produced by its serialization object; with no
            // playlist the field is set to null.
            if (playList != null)
            {
                CFMediaPlayerSerializationObjectManaged serializedObject = new CFMediaPlayerSerializationObjectManaged();
                playList.Serialize(ref serializedObject);
                ArrayList AL = new ArrayList();
                // A non-zero return from GetArrayList means the array is not assigned here.
                if (serializedObject.GetArrayList(ref AL) == 0)
                    newProject.PlayListObjectArray = AL.ToArray();
            }
            else
            {
                newProject.PlayListObjectArray = null;
            }

            // Outside template editing all template strings are emptied, so leftover names do not
            // make an otherwise equal project compare as changed.
            if (bIsEditingTemplate)
            {
                newProject.bEditingTemplate = true;
                newProject.currentTemplateFile = currentTemplateFile;

                if (TemplateInfoStack.Dispatcher.CheckAccess())
                {
                    newProject.currentTemplateName = TemplateNameText.Text;
                    newProject.currentTemplateMusic = TemplateMusicText.Text;
                    newProject.currentTemplateGenre = TemplateGenreText.Text;

                }
                else
                {
                    TemplateInfoStack.Dispatcher.Invoke(new Action(delegate
                    {
                        newProject.currentTemplateName = TemplateNameText.Text;
                        newProject.currentTemplateMusic = TemplateMusicText.Text;
                        newProject.currentTemplateGenre = TemplateGenreText.Text;
                    }));
                }
            }
            else
            {
                newProject.bEditingTemplate = false;
                newProject.currentTemplateFile = "";
                newProject.currentTemplateName = "";
                newProject.currentTemplateMusic = "";
                newProject.currentTemplateGenre = "";
            }

            newProject.bShowImportTutorial = bShowImportTutorial;
            newProject.bShowTemplateTutorial = bShowTemplateTutorial;
            newProject.bHasShownTemplateBrowser = bHasShownTemplateBrowser;

            return newProject;
        }

        /// <summary>
        /// Uses the interactive variant, which shows the "Checking..." window while comparing.
        /// </summary>
        private bool IsCurrentProjectDirty()
        {
            return IsCurrentProjectDirty(false);
        }

        /// <summary>
        /// Picks the aspect menu entry from the current playlist's frame width divided by its
        /// height, using 16:9 when there is no playlist or the height is 0. The menu, metadata and
        /// video are touched only when the chosen index differs from the current one.
        /// </summary>
        private void setAspectControl()
        {
            uint w = 0, h = 0;
            float ar = (float)16 / (float)9;  //Initial Dirty AR is our Default Choice

            // Example: 1440x1080 gives 1.333, which is below 1.4 and selects index 1; a ratio of
            // 2.0 falls below 2.1 and selects index 6; anything 2.5 or above selects index 8.
            int BestChoiceAspectIndex = 0;

            // While updates are inhibited the method returns before reading frame dimensions, so
            // the menu is left as it is.
            if (updateInhibit > 0)
                return;


            if (playList != null)
            {
                unsafe
                {
                    // GetFrameDimensions writes through raw pointers to the two locals, which is
                    // why this block is unsafe.
                    playList.GetFrameDimensions(&w, &h);
                }
                if (h > 0)
                    ar = (float)w / (float)h;
            }

            //Decide New Menu Item
            if (ar < 1.1f)
                BestChoiceAspectIndex = 0; //Native
            else if (ar < 1.4f)
                BestChoiceAspectIndex = 1; //4/3
            else if (ar < 1.6f)
                BestChoiceAspectIndex = 2; //15/9 
            else if (ar < 1.7f)
                BestChoiceAspectIndex = 3; //16/9
            else if (ar < 1.8f)
                BestChoiceAspectIndex = 4; //17/9 
            else if (ar < 1.9f)
                BestChoiceAspectIndex = 5; //18/9 
            else if (ar < 2.1f)
                BestChoiceAspectIndex = 6; //2:1
            else if (ar < 2.5f)
                BestChoiceAspectIndex = 7; //2.35:1
            else
                BestChoiceAspectIndex = 8; //Invalid        

            // Update Menu Item and only if a change was needed
            if (AspectComboBox.SelectedIndex != BestChoiceAspectIndex)
            {
                // Setting the index first lets UpdateOverrideMetadata and RefreshVideo work from
                // the new choice.
                AspectComboBox.SelectedIndex = BestChoiceAspectIndex;

                UpdateOverrideMetadata();
                RefreshVideo();
            }
        }

        /// <summary>
        /// Decides whether the project differs from its saved file, using cheap checks before the
        /// full comparison. An unnamed empty project is clean. A project with no name, or with a
        /// missing file, is dirty. Changed playlist properties or any undo or redo history make it
        /// dirty. Otherwise the file text is compared, ignoring case, with freshly serialized
        /// indented JSON of the current state. With autosave true, the autosave file is the
        /// reference and no progress window is shown.
        /// </summary>
        private bool IsCurrentProjectDirty(bool autosave)
        {
            string original = currentProjectName;
            LoadingProgressWindow loading = null;

            // The progress window is also recorded as modalWindow. Every return below closes it
            // when it was created.
            if (autosave)
            {
                original = currentProjectNameAutoSave;
            }
            else
            {
                loading = new LoadingProgressWindow("Checking...");
                modalWindow = loading;
                loading.Show();
            }

            // An empty project counts as clean only when it has no saved name. A named project
            // always goes on to the file checks.
            if (original == "" || original == null)
            {
                if (clipList.Count == 0
                    && conversionQueue.Count == 0
                    && editList.Count == 0
                    && (playList == null || playList.IsEmpty()))
                {
                    if (loading != null)
                        loading.Close();
                    return false; // current project is empty and so not dirty.
                }
            }

            // Reaching here without a name means something is loaded, so the project needs saving;
            // a named file that was deleted is treated the same way.
            if (original == "" || original == null || !File.Exists(original))
            {
                if (loading != null)
                    loading.Close();
                return true; // current project is not empty but there as no file saved yet, so it is dirty.
            }

            // Any entry the undo stack can undo or redo counts as a change, even if the text
            // comparison would have matched.
            if ((playList != null && playList.PropertiesHaveChanged()) || (undoStack != null && (undoStack.CanUndo() || undoStack.CanRedo())))
            {
                if (loading != null)
                    loading.Close();
                return true;
            }

            // get the file contents
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // pull in the file
            FileStream streamReader = new FileStream(original, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(streamReader);

            // The whole file is read into memory and both streams are closed before the current
            // state is compiled.
            string fileCopy = sr.ReadToEnd();

            // close the file 
            sr.Close();
            streamReader.Close();

            // compile current project
            Project saveProject = CompileCurrentProject(original);
            // The saved path is passed as the project location, so savedpath in the compiled copy
            // matches the one stored in the file.
            string compiledCopy = Newtonsoft.Json.JsonConvert.SerializeObject(saveProject, Newtonsoft.Json.Formatting.Indented);

            // compare the two files
            if (fileCopy.Equals(compiledCopy, StringComparison.OrdinalIgnoreCase))
            {
                // dirty is clean
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                if (loading != null)
                    loading.Close();
                return false;
            }

            // Any difference in text, including formatting, counts as dirty.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            if (loading != null)
                loading.Close();
            return true;
        }

        /// <summary>
        /// Empties the storyboard and the undo history. An open asset-editing playlist is first
        /// released and disposed unless the monitor shows the source bin. The storyboard control is
        /// detached before the playlist is disposed. The undo stack is then reset to a single base
        /// state with no playlist. Failures in either cleanup step are swallowed so the rest still
        /// runs.
        /// </summary>
        private void ClearStoryboard()
        {
            // Without the player or the storyboard control nothing is cleared, including the undo
            // stack.
            if (mediaPlayer == null || playListUIControl == null)
            {
                return;
            }

            // The asset-editing teardown runs only when such a playlist exists and the monitor is
            // not in source-bin mode.
            if (playListAssetEditing != null && monitorState != MonitorState.SourceBin)
            {
                try
                {
                    StopPlay();
                    mediaPlayer.CloseAllFiles();

                    if (playList != null)
                        playList.ReleaseAssetEditingPlayList(playListAssetEditing);

                    // The editing playlist is released from the main playlist before it is
                    // disposed, and the source temporal control is cleared with it.
                    playListAssetEditing.Dispose();
                    playListAssetEditing = null;
                    currentTemplateFile = null;
                    currentTemplateDirectory = null;
                    sourceTemporalControl.ClearPlayListAssetEditingWithDelayedRedraw();
                    sourceTemporalControl.PlayListAssetEditing = null;

                    // The editing controls are disabled, and the time labels are reset to zero in
                    // the hours:minutes:seconds:frames form.
                    EditControlsStack.IsEnabled = InOutSplitStack.IsEnabled = EditSplitButton.IsEnabled = MediaButtonsGrid.IsEnabled = false;
                    mediaPlayer.SetPlayList(null);
                    mediaPlayer.ClearVideo();
                    CurrentTimeLabel.Content = TotalDurationLabel.Content = @"00:00:00:00";
                }
                catch (Exception) { }
            }

            // clear the storyboard
            try
            {
                // The control is detached and redrawn before the playlist is disposed, so it does
                // not keep drawing a disposed object.
                playListUIControl.SetPlayList(null);
                playListUIControl.Visualize();
                // The playlist is still assigned at this point, so the aspect choice is computed
                // from its dimensions before it is released.
                setAspectControl();
                if (playList != null)
                {
                    playList.Dispose();
                    playList = null;
                }
            }
            catch (Exception) { }

            // Template editing ends here, so a later CompileCurrentProject writes empty template
            // fields.
            bIsEditingTemplate = false;
            TemplateInfoStack.Visibility = Visibility.Collapsed;

            // clear the undo stack
            undoStack.Clear();
            // The base state has no playlist, which gives undo a floor that matches the empty
            // storyboard.
            undoStack.PushState(new CFMediaPlayerUndoState(null, new CFMediaPlayerUndoStatePlayListStateIdentifier(PlayListType.None, 0, 0)));
        }

        /// <summary>
        /// The no-argument form always offers to save first.
        /// </summary>
        private void NewProject()
        {
            NewProject(true);
        }
        /// <summary>
        /// Resets everything to an empty project. With prompt set, a Yes answer saves first and
        /// stops if the save fails or is cancelled, and Cancel stops at once. With prompt false,
        /// the current work is discarded without asking.
        /// </summary>
        private void NewProject(bool prompt)
        {
            // check if dirty, set saveClicked to true and execute command
            if (prompt)
            {
                // The prompt only appears when some bin or the storyboard has content. Cancel
                // leaves everything untouched, and a failed or cancelled save also keeps the
                // project as it is.
                if (clipList.Count > 0 || editList.Count > 0 || conversionQueue.Count > 0 || (playList != null && !playList.IsEmpty()))
                {
                    // project is dirty, prompt to save
                    MessageBoxResult r = System.Windows.MessageBox.Show("Do you wish to save your existing project first?", "", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
                    if (r == MessageBoxResult.Cancel)
                    {
                        // do nothing, action is cancelled
                        return;
                    }
                    else if (r == MessageBoxResult.Yes)
                    {
                        // save project, then begin new
                        if (!SaveProject())
                        {
                            return;
                        }
                    }
                }
            }
            // Export is disabled until there is something to export again.
            ExportMenuItem.IsEnabled = false;
            // clear clipList and editList
            clipList.Clear();
            // The three bins and the metadata presets are emptied before the storyboard is
            // cleared.
            editList.Clear();
            conversionQueue.Clear();
            metadataPresetList.Clear();

            // clear playlist
            ClearStoryboard();
            // These are also cleared here, outside ClearStoryboard, so that source-bin mode leaves
            // nothing attached when ClearStoryboard returned early or skipped its teardown.
            sourceTemporalControl.PlayListAssetEditing = null;
            sourceTemporalControl.VisualizeCurrentState();
            playListAssetEditing = null;
            monitorState = MonitorState.SourceBin;

            // CF3072
            mediaPlayer.SetPlayList(null);
            mediaPlayer.ClearVideo();
            // A fresh import player replaces the old one, and its border stays hidden until
            // something is imported.
            CreateNewImportMediaPlayer();
            importMediaPlayerBorder.Visibility = Visibility.Hidden;

            ResetPlayerUI();

            // The name is emptied before ResetAutoSave, so the new project starts without a saved
            // file.
            currentProjectName = "";
            ResetAutoSave();
            UpdateUI();
        }

        /// <summary>
        /// Saves to currentProjectName, first asking for a file when there is none; declining
        /// returns false and changes nothing. An existing file is moved to a backup name, the new
        /// JSON is written and read back by VerifySave. On failure the backup is moved back and an
        /// error is shown. On success the backup is deleted and a copy is written to the autosave
        /// path. Any exception makes the method return false.
        /// </summary>
        private bool SaveProject()
        {
            bool bEssentialSavingIsSuccess = true;

            if (currentProjectName == null || currentProjectName == "")
            {
                // The dialog offers only .gcs files, with .gcs as the default extension.
                System.Windows.Forms.SaveFileDialog SF = new System.Windows.Forms.SaveFileDialog();
                SF.DefaultExt = ".gcs";
                SF.Filter = "JalteTor RalneRio Studio Project Files (*.gcs)|*.gcs";

                if (SF.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    currentProjectName = SF.FileName;
                }
                else
                {
                    return false;
                }
            }

            this.Cursor = System.Windows.Input.Cursors.Wait;

            try
            {
                if (currentProjectName != null && !currentProjectName.Equals(""))
                {
                    // The backup name is worked out while the project file still exists, so it
                    // lands beside it. For example, C:\Projects\show.gcs gives
                    // C:\Projects\show_Bak.gcs.
                    string bakProjectName = GetBakSaveNameFromProjectName(currentProjectName);

                    if (File.Exists(bakProjectName))
                    {
                        File.Delete(bakProjectName);
                    }

                    // The previous file is moved aside rather than overwritten, so it can be
                    // restored if the new write fails.
                    if (File.Exists(currentProjectName))
                    {
                        File.Move(currentProjectName, bakProjectName);
                    }

                    // save project files
                    SaveProjectFilesJSON(currentProjectName);

                    // verify project save
                    if (!VerifySave(currentProjectName))
                    {
                        // The unverified file is deleted before the backup is moved back, because
                        // File.Move does not overwrite an existing file.
                        if (File.Exists(currentProjectName))
                        {
                            File.Delete(currentProjectName);
                        }
                        File.Move(bakProjectName, currentProjectName);
                        Thread.Sleep(100);
                        System.Windows.MessageBox.Show("The project could not be saved.", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        // The exception sends control to the catch below, which turns it into a
                        // false result after the message has been shown.
                        throw new IOException("Project file could not be read back after saving.");
                    }
                    else
                    {
                        // The backup is kept only until verification succeeds.
                        if (File.Exists(bakProjectName))
                        {
                            File.Delete(bakProjectName);
                        }
                    }

                    // The autosave state is reset before the fresh copy is written to
                    // currentProjectNameAutoSave.
                    ResetAutoSave();

                    // save a copy of the file for autosaving
                    File.Copy(currentProjectName, currentProjectNameAutoSave);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the save sequence, including the deliberate one above, yields
                // false. The cursor is still restored below.
                bEssentialSavingIsSuccess = false;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            return bEssentialSavingIsSuccess;
        }

        /// <summary>
        /// For an existing project file this returns a sibling path with "_AutoSave" before the
        /// extension; for example, C:\Projects\show.gcs gives C:\Projects\show_AutoSave.gcs. For an
        /// empty, null or missing name it returns untitled_AutoSave.gcs in the Personal folder.
        /// </summary>
        private string GetAutoSaveNameFromProjectName(string projectName)
        {
            // get directory
            string autoSaveName = null;
            // The existence check means a name chosen but not yet written still maps to the
            // untitled file in the Personal folder.
            if (projectName == null || projectName == "" || !File.Exists(projectName))
            {
                // get from document path
                autoSaveName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "untitled" + "_AutoSave.gcs");
            }
            else
            {
                string dirName = Path.GetDirectoryName(projectName);
                string autoSaveFileName = Path.GetFileNameWithoutExtension(projectName) + "_AutoSave.gcs";

                // When the directory does not exist the result stays null.
                if (Directory.Exists(dirName))
                {
                    autoSaveName = Path.Combine(dirName, autoSaveFileName);
                }
            }

            return autoSaveName;

        }

        /// <summary>
        /// Works the same way as the autosave variant but uses the "_Bak" suffix; for example,
        /// C:\Projects\show.gcs gives C:\Projects\show_Bak.gcs.
        /// </summary>
        private string GetBakSaveNameFromProjectName(string projectName)
        {
            // get directory
            string bakSaveName = null;
            // On a first save the project file does not exist yet, so the backup name falls back
            // to untitled_Bak.gcs in the Personal folder.
            if (projectName == null || projectName == "" || !File.Exists(projectName))
            {
                // get from document path
                bakSaveName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "untitled" + "_Bak.gcs");
            }
            else
            {
                string dirName = Path.GetDirectoryName(projectName);
                string bakFileName = Path.GetFileNameWithoutExtension(projectName) + "_Bak.gcs";

                if (Directory.Exists(dirName))
                {
                    bakSaveName = Path.Combine(dirName, bakFileName);
                }
            }

            return bakSaveName;
        }
        #endregion Project Files
        #endregion Initialization / Rendering
    }
}
