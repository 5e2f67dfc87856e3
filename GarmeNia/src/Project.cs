/*
 * Holds a project's saved state: the active page, the import, conversion and edit bins as object
 * arrays, selected clip indexes starting at -1, the playlist in byte and object form, the save
 * path, and template and tutorial settings.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;




public class Project
{
    public int activepage = 1;
    public object[] ImportBin, ConversionBin, EditBin;
    public int selectededitclip = -1, selectedimportclip = -1, selectedexportclip = -1; 
    public byte[] PlayListByteArray;
    public object[] PlayListObjectArray;
    public String savedpath = "";
    public bool bShowImportTutorial = true;
    public bool bShowTemplateTutorial = true;
    public bool bEditingTemplate;
    public bool bHasShownTemplateBrowser = true;
    public string currentTemplateFile = "";
    public string currentTemplateName = "";
    public string currentTemplateMusic = "";
    public string currentTemplateGenre = "";
}
