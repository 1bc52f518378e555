#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using MimeKit;
using OLMConverter;

#endregion Using Directives

namespace OLMConverterWizard
{
    public partial class MainWindow : Form
    {
        delegate void Add(TreeNode treeNodes, string strSource, int iImage, int yImage);

        readonly bool caf682524035ff9125ef14b7f5a2118be = true; // trial: 25 messages a folder, no HTML body
        int cc17b8f74505de6a54453d6bbfd35dc06 = 0; // destination mode: 0 = mbox file
        string c936ac64e4aa8bb04393d39c51c644baf; // format
        string c2b165321bba8cb2f2949d40c2123a333 = "OLM Yahoo Wizard";
        string cea969b16bf80685ee2731b42b7850c04; // IMAP user
        string c62d1cb7be5e97bf46c67e49b2b92b5c0; // IMAP password
        string c8f17adf00ee591e83b3c84ac6b0ff759; // .olm being uploaded
        string c53682d0c66f71bdd7ea4bdc734baef8e; // folder shown beside the count
        string cc704548695536d2cb362109119e0cacf; // destination chosen with Browse
        volatile bool cc22af0a1e13ba6fa3e86ee3c8855076c; // stop upload
        volatile bool cdbf376ee3edb55559682486e1ef575af; // stop scan
        int cbc567b418b2c676ca11e7c4caaf64271; // .olm files found
        Thread cfa51fbabff27a034a4ed08c96a7230d6; // the upload, null when idle
        TreeNode c7a25e7d66bf2c7ea41ffd37c41fd8dcc; // last node added
        ArrayList srcMboxFiles = new ArrayList();
        List<string> ListSelectedPath = new List<string>();

        FolderBrowserDialog c99eb96020efbfded8bf3fc294095fa35;
        SaveFileDialog c813b5a065b1c8129d0c4a4abcb5c8819;
        TreeView c2b31fa288428cc12defba695e1db6a45;
        Label caca4d7ed5b920266be05ba492402c794;
        TextBox cb49d85ed7a7ca97c292a609dae08fd0e;
        Button btnSource, btnBrowse, btnUpload, btnCancel, btnViewFile, btnCheckUpdates;
        Label lblDestination, lblUser, lblPassword, lblCount;
        TextBox txtUser, txtPassword;

        public MainWindow()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            c99eb96020efbfded8bf3fc294095fa35 = new FolderBrowserDialog();
            c813b5a065b1c8129d0c4a4abcb5c8819 = new SaveFileDialog();
            btnSource = new Button { Text = "Select source folder...", Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(180, 25) };
            caca4d7ed5b920266be05ba492402c794 = new Label { Location = new System.Drawing.Point(200, 17), Size = new System.Drawing.Size(428, 20) };
            c2b31fa288428cc12defba695e1db6a45 = new TreeView { CheckBoxes = true, PathSeparator = Path.DirectorySeparatorChar.ToString(), Location = new System.Drawing.Point(12, 45), Size = new System.Drawing.Size(616, 250) };
            lblDestination = new Label { Text = "Destination folder:", Location = new System.Drawing.Point(12, 307), Size = new System.Drawing.Size(115, 20) };
            cb49d85ed7a7ca97c292a609dae08fd0e = new TextBox { Location = new System.Drawing.Point(130, 304), Size = new System.Drawing.Size(400, 20) };
            btnBrowse = new Button { Text = "Browse...", Location = new System.Drawing.Point(538, 302), Size = new System.Drawing.Size(90, 25) };
            lblUser = new Label { Text = "IMAP user:", Location = new System.Drawing.Point(12, 339), Size = new System.Drawing.Size(115, 20) };
            txtUser = new TextBox { Location = new System.Drawing.Point(130, 336), Size = new System.Drawing.Size(200, 20) };
            lblPassword = new Label { Text = "Password:", Location = new System.Drawing.Point(12, 371), Size = new System.Drawing.Size(115, 20) };
            txtPassword = new TextBox { UseSystemPasswordChar = true, Location = new System.Drawing.Point(130, 368), Size = new System.Drawing.Size(200, 20) };
            lblCount = new Label { Location = new System.Drawing.Point(12, 403), Size = new System.Drawing.Size(616, 20) };
            btnUpload = new Button { Text = "Upload", Location = new System.Drawing.Point(12, 435), Size = new System.Drawing.Size(90, 25) };
            btnCancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(110, 435), Size = new System.Drawing.Size(90, 25) };
            btnViewFile = new Button { Text = "View file", Location = new System.Drawing.Point(208, 435), Size = new System.Drawing.Size(90, 25) };
            btnCheckUpdates = new Button { Text = "Check for updates", Location = new System.Drawing.Point(488, 435), Size = new System.Drawing.Size(140, 25) };

