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
			
			if (cc17b8f74505de6a54453d6bbfd35dc06 != 0 && cc17b8f74505de6a54453d6bbfd35dc06 != 12)
			{
				if (c99eb96020efbfded8bf3fc294095fa35.ShowDialog() == DialogResult.OK)
				{
					System.DateTime dt = System.DateTime.Now;
					string strDt = dt.ToString("yyyyMMddHHmmss");

					string strpath = c99eb96020efbfded8bf3fc294095fa35.SelectedPath;
					strpath = strpath + Path.DirectorySeparatorChar + "OLMConvert_" + strDt;

					System.IO.DirectoryInfo DInfo;

					DInfo = System.IO.Directory.CreateDirectory(strpath);


					this.cb49d85ed7a7ca97c292a609dae08fd0e.Text = strpath;

					c936ac64e4aa8bb04393d39c51c644baf = @"pst";
				}
			}
			else if (cc17b8f74505de6a54453d6bbfd35dc06 == 0)
			{
				DateTime dt = System.DateTime.Now;
				string strDt = dt.ToString("yyyyMMddHHmmss");

				string sname = @"mbox-" + strDt;

				c813b5a065b1c8129d0c4a4abcb5c8819.FileName = sname;

				if (c813b5a065b1c8129d0c4a4abcb5c8819.ShowDialog() == DialogResult.OK)
				{
					cb49d85ed7a7ca97c292a609dae08fd0e.Text = c813b5a065b1c8129d0c4a4abcb5c8819.FileName;
					c936ac64e4aa8bb04393d39c51c644baf = @"mbox";

				}
			}
			else if (cc17b8f74505de6a54453d6bbfd35dc06 == 12)
			{
				DateTime dt = System.DateTime.Now;
				string strDt = dt.ToString("yyyyMMddHHmmss");

				string sname = @"mbox-" + strDt;

				c813b5a065b1c8129d0c4a4abcb5c8819.FileName = sname;
				c813b5a065b1c8129d0c4a4abcb5c8819.Filter = "All Files|*.*";
				if (c813b5a065b1c8129d0c4a4abcb5c8819.ShowDialog() == DialogResult.OK)
				{
					cb49d85ed7a7ca97c292a609dae08fd0e.Text = c813b5a065b1c8129d0c4a4abcb5c8819.FileName;
					c936ac64e4aa8bb04393d39c51c644baf = @"mbox";

				}


			}

			cc704548695536d2cb362109119e0cacf = cb49d85ed7a7ca97c292a609dae08fd0e.Text;



		}
		
		bool btnCancelClickHandler()
		{
			cc17b8f74505de6a54453d6bbfd35dc06 = 0;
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
                        ImapClient client = new ImapClient(System.Configuration.ConfigurationManager.AppSettings["ImapServer"], 993, cea969b16bf80685ee2731b42b7850c04, c62d1cb7be5e97bf46c67e49b2b92b5c0);
						client.Timeout = 400000;
                        if (!cc22af0a1e13ba6fa3e86ee3c8855076c)
                        {


                            string sf = string.Empty;
                            int anc = this.srcMboxFiles[i].ToString().LastIndexOf(Path.DirectorySeparatorChar);

                            if (anc != -1)
                            {
                                sf = this.srcMboxFiles[i].ToString().Substring(anc + 1);
                                sf = sf.Substring(0, sf.Length - 4);
                            }

                            string rns = this.cb49d85ed7a7ca97c292a609dae08fd0e.Text.ToString();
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

                            this.c8f17adf00ee591e83b3c84ac6b0ff759 = this.srcMboxFiles[i].ToString();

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
                        DisableInterfaceToNotCoverting();
                        return;
                    }
                }

                
                string sh;

                if (cc22af0a1e13ba6fa3e86ee3c8855076c) sh = "Single folder :"; else sh = "Main folder :";

                string h = this.cb49d85ed7a7ca97c292a609dae08fd0e.Text.Trim();
                sh = sh + " \n" + h;
                DisableInterfaceToNotCoverting();
                DialogResult descr = MainWindow.TopMostMessageBox.Show(sh, c2b165321bba8cb2f2949d40c2123a333);
                if (caf682524035ff9125ef14b7f5a2118be)
                {
                    sh = "Html body is not imported! \nPlease check details above./";
                    DialogResult htmlmb = MainWindow.TopMostMessageBox.Show(sh, c2b165321bba8cb2f2949d40c2123a333);
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                DisableInterfaceToNotCoverting();
            }

        }
#endregion
	}
}
