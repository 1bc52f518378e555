/*
 * Copies mail out of zip-based archives and lists those archives in the source tree.
 * ReadFolderStructure steps through one archive entry by entry and keeps only entries under
 * folders chosen in ListSelectedPath. It stages each kept entry as a file in a temp folder,
 * optionally runs ConvertToEml on it, and loads it as a MailMessage. When the saving type is 11 it
 * also recreates the folder chain on the IMAP server and appends the message. DoEnumenration walks
 * a directory tree on a worker thread and adds each matching archive and its folder entries to
 * tvSource through AddNode, which hands back the new node in the shared lastAddedNode field. The
 * stopUpload and stopScan fields let the UI end these loops between items, and MainWindow_Closing
 * refuses to close while uploadThread is set.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using OLMConverter;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Mapi;
using Aspose.Email;
using Aspose.Email.Clients.Imap;
using System.Diagnostics;
using System.Drawing;
using Aspose.Email.Clients;

#endregion Using Directives

namespace OLMConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Every failure inside this method is swallowed, so a caller cannot tell a full run from
        /// an aborted one. The folderInfo_Write and strCurrentFolder parameters are only
        /// overwritten, and clientImap is only re-assigned from its own copy. folderPath is the
        /// base IMAP folder that each entry's subfolder chain is appended to.
        /// </summary>
        public void ReadFolderStructure(int iSavingType, FolderInfo folderInfo_Write, string folderPath, string strTreePath, string strCurrentFolder, ImapClient clientImap)
        {
            List<string> listAdded = new List<string>();
            // Holds IMAP folder paths already created in this run, so CreateFolder is not called
            // again for a folder level that an earlier entry already produced.
            List<string> listAddedDestination = new List<string>();
            try
            {
                SetLabelCountText(0);
                ImapClient clientImap_ = clientImap;
                FolderInfo folderInfo_Write_ = folderInfo_Write;
                string folderPath_ = folderPath;
                bool flag_IS_UNREAD = false;
                bool flag_IS_READ = false;
                int SFolderCount = 0;
                int Clear_Counter = 0;
                // Folder where all folders will be placed for saving
                string strTempFolderPath = System.IO.Path.GetTempPath();
                // The staging folder is a fixed subfolder of the system temp path, so every call
                // shares and reuses the same place.
                strTempFolderPath += MyCode.Decode(11349);
                // The staging folder is emptied by deleting and recreating it, so files left by an
                // earlier run are cleared. If the delete fails (for example a file is locked), the
                // error is ignored and old files may remain.
                try
                {
                    if (!System.IO.Directory.Exists(strTempFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(strTempFolderPath);
                    }
                    else
                    {
                        System.IO.Directory.Delete(strTempFolderPath, true);
                        System.IO.Directory.CreateDirectory(strTempFolderPath);
                    }
                }
                catch { }
                // The archive is opened twice: ZipInputStream gives the entries in sequence for
                // the loop, and ZipFile gives random access so GetInputStream can open the current
                // entry by itself.
                using (var TreeFile = System.IO.File.OpenRead(strTreePath))
                {
                    try
                    {
                        ZipInputStream s = new ZipInputStream(TreeFile);
                        ZipFile zfZipInputStreamSource = new ZipFile(strTreePath);
                        // GetNextEntry returns null after the last entry, which ends the loop
                        // below.
                        ZipEntry theEntry_Read = s.GetNextEntry();
                        string folderName_Read = string.Empty;
                        string SComplete_FolderName = string.Empty;
                        string FileName_KEY = string.Empty;
                        int ProgressCounter = 0;
                        while ((theEntry_Read != null)) //Reading all olm file data and save in tree folder
                        {
                            try
                            {
                                // Cancellation is checked once per entry, so pressing Close takes
                                // effect between messages and not in the middle of one.
                                if (stopUpload)
                                    break; //if Close button pressed

                                bool IsSelected = false;

                                FileName_KEY = string.Empty;
                                folderName_Read = string.Empty;
                                SComplete_FolderName = string.Empty;
                                try
                                {
                                    FileName_KEY = theEntry_Read.Name; //full folder path with mail eml file
                                    SComplete_FolderName = FileName_KEY; // to compare that subfolder is in selected tree state or not
                                    // The key is cut at the last '/'. For example,
                                    // "Inbox/Sub/msg.xml" becomes "Inbox/Sub", and the directory
                                    // entry "Inbox/Sub/" also becomes "Inbox/Sub". A name with no
                                    // '/' is kept whole.
                                    int indexOf_ = FileName_KEY.LastIndexOf('/');
                                    if (indexOf_ != -1)
                                    {
                                        FileName_KEY = FileName_KEY.Substring(0, indexOf_);
                                    }

                                    // When this flag is set, an entry is skipped if its folder key
                                    // appears anywhere inside a path already recorded as full in
                                    // listAdded. The match is an ordinal substring test, not an
                                    // equality test.
                                    if (caf682524035ff9125ef14b7f5a2118be)
                                    {
                                        try
                                        {
                                            bool _flag_Contains = false;
                                            for (int xx = 0; xx < listAdded.Count; xx++)
                                            {
                                                string strCntentsName = listAdded[xx];
                                                if (strCntentsName.IndexOf(FileName_KEY, StringComparison.Ordinal) != -1)
                                                {
                                                    _flag_Contains = true;
                                                    break;
                                                }
                                            }
                                            if (_flag_Contains)
                                            {
                                                try
                                                {
                                                    // Advancing is done here because continue skips the
                                                    // GetNextEntry at the end of the loop body; if
                                                    // advancing throws, the loop ends instead of
                                                    // retrying the same entry forever.
                                                    theEntry_Read = s.GetNextEntry();
                                                    continue;
                                                }
                                                catch
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        catch { }
                                    }

                                    // Replaces one decoded substring with another in the key
                                    // before it is compared with the selected tree paths. The
                                    // original entry name is still kept in SComplete_FolderName.
                                    FileName_KEY = FileName_KEY.Replace(MyCode.Decode(9602), MyCode.Decode(11378));
                                    // Selected paths are checked in list order, and the first one
                                    // that matches sets the read/unread flags. Reordering
                                    // ListSelectedPath can therefore change how an entry is
                                    // handled.
                                    for (int xx = 0; xx < ListSelectedPath.Count; xx++) //Searching Folder from Selected Tree
                                    {
                                        string _path = ListSelectedPath[xx];
                                        // Selected paths carry the tree root (strTreePath) plus
                                        // one separator as a prefix, which is removed here. For
                                        // example, with strTreePath "C:\a.olm" (8 characters),
                                        // "C:\a.olm\Inbox" loses 9 characters and becomes "Inbox".
                                        // A path no longer than the prefix plus one is compared
                                        // unchanged.
                                        if (strTreePath.Length + 1 < _path.Length) _path = _path.Remove(0, strTreePath.Length + 1);
                                        // The entry's folder equals the selected folder, compared
                                        // case-insensitively.
                                        if (string.Compare(_path, FileName_KEY, true) == 0) //if Selected folder and folder that is presenet in olm matched in Name
                                        {
                                            // Both flags are cleared before one is set, so a value
                                            // left over from an earlier entry cannot carry into
                                            // this one. Which flag is set depends on the path's
                                            // ending and a few decoded names. These flags later
                                            // decide whether ConvertToEml runs and whether the
                                            // staged file is used as-is.
                                            flag_IS_UNREAD = false;
                                            flag_IS_READ = false;
                                            if (_path.ToLower().EndsWith(MyCode.Decode(11402)))
                                            {
                                                flag_IS_UNREAD = true;
                                            }
                                            else if (_path.ToLower().EndsWith(MyCode.Decode(11427)) || _path.ToLower().EndsWith(MyCode.Decode(11444)))
                                            {
                                                flag_IS_READ = true;
                                            }
                                            else
                                            {
                                                if (_path != MyCode.Decode(11463) && (_path == MyCode.Decode(11474) || _path == MyCode.Decode(11491) || ProgressCounter == 6))
                                                    flag_IS_UNREAD = true;
                                                else if (_path != MyCode.Decode(11463) && (_path == MyCode.Decode(11516) || ProgressCounter == 11))
                                                    flag_IS_READ = true;
                                            }
                                            IsSelected = true;
                                            break;
                                        }
                                        // The entry lies below the selected folder, because its
                                        // key starts with the selected path followed by a decoded
                                        // separator. It gets the same flag logic as an exact
                                        // match.
                                        if (FileName_KEY.IndexOf(string.Concat(_path, MyCode.Decode(11533)), 0) == 0) //if in OLM more folder exist then in Selected Folder
                                        {
                                            flag_IS_UNREAD = false;
                                            flag_IS_READ = false;
                                            if (_path.ToLower().EndsWith(MyCode.Decode(11402)))
                                            {
                                                flag_IS_UNREAD = true;
                                            }
                                            else if (_path.ToLower().EndsWith(MyCode.Decode(11427)) || _path.ToLower().EndsWith(MyCode.Decode(11444)))
                                            {
                                                flag_IS_READ = true;
                                            }
                                            else
                                            {
                                                if (_path != MyCode.Decode(11463) && (_path == MyCode.Decode(11474) || _path == MyCode.Decode(11491) || ProgressCounter == 6))
                                                    flag_IS_UNREAD = true;
                                                else if (_path != MyCode.Decode(11463) && (_path == MyCode.Decode(11516) || ProgressCounter == 11))
                                                    flag_IS_READ = true;
                                            }
                                            IsSelected = true;
                                            break;
                                        }
                                    }
                                }
                                catch { }
                                if (IsSelected && theEntry_Read.IsFile)
                                {
                                    if (caf682524035ff9125ef14b7f5a2118be && Clear_Counter == 25) break;

                                    string StrFileName_TextFile_KEY = string.Empty;
                                    string strFolder = FileName_KEY;
                                    if (strFolder.Length == 0)
                                    {
                                        strFolder = MyCode.Decode(11601);
                                    }
                                    clientImap = clientImap_;
                                    folderInfo_Write = folderInfo_Write_;
                                    folderPath = folderPath_;
                                    //now folder name is in strCurrentFolder
                                    strCurrentFolder = strFolder;
                                    string strShownFolder = strCurrentFolder;
                                    // Long folder names are shortened for display by keeping the
                                    // last 40 characters behind a decoded prefix. For example, a
                                    // 55-character name loses its first 15 characters. The result
                                    // goes into the shared shownFolder field.
                                    if (strShownFolder.Length > 40)
                                    {
                                        strShownFolder = strShownFolder.Remove(0, strShownFolder.Length - 40);
                                        strShownFolder = MyCode.Decode(2162) + strShownFolder;
                                    }
                                    shownFolder = strShownFolder;
                                    int iFolderCount = 1;

                                    // If the key contains the decoded marker, it is cut before the
                                    // character that comes just before the marker. For example, a
                                    // marker at index 10 keeps characters 0-8.
                                    int indexOfEntry = FileName_KEY.IndexOf(MyCode.Decode(11610), 0);
                                    if (indexOfEntry != -1)
                                    {
                                        FileName_KEY = FileName_KEY.Substring(0, indexOfEntry - 1);
                                    }
                                    // Saving type 11 writes to the IMAP server. Only in this mode
                                    // is a server folder chain built from the key.
                                    if (iSavingType == 11) //create subfolders on the server
                                    {
                                        if (IsSelected)
                                            try
                                            {
                                                // Walks the key one backslash-separated level at a
                                                // time, adding each level to folderPath and creating
                                                // any level not seen yet. For example, base "Backup"
                                                // and key "Inbox\Work" give "Backup/Inbox" and then
                                                // "Backup/Inbox/Work". The last level is handled in
                                                // the else branch, which breaks out of the loop.
                                                while (iFolderCount != -1)
                                                {
                                                    iFolderCount = FileName_KEY.IndexOf('\\');
                                                    if (iFolderCount != -1)
                                                    {
                                                        string strFolderLevel = FileName_KEY.Substring(0, iFolderCount);
                                                        // Anything from the first '!' in a level onward is
                                                        // dropped before the level is used as a folder name,
                                                        // so "Sent!2" becomes "Sent".
                                                        int indexOfExclamation = strFolderLevel.IndexOf('!', 0); //remove after !
                                                        if (indexOfExclamation != -1)
                                                        {
                                                            strFolderLevel = strFolderLevel.Remove(indexOfExclamation, strFolderLevel.Length - indexOfExclamation);
                                                        }
                                                        try
                                                        {
                                                            bool _flag_Contains = false;
                                                            for (int xx = 0; xx < listAddedDestination.Count; xx++)
                                                            {
                                                                string strCntentsName = listAddedDestination[xx];
                                                                if (strCntentsName.IndexOf(folderPath + '/' + strFolderLevel, StringComparison.Ordinal) != -1)
                                                                {
                                                                    _flag_Contains = true;
                                                                    break;
                                                                }
                                                            }
                                                            if (_flag_Contains == false)
                                                            {
                                                                folderPath = string.Concat(folderPath, '/', strFolderLevel);
                                                                try
                                                                {
                                                                    // A level is recorded in listAddedDestination only
                                                                    // when CreateFolder returns without throwing.
                                                                    // folderPath is extended either way, so the message
                                                                    // still targets the expected path.
                                                                    clientImap_.CreateFolder(folderPath);
                                                                    try
                                                                    {
                                                                        bool Flag_ = false;
                                                                        for (int xy = 0; xy < listAddedDestination.Count; xy++)
                                                                        {
                                                                            string strCntentsName = listAddedDestination[xy];
                                                                            if (string.Compare(strCntentsName, folderPath, true) == 0)
                                                                            {
                                                                                Flag_ = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if (Flag_ == false)
                                                                            listAddedDestination.Add(folderPath);
                                                                    }
                                                                    catch { }
                                                                }
                                                                catch { }
                                                            }
                                                            else
                                                                folderPath = string.Concat(folderPath, '/', strFolderLevel);
                                                        }
                                                        catch
                                                        {
                                                            folderPath = string.Concat(folderPath, '/', strFolderLevel);
                                                        }
                                                        // Removes the level just handled and its backslash,
                                                        // so the next IndexOf finds the following level.
                                                        FileName_KEY = FileName_KEY.Remove(0, iFolderCount + 1);
                                                    }
                                                    else
                                                    {
                                                        int indexOfExclamation = FileName_KEY.IndexOf('!', 0);
                                                        if (indexOfExclamation != -1) //remove info afterg !
                                                        {
                                                            // The same '!' trimming is applied to the last level
                                                            // as to the earlier ones.
                                                            FileName_KEY = FileName_KEY.Remove(indexOfExclamation, FileName_KEY.Length - indexOfExclamation);
                                                        }
                                                        string strFolderLevel = FileName_KEY;
                                                        try
                                                        {
                                                            bool _flag_Contains = false;
                                                            for (int xx = 0; xx < listAddedDestination.Count; xx++)
                                                            {
                                                                string strCntentsName = listAddedDestination[xx];
                                                                if (strCntentsName.IndexOf(folderPath + '/' + strFolderLevel, StringComparison.Ordinal) != -1)
                                                                {
                                                                    _flag_Contains = true;
                                                                    break;
                                                                }
                                                            }
                                                            if (_flag_Contains == false)
                                                            {
                                                                folderPath = string.Concat(folderPath, '/', strFolderLevel);
                                                                try
                                                                {
                                                                    clientImap_.CreateFolder(folderPath);
                                                                    try
                                                                    {
                                                                        bool Flag_ = false;
                                                                        for (int xy = 0; xy < listAddedDestination.Count; xy++)
                                                                        {
                                                                            string strCntentsName = listAddedDestination[xy];
                                                                            if (string.Compare(strCntentsName, folderPath, true) == 0)
                                                                            {
                                                                                Flag_ = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if (Flag_ == false)
                                                                            listAddedDestination.Add(folderPath);
                                                                    }
                                                                    catch { }
                                                                }
                                                                catch { }
                                                            }
                                                            else
                                                            {
                                                                folderPath = string.Concat(folderPath, '/', strFolderLevel);
                                                            }
                                                        }
                                                        catch
                                                        {
                                                            folderPath = string.Concat(folderPath, '/', strFolderLevel);
                                                        }
                                                        // This is the last level, so the loop stops here;
                                                        // every path through this branch ends the folder
                                                        // walk.
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception) { }
                                    }
                                    int MessageCount_Current = 0;
                                    try
                                    {
                                        if (stopUpload) break; //if Close button pressed
                                        bool Flag_OK = true;

                                        if (iSavingType == 11)
                                        {
                                            try
                                            {
                                                ImapFolderInfo imap = clientImap_.GetFolderInfo(folderPath);
                                                MessageCount_Current = imap.TotalMessageCount;
                                            }
                                            catch { }
                                        }
                                        if (caf682524035ff9125ef14b7f5a2118be && MessageCount_Current >= 25) //save only 25 mail from each folder
                                        {
                                            Flag_OK = false;
                                            try
                                            {
                                                bool _flag_Contains = false;
                                                for (int xx = 0; xx < listAdded.Count; xx++)
                                                {
                                                    string strCntentsName = listAdded[xx];
                                                    if (string.Compare(strCntentsName, folderPath, true) == 0)
                                                    {
                                                        _flag_Contains = true;
                                                        break;
                                                    }
                                                }
                                                if (_flag_Contains == false)
                                                    listAdded.Add(folderPath);
                                            }
                                            catch { }
                                        }
                                        if (Flag_OK)
                                        {
                                            SFolderCount++;

                                            // The label shows the position the new message will
                                            // take, which is the server count plus one.
                                            SetLabelCountText(MessageCount_Current + 1);

                                            // Entries whose full name contains the decoded marker
                                            // are not messages to upload. They are copied raw into
                                            // the staging folder under their own file name, with
                                            // '<', '>' and '\' replaced by '_'.
                                            if (SComplete_FolderName.IndexOf(MyCode.Decode(11610), 0) != -1)
                                            {
                                                int i = theEntry_Read.Name.LastIndexOf('/');
                                                if (i != -1)
                                                {
                                                    try
                                                    {
                                                        string FileName = theEntry_Read.Name.Substring(i + 1);
                                                        FileName = FileName.Replace('<', '_');
                                                        FileName = FileName.Replace('>', '_');
                                                        FileName = FileName.Replace('\\', '_');
                                                        string fileName = strTempFolderPath;
                                                        fileName = fileName + MyCode.Decode(11378) + FileName;
                                                        if (System.IO.File.Exists(fileName)) System.IO.File.Delete(fileName);
                                                        var fileStream_Take = zfZipInputStreamSource.GetInputStream(theEntry_Read);
                                                        var file = System.IO.File.Create(fileName);
                                                        try
                                                        {
                                                            try
                                                            {
                                                                var sr = new System.IO.StreamReader(fileStream_Take);
                                                                int len = 2048;
                                                                var buffer = new byte[2048];
                                                                while (true)
                                                                {
                                                                    // Reads from the sequential stream, which is
                                                                    // positioned at the current entry, in chunks of up
                                                                    // to 2048 bytes until Read returns 0. Each read asks
                                                                    // for at most the length of the last chunk.
                                                                    len = s.Read(buffer, 0, len);
                                                                    if (len > 0)
                                                                    {
                                                                        file.Write(buffer, 0, len);
                                                                    }
                                                                    else
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                                file.Close();
                                                            }
                                                            catch { }
                                                        }
                                                        finally
                                                        {
                                                            if (file != null) file.Dispose();
                                                        }
                                                    }
                                                    catch { }
                                                }
                                                theEntry_Read = s.GetNextEntry();
                                                continue;
                                            }
                                            else
                                            {
                                                // The staged text file is numbered with
                                                // SFolderCount, which grows by one for each entry
                                                // that gets this far, so names do not collide within
                                                // one call.
                                                string StrFileName_TextFile = strTempFolderPath + MyCode.Decode(12062) + SFolderCount.ToString() + MyCode.Decode(12077);
                                                try
                                                {
                                                    if (System.IO.File.Exists(StrFileName_TextFile))
                                                        System.IO.File.Delete(StrFileName_TextFile);
                                                    var fileStream_Take = zfZipInputStreamSource.GetInputStream(theEntry_Read);
                                                    // The entry is read whole as text and written back
                                                    // as text. It goes through StreamReader and
                                                    // StreamWriter, not as raw bytes.
                                                    using (System.IO.StreamReader reader = new System.IO.StreamReader(fileStream_Take))
                                                    {
                                                        using (System.IO.StreamWriter writer = System.IO.File.CreateText(StrFileName_TextFile))
                                                        {
                                                            writer.Write(reader.ReadToEnd());
                                                            writer.Close();
                                                        }
                                                    }
                                                }
                                                catch { }
                                                StrFileName_TextFile_KEY = strTempFolderPath + MyCode.Decode(12062) + SFolderCount.ToString() + MyCode.Decode(12086);
                                                try
                                                {
                                                    if (System.IO.File.Exists(StrFileName_TextFile_KEY))
                                                        System.IO.File.Delete(StrFileName_TextFile_KEY);
                                                }
                                                catch { }
                                                try
                                                {
                                                    // Conversion runs only when neither read flag was
                                                    // set. When a flag was set, the staged text file
                                                    // itself is treated as the message file.
                                                    if (File.Exists(StrFileName_TextFile) && flag_IS_UNREAD == false && flag_IS_READ == false)
                                                    {
                                                        ConvertToEml(StrFileName_TextFile, StrFileName_TextFile_KEY);
                                                    }
                                                    else
                                                    {
                                                        StrFileName_TextFile_KEY = StrFileName_TextFile;
                                                    }
                                                }
                                                catch { }

                                                // The message is loaded only when a file is ready:
                                                // either conversion produced it, or a read flag
                                                // routed the raw file here.
                                                if (System.IO.File.Exists(StrFileName_TextFile_KEY) || flag_IS_UNREAD || flag_IS_READ)
                                                {
                                                    System.IO.FileInfo TheFileInfo = new System.IO.FileInfo(StrFileName_TextFile_KEY);
                                                    // The limit is 25 * 1024 * 1024 = 26,214,400 bytes.
                                                    // A larger file is skipped without notice and is
                                                    // never loaded or uploaded.
                                                    if (TheFileInfo.Length < 25 * (1024 * 1024))
                                                    {
                                                        //Ignor file if Size Exceeds 25MB
                                                        var msg_ = MailMessage.Load(StrFileName_TextFile_KEY);
                                                        MapiMessage.FromMailMessage(msg_, MapiConversionOptions.UnicodeFormat);
                                                        if (iSavingType == 11)
                                                        {
                                                            try
                                                            {
                                                                // The message goes to the folder chain built above.
                                                                // An append failure is ignored, so that message is
                                                                // not uploaded.
                                                                clientImap_.AppendMessage(folderPath, msg_);
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                    // Removes the message file used for upload. When a read flag
                                    // was set this is the staged text file; otherwise the staged
                                    // text file stays until the next call clears the staging
                                    // folder.
                                    if (System.IO.File.Exists(StrFileName_TextFile_KEY))
                                        System.IO.File.Delete(StrFileName_TextFile_KEY);
                                }
                                theEntry_Read = s.GetNextEntry();
                            }
                            catch
                            {
                                // After any error on an entry, the loop tries to move on. If the
                                // stream itself can no longer advance, the loop stops instead of
                                // spinning on the same entry.
                                try
                                {
                                    theEntry_Read = s.GetNextEntry();
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        } // end of resding ended while loop
                        TreeFile.Close();
                    }//end of try
                    catch
                    {
                        TreeFile.Close();
                    }
                }//end of with
            }
            catch { }
        }
        /// <summary>
        /// While a transfer thread exists, closing is refused. The thread is paused only while the
        /// warning box is shown.
        /// </summary>
        private void MainWindow_Closing(Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            try
            {
                string strMsg;
                MessageBoxButtons buttons;
                if (uploadThread != null)
                {
                    {
                        uploadThread?.Suspend();
                        strMsg = MyCode.Decode(12095);
                        buttons = MessageBoxButtons.OK;
                        MessageBox.Show(strMsg, wizardCaption, buttons, MessageBoxIcon.Warning);
                        uploadThread?.Resume();
                        e.Cancel = true;
                    }
                    return;
                }
                else
                {
                    {
                        // With no transfer running, the user must confirm. On Yes, every running
                        // process whose lower-cased name contains a decoded string is killed
                        // before the form closes.
                        strMsg = MyCode.Decode(12271);
                        buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(strMsg, wizardCaption, buttons, MessageBoxIcon.Question);
                        //*** If yes close all window there
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            // If listing or killing a process throws, the outer catch ends the
                            // handler without setting Cancel, so the form still closes.
                            foreach (Process process in Process.GetProcesses())
                            {
                                string Name_Process = process.ProcessName.ToLower();
                                if (Name_Process.Contains(MyCode.Decode(12312)))
                                {
                                    process.Kill();
                                }
                            }
                        }
                        else //if not cancel the event
                        {
                            // Answering No keeps the window open by cancelling the close event.
                            e.Cancel = true;
                        }
                    }
                }
            }
            catch { }
        }

        private void btnBack_Click(Object sender, System.EventArgs e)
        {
        }

        private void rbCSV_CheckedChanged(Object sender, System.EventArgs e)
        {
        }

        private void btnMore_Click(Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Runs only if the decoded executable path exists. It is started with destinationPath in
        /// quotes so a path with spaces stays one argument.
        /// </summary>
        private void btnViewFile_Click(Object sender, System.EventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(MyCode.Decode(12341)))
                {
                    var process = Process.Start(MyCode.Decode(12341), "\"" + destinationPath + "\"");
                    // WaitForExit blocks the UI thread until the started program ends; only then
                    // are the open forms closed and ImportToOutlook called.
                    process.WaitForExit();
                    CloseAllPreviousFormsOpended();
                    ImportToOutlook();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts the same executable with a different decoded argument. This handler neither
        /// checks that the file exists nor waits for the program.
        /// </summary>
        private void btnCheckUpdates_Click(Object sender, System.EventArgs e)
        {
            Process.Start(new System.Diagnostics.ProcessStartInfo(MyCode.Decode(12341), MyCode.Decode(2087)));
        }

        /// <summary>
        /// Called through tvSource.Invoke, so it runs on the UI thread. Because Invoke waits for it
        /// to finish, the caller can read lastAddedNode straight away. The status label is updated
        /// on every call.
        /// </summary>
        public void AddNode(TreeNode treeNodes, string strSource, int iImage, int yImage)
        {
            lblStatus.Text = strSource + MyCode.Decode(12366);
            // The first node added to an empty tree becomes its root, and treeNodes is not used in
            // that case. That root is also selected and focused.
            if (tvSource.Nodes.Count == 0)
            {
                lastAddedNode = tvSource.Nodes.Add(strSource, strSource, iImage, yImage);
                tvSource.SelectedNode = tvSource.Nodes[0];
                tvSource.Focus();
            }
            else
            {
                // Every later node is added under the given parent, so the caller must pass a node
                // that is already in the tree.
                lastAddedNode = treeNodes.Nodes.Add(strSource, strSource, iImage, yImage);
            }
            // The tree is fully expanded after every add, so the user sees nodes appear as the
            // scan runs.
            tvSource.ExpandAll();
        }

        /// <summary>
        /// Lists the archives directly inside the directory first, then recurses into the
        /// subdirectories. Each recursion uses the node added for that subdirectory as the parent.
        /// </summary>
        private void DoEnumenration(string xStrDirectoryPath, TreeNode TnTreeNode)
        {
            try
            {

                //Add all single Olm to showing treeview
                {
                    string file_;
                    // Only the top directory is searched here. The results are filtered below by a
                    // decoded, case-insensitive file ending.
                    string[] FilesInDir = System.IO.Directory.GetFiles(xStrDirectoryPath, MyCode.Decode(12411), System.IO.SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < FilesInDir.Length; i++)
                    {
                        // stopScan is checked only in this per-file loop. The subdirectory loop
                        // below still recurses, but each deeper level stops at its own first file.
                        if (stopScan)
                            break;
                        file_ = FilesInDir[i];
                        if (file_.ToLower().EndsWith(MyCode.Decode(12418)))
                        {
                            // olmFileCount counts every archive found across all recursion levels.
                            olmFileCount += 1;

                            string strFileName = string.Empty;
                            // The node text is the file name after the last separator; if there is
                            // none, the text is empty.
                            int indexOfSeparator = file_.LastIndexOf(Path.DirectorySeparatorChar);
                            if (indexOfSeparator != -1)
                            {
                                strFileName = file_.Substring(indexOfSeparator + 1);
                            }
                            tvSource.Invoke(new Add(AddNode), TnTreeNode, strFileName, 19, 20);

                            // The archive's node is read right after the synchronous Invoke,
                            // before anything else can replace lastAddedNode.
                            TreeNode olmNode = lastAddedNode;
                            using (var TreeFile_File_KEY_ = System.IO.File.OpenRead(file_))
                            {
                                ZipInputStream s_ = new ZipInputStream(TreeFile_File_KEY_);
                                ZipEntry theEntry_ = s_.GetNextEntry();
                                while ((theEntry_ != null))
                                {
                                    try
                                    {
                                        var FolderNameInformation_ = theEntry_.Name;
                                        // Only directory entries without the decoded marker are
                                        // added as folder nodes under the archive's node; file
                                        // entries are passed over.
                                        if (theEntry_.IsDirectory && FolderNameInformation_.IndexOf(MyCode.Decode(11610), 0) == -1)
                                        {
                                            this.AddEntryFolders(theEntry_.Name, olmNode);
                                        }
                                        theEntry_ = s_.GetNextEntry();
                                    }
                                    catch
                                    {
                                        // If moving past a bad entry also fails, the archive is
                                        // treated as unreadable. Its node is turned red and bold
                                        // on the UI thread, and reading that archive stops.
                                        try
                                        {
                                            theEntry_ = s_.GetNextEntry();
                                        }
                                        catch
                                        {
                                            tvSource.Invoke(new Action(() =>
                                            {
                                            lastAddedNode.ForeColor = Color.Red;
                                            olmNode.ForeColor = Color.Red;
                                            Font boldFont = new Font(tvSource.Font, FontStyle.Bold);
                                            olmNode.NodeFont = boldFont;
                                            lastAddedNode.NodeFont = boldFont;
                                            }));
                                            break;
                                        }
                                    }
                                }
                            } //end of using
                        }
                    }
                }

                //*** Add all subfolders to showing treeview
                {

                    // Subdirectories are taken one level at a time; the recursive call handles the
                    // deeper ones.
                    var SubDirectoriesArray = System.IO.Directory.GetDirectories(xStrDirectoryPath, MyCode.Decode(12411), System.IO.SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < SubDirectoriesArray.Length; i++)
                    {
                        string strSubDirectoryPath = SubDirectoriesArray[i];
                        string strSubDirectory = string.Empty;
                        int indexOfSeparator = strSubDirectoryPath.LastIndexOf(Path.DirectorySeparatorChar);
                        if (indexOfSeparator != -1)
                        {
                            strSubDirectory = strSubDirectoryPath.Substring(indexOfSeparator + 1);
                        }
                        //checks if the subdirectory includes files. if not, then it is left out of the tree because we can't do anything
                        string[] FilesInSubDir = System.IO.Directory.GetFiles(strSubDirectoryPath, MyCode.Decode(12411), System.IO.SearchOption.AllDirectories);
                        // A subdirectory gets a node only if some file anywhere beneath it has the
                        // archive ending. Branches with no archives never appear in the tree.
                        if ((FilesInSubDir.Length > 0))
                        {
                            bool hasOlm = false;
                            for (int j = 0; j < FilesInSubDir.Length; j++)
                            {
                                string file_ = FilesInSubDir[j];
                                if (file_.ToLower().EndsWith(MyCode.Decode(12418)))
                                {
                                    hasOlm = true;
                                    break;
                                }
                            }
                            if (hasOlm == true) //if at least one .olm exist in sub folder
                            {
                                // Folder nodes use image index 6 in both states. The node returned
                                // through lastAddedNode becomes the parent for the recursive scan.
                                tvSource.Invoke(new Add(AddNode), TnTreeNode, strSubDirectory, 6, 6);
                                TreeNode folderNode = lastAddedNode;
                                this.DoEnumenration(strSubDirectoryPath, folderNode);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