            btnSource.Click += new EventHandler(btnSource_Click);
            c2b31fa288428cc12defba695e1db6a45.AfterCheck += new TreeViewEventHandler(c2b31fa288428cc12defba695e1db6a45_AfterCheck);
            btnBrowse.Click += new EventHandler(btnBrowseClick);
            btnUpload.Click += new EventHandler(btnUpload_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnViewFile.Click += new EventHandler(btnViewFile_Click);
            btnCheckUpdates.Click += new EventHandler(btnCheckUpdates_Click);
            FormClosing += new FormClosingEventHandler(MainWindow_Closing);

            ClientSize = new System.Drawing.Size(640, 472);
            Controls.AddRange(new Control[] { btnSource, caca4d7ed5b920266be05ba492402c794, c2b31fa288428cc12defba695e1db6a45, lblDestination, cb49d85ed7a7ca97c292a609dae08fd0e, btnBrowse, lblUser, txtUser, lblPassword, txtPassword, lblCount, btnUpload, btnCancel, btnViewFile, btnCheckUpdates });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = c2b165321bba8cb2f2949d40c2123a333;
        }

        void btnSource_Click(object sender, EventArgs e)
        {
            if (c99eb96020efbfded8bf3fc294095fa35.ShowDialog() != DialogResult.OK)
                return;
            string strSource = c99eb96020efbfded8bf3fc294095fa35.SelectedPath;
            c2b31fa288428cc12defba695e1db6a45.Nodes.Clear();
            cbc567b418b2c676ca11e7c4caaf64271 = 0;
            cdbf376ee3edb55559682486e1ef575af = false;
            new Thread(() =>
            {
                c2b31fa288428cc12defba695e1db6a45.Invoke(new Add(Add1), null, strSource, 6, 6);
                DoEnumenration(strSource, c7a25e7d66bf2c7ea41ffd37c41fd8dcc);
                Invoke(new Action(() => caca4d7ed5b920266be05ba492402c794.Text = cbc567b418b2c676ca11e7c4caaf64271 + " .olm file(s) found"));
            }) { IsBackground = true }.Start();
        }

        void c2b31fa288428cc12defba695e1db6a45_AfterCheck(object sender, TreeViewEventArgs e)
        {
            foreach (TreeNode node in e.Node.Nodes)
                node.Checked = e.Node.Checked;
        }

        void btnUpload_Click(object sender, EventArgs e)
        {
            cea969b16bf80685ee2731b42b7850c04 = txtUser.Text;
            c62d1cb7be5e97bf46c67e49b2b92b5c0 = txtPassword.Text;
            srcMboxFiles.Clear();
            ListSelectedPath.Clear();
            CollectSelection(c2b31fa288428cc12defba695e1db6a45.Nodes, false);
            cc22af0a1e13ba6fa3e86ee3c8855076c = false;
            EnableInterface(false);
            cfa51fbabff27a034a4ed08c96a7230d6 = new Thread(btnUploadClickHandler) { IsBackground = true };
            cfa51fbabff27a034a4ed08c96a7230d6.Start();
        }

        // srcMboxFiles: each .olm with a checked node; ListSelectedPath: each checked node below a .olm.
        // Returns whether one of the nodes or a node below them is checked.
        bool CollectSelection(TreeNodeCollection nodes, bool belowOlm)
        {
            bool anyChecked = false;
            foreach (TreeNode node in nodes)
            {
                bool isOlm = !belowOlm && node.Text.ToLower().EndsWith(MyCode.Decode(12418));
                if (belowOlm && node.Checked)
                    ListSelectedPath.Add(node.FullPath);
                bool isChecked = CollectSelection(node.Nodes, belowOlm || isOlm) | node.Checked;
                if (isOlm && isChecked)
                    srcMboxFiles.Add(node.FullPath);
                anyChecked |= isChecked;
            }
            return anyChecked;
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            if (btnCancelClickHandler())
            {
                cc22af0a1e13ba6fa3e86ee3c8855076c = true;
                cdbf376ee3edb55559682486e1ef575af = true;
            }
        }

        void EnableInterface(bool enabled)
        {
            foreach (Control control in new Control[] { btnSource, c2b31fa288428cc12defba695e1db6a45, cb49d85ed7a7ca97c292a609dae08fd0e, btnBrowse, txtUser, txtPassword, btnUpload, btnViewFile })
                control.Enabled = enabled;
        }

