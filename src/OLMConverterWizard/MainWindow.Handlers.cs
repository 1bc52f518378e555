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
			
			if (savingType != 0 && savingType != 12)
			{
				if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					System.DateTime dt = System.DateTime.Now;
					string strDt = dt.ToString("yyyyMMddHHmmss");

					string strpath = folderBrowserDialog.SelectedPath;
					strpath = strpath + Path.DirectorySeparatorChar + "OLMConvert_" + strDt;

					System.IO.DirectoryInfo DInfo;

					DInfo = System.IO.Directory.CreateDirectory(strpath);


					this.txtDestination.Text = strpath;

					savingFormat = @"pst";
				}
			}
			else if (savingType == 0)
			{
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

			destinationPath = txtDestination.Text;



		}
		
		bool btnCancelClickHandler()
		{
			savingType = 0;
			return true;
		}
		
		void btnUploadClickHandler()
		{
            try
            {
                for (int i = 0; i < this.srcMboxFiles.Count; i++)
                {
                    try
                    {
                        ImapClient client = new ImapClient(System.Configuration.ConfigurationManager.AppSettings["ImapServer"], 993, imapUser, imapPassword);
						client.Timeout = 400000;
                        if (!stopUpload)
                        {


                            string sf = string.Empty;
                            int anc = this.srcMboxFiles[i].ToString().LastIndexOf(Path.DirectorySeparatorChar);

                            if (anc != -1)
                            {
                                sf = this.srcMboxFiles[i].ToString().Substring(anc + 1);
                                sf = sf.Substring(0, sf.Length - 4);
                            }

                            string rns = this.txtDestination.Text.ToString();
                            try
                            {
                                rns = rns + @"/" + sf;


                                if (!client.ExistFolder(rns))
                                {
                                    client.CreateFolder(rns);
                                }
                            }
                            catch
                            {
                            }

                            this.currentOlmFile = this.srcMboxFiles[i].ToString();

                            ReadFolderStructure(11, null, rns, this.srcMboxFiles[i].ToString(), sf, client);
                        }
                        else
                        {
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
                        DialogResult tmp = MessageBox.Show(err1.Message);
                        EnableInterfaceAfterConverting();
                        return;
                    }
                }

                
                string sh;

                if (stopUpload) sh = "Single folder :"; else sh = "Main folder :";

                string h = this.txtDestination.Text.Trim();
                sh = sh + " \n" + h;
                EnableInterfaceAfterConverting();
                DialogResult descr = MainWindow.TopMostMessageBox.Show(sh, wizardCaption);
                if (caf682524035ff9125ef14b7f5a2118be)
                {
                    sh = "Html body is not imported! \nPlease check details above./";
                    DialogResult htmlmb = MainWindow.TopMostMessageBox.Show(sh, wizardCaption);
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                EnableInterfaceAfterConverting();
            }

        }
#endregion
	}
}
