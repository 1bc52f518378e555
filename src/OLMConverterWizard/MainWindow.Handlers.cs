/*
 * Browse sets the destination and output format from savingType, and the upload handler, run on a
 * background thread, sends each path in srcMboxFiles to an IMAP server. For every path it opens a
 * new client and derives a folder name from the file name. It creates that folder under the
 * destination text when missing and passes the work to ReadFolderStructure. Cancel sets
 * stopUpload, which ends the loop before the next file. Errors show a message and re-enable the
 * form through EnableInterfaceAfterConverting.
 */
namespace OLMConverterWizard
{
	using System;
	using System.IO;
	using System.Windows.Forms;
    using Aspose.Email;
    using Aspose.Email.Clients;
    using Aspose.Email.Clients.Imap;
	
	public partial class MainWindow : Form
	{
		
#region handlers
			void btnBrowseClick(object sender, EventArgs e)
		{
			
			// Any savingType other than 0 and 12 picks a folder and creates a subfolder in it
			// named OLMConvert_ plus a 14-digit year-to-second stamp, so each run writes to a
			// fresh folder; the format becomes pst.
			if (savingType != 0 && savingType != 12)
			{
				if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					System.DateTime dt = System.DateTime.Now;
					string strDt = dt.ToString("yyyyMMddHHmmss");

					string strpath = folderBrowserDialog.SelectedPath;
					strpath = strpath + Path.DirectorySeparatorChar + "OLMConvert_" + strDt;

					System.IO.Directory.CreateDirectory(strpath);


					this.txtDestination.Text = strpath;

					savingFormat = @"pst";
				}
			}
			else if (savingType == 0)
			{
				// Type 0 proposes an mbox- file name with the same stamp and keeps whatever filter
				// the dialog already has.
				DateTime dt = System.DateTime.Now;
				string strDt = dt.ToString("yyyyMMddHHmmss");

				string sname = @"mbox-" + strDt;

				saveFileDialog.FileName = sname;

				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					txtDestination.Text = saveFileDialog.FileName;
					savingFormat = @"mbox";

				}
			}
			else if (savingType == 12)
			{
				// Same as type 0, but the filter is first set to all files, and it stays set on
				// the shared dialog for later calls.
				DateTime dt = System.DateTime.Now;
				string strDt = dt.ToString("yyyyMMddHHmmss");

				string sname = @"mbox-" + strDt;

				saveFileDialog.FileName = sname;
				saveFileDialog.Filter = "All Files|*.*";
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					txtDestination.Text = saveFileDialog.FileName;
					savingFormat = @"mbox";

				}


			}

			// This runs even when a dialog was cancelled, so destinationPath takes whatever the
			// text box holds, including typed text; ImportToOutlook reads it.
			destinationPath = txtDestination.Text;



		}
		
		bool btnCancelClickHandler()
		{
			// Resets the saving type to mbox; the true result lets btnCancel_Click set both stop
			// flags.
			savingType = 0;
			return true;
		}
		
		void btnUploadClickHandler()
		{
            try
            {
                // Each file gets its own client, disposed at the end of its pass.
                for (int i = 0; i < this.srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // The server name comes from the ImapServer app setting, on port 993, with
                        // the credentials copied from the form when Upload was clicked.
                        ImapClient client = new ImapClient(System.Configuration.ConfigurationManager.AppSettings["ImapServer"], 993, imapUser, imapPassword);
						client.Timeout = 400000;
                        if (!stopUpload)
                        {


                            string strOlmName = string.Empty;
                            // Takes the text after the last separator and drops its last four
                            // characters, e.g. C:\Mail\Work.olm gives Work; with no separator the
                            // name stays empty and the remote folder ends in a slash.
                            int indexOfSeparator = this.srcMboxFiles[i].ToString().LastIndexOf(Path.DirectorySeparatorChar);

                            if (indexOfSeparator != -1)
                            {
                                strOlmName = this.srcMboxFiles[i].ToString().Substring(indexOfSeparator + 1);
                                strOlmName = strOlmName.Substring(0, strOlmName.Length - 4);
                            }

                            string strRemoteFolder = this.txtDestination.Text;
                            // A failure while checking or creating the folder is ignored, and
                            // ReadFolderStructure still runs with that path.
                            try
                            {
                                strRemoteFolder = strRemoteFolder + @"/" + strOlmName;


                                if (!client.ExistFolder(strRemoteFolder))
                                {
                                    client.CreateFolder(strRemoteFolder);
                                }
                            }
                            catch
                            {
                            }

                            // Set before ReadFolderStructure so it names the file being read.
                            this.currentOlmFile = this.srcMboxFiles[i].ToString();

                            ReadFolderStructure(11, null, strRemoteFolder, this.srcMboxFiles[i].ToString(), strOlmName, client);
                        }
                        else
                        {
                            // Cancel stops here, before the next file is read; the summary then
                            // starts with Single folder.
                            break;
                        }
                        try
                        {
                            client.Dispose();
                        }
                        catch { }


                    }
                    catch (Exception err1)
                    {
                        // An error for one file stops the whole run: the remaining files and the
                        // summary are skipped.
                        MessageBox.Show(err1.Message);
                        EnableInterfaceAfterConverting();
                        return;
                    }
                }

                
                string strMessage;

                if (stopUpload) strMessage = "Single folder :"; else strMessage = "Main folder :";

                strMessage = strMessage + " \n" + this.txtDestination.Text.Trim();
                EnableInterfaceAfterConverting();
                MainWindow.TopMostMessageBox.Show(strMessage, wizardCaption);
                // When the flag is set, a second box reports that HTML bodies were left out;
                // ConvertToEml then sets only the text body.
                if (caf682524035ff9125ef14b7f5a2118be)
                {
                    strMessage = "Html body is not imported! \nPlease check details above./";
                    MainWindow.TopMostMessageBox.Show(strMessage, wizardCaption);
                }

            }
            catch (Exception err)
            {
                // Errors outside the per-file block, such as while showing the summary, are
                // reported and the form is re-enabled.
                MessageBox.Show(err.Message);
                EnableInterfaceAfterConverting();
            }

        }
#endregion
	}
}