        void DisableInterfaceToNotCoverting()
        {
            cfa51fbabff27a034a4ed08c96a7230d6 = null;
            Invoke(new Action(() => EnableInterface(true)));
        }

        void SetLabelCountText(int count)
        {
            Invoke(new Action(() => lblCount.Text = c53682d0c66f71bdd7ea4bdc734baef8e + " : " + count));
        }

        // Adds the nodes of a zip directory entry (a/b/c/) below the .olm node, reusing those already there.
        void DoEnumenration_(string strEntryName, TreeNode TnTreeNode)
        {
            c2b31fa288428cc12defba695e1db6a45.Invoke(new Action(() =>
            {
                foreach (string strFolder in strEntryName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    TreeNode TN_ = TnTreeNode.Nodes[strFolder];
                    if (TN_ == null)
                    {
                        Add1(TnTreeNode, strFolder, 6, 6);
                        TN_ = c7a25e7d66bf2c7ea41ffd37c41fd8dcc;
                    }
                    TnTreeNode = TN_;
                }
            }));
        }

        void CloseAllPreviousFormsOpended()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                if (form != this)
                    form.Close();
        }

        // Opens each .pst in the destination with the file browser (on Windows in Outlook).
        bool ImportToOutlook()
        {
            bool opened = false;
            if (Directory.Exists(cc704548695536d2cb362109119e0cacf))
                foreach (string strPst in Directory.GetFiles(cc704548695536d2cb362109119e0cacf, "*.pst"))
                {
                    Process.Start(MyCode.Decode(12341), "\"" + strPst + "\"");
                    opened = true;
                }
            return opened;
        }

        // An OLM message (<emails><email>…) to an .eml file; attachments are taken from the folder of the XML,
        // where ReadFolderStructure has extracted them.
        void TestEncode(string strXmlPath, string strEmlPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strXmlPath);
            XmlNode email = doc.SelectSingleNode("/emails/email");
            Func<string, string> text = name => email.SelectSingleNode(name)?.InnerText;

            MimeMessage message = new MimeMessage();
            message.Subject = text("OPFMessageCopySubject") ?? string.Empty;
            string strDate = text("OPFMessageCopySentTime");
            if (strDate != null)
                message.Date = DateTime.Parse(strDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
            string strMessageId = text("OPFMessageCopyMessageID");
            if (!string.IsNullOrEmpty(strMessageId))
                message.MessageId = strMessageId.Trim('<', '>');
            AddAddresses(message.From, email.SelectNodes("OPFMessageCopyFromAddresses/emailAddress"));
            if (message.From.Count == 0)
                AddAddresses(message.From, email.SelectNodes("OPFMessageCopySenderAddress/emailAddress"));
            AddAddresses(message.To, email.SelectNodes("OPFMessageCopyToAddresses/emailAddress"));
            AddAddresses(message.Cc, email.SelectNodes("OPFMessageCopyCCAddresses/emailAddress"));

            BodyBuilder body = new BodyBuilder { TextBody = text("OPFMessageCopyBody") };
            if (!caf682524035ff9125ef14b7f5a2118be)
                body.HtmlBody = text("OPFMessageCopyHTMLBody");
            foreach (XmlElement attachment in email.SelectNodes("OPFMessageCopyAttachmentList/messageAttachment"))
            {
                string strUrl = attachment.GetAttribute("OPFAttachmentURL");
                string strFile = Path.Combine(Path.GetDirectoryName(strXmlPath), strUrl.Substring(strUrl.LastIndexOf('/') + 1).Replace('<', '_').Replace('>', '_').Replace('\\', '_'));
                if (File.Exists(strFile))
                    body.Attachments.Add(attachment.GetAttribute("OPFAttachmentName"), File.ReadAllBytes(strFile), ContentType.Parse(attachment.GetAttribute("OPFAttachmentContentType")));
            }
            message.Body = body.ToMessageBody();
            message.WriteTo(strEmlPath);
        }

        static void AddAddresses(InternetAddressList list, XmlNodeList addresses)
        {
            foreach (XmlElement address in addresses)
                list.Add(new MailboxAddress(address.GetAttribute("OPFContactEmailAddressName"), address.GetAttribute("OPFContactEmailAddressAddress")));
        }

        /// <summary>A message box on top of the other windows.</summary>
        public static class TopMostMessageBox
        {
            public static DialogResult Show(string text, string caption)
            {
                return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
    }
}
