/*
 * A Windows Forms wizard that scans a chosen folder into a checkable tree, collects the checked
 * .olm nodes and uploads them on a background thread. Scanning and uploading run off the UI thread
 * and touch controls only through Invoke. Cancel sets volatile stop flags, and the upload loop
 * reads stopUpload. CollectSelection fills srcMboxFiles and ListSelectedPath from the tree before
 * each upload. ConvertToEml turns an OLM message XML and its extracted attachments into a MIME
 * .eml with MimeKit.
 */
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
        /// <summary>
        /// Matches the AddNode calls made through Invoke, so nodes are created on the tree's UI
        /// thread.
        /// </summary>
        delegate void Add(TreeNode treeNodes, string strSource, int iImage, int yImage);

        /// <summary>
        /// Read by ConvertToEml and by the upload summary.
        /// </summary>
        readonly bool caf682524035ff9125ef14b7f5a2118be = true; // trial: 25 messages a folder, no HTML body
        int savingType = 0; // 0 = mbox file
        string savingFormat;
        string wizardCaption = "OLM Yahoo Wizard";
        string imapUser;
        string imapPassword;
        string currentOlmFile;
        string shownFolder; // shown beside the count
        string destinationPath; // chosen with Browse
        /// <summary>
        /// These are volatile because Cancel sets them on the UI thread while worker threads read
        /// them.
        /// </summary>
        volatile bool stopUpload;
        volatile bool stopScan;
        int olmFileCount;
        Thread uploadThread; // null when idle
        TreeNode lastAddedNode;
        /// <summary>
        /// CollectSelection fills this with full tree paths; entries are read back with ToString.
        /// </summary>
        ArrayList srcMboxFiles = new ArrayList();
        List<string> ListSelectedPath = new List<string>();

        FolderBrowserDialog folderBrowserDialog;
        SaveFileDialog saveFileDialog;
        TreeView tvSource;
        Label lblStatus;
        TextBox txtDestination;
        Button btnSource, btnBrowse, btnUpload, btnCancel, btnViewFile, btnCheckUpdates;
        Label lblDestination, lblUser, lblPassword, lblCount;
        TextBox txtUser, txtPassword;

        public MainWindow()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            folderBrowserDialog = new FolderBrowserDialog();
            saveFileDialog = new SaveFileDialog();
            btnSource = new Button { Text = "Select source folder...", Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(180, 25) };
            lblStatus = new Label { Location = new System.Drawing.Point(200, 17), Size = new System.Drawing.Size(428, 20) };
            tvSource = new TreeView { CheckBoxes = true, PathSeparator = Path.DirectorySeparatorChar.ToString(), Location = new System.Drawing.Point(12, 45), Size = new System.Drawing.Size(616, 250) };
            lblDestination = new Label { Text = "Destination folder:", Location = new System.Drawing.Point(12, 307), Size = new System.Drawing.Size(115, 20) };
            txtDestination = new TextBox { Location = new System.Drawing.Point(130, 304), Size = new System.Drawing.Size(400, 20) };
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
            tvSource.AfterCheck += new TreeViewEventHandler(tvSource_AfterCheck);
            btnBrowse.Click += new EventHandler(btnBrowseClick);
            btnUpload.Click += new EventHandler(btnUpload_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnViewFile.Click += new EventHandler(btnViewFile_Click);
            btnCheckUpdates.Click += new EventHandler(btnCheckUpdates_Click);
            FormClosing += new FormClosingEventHandler(MainWindow_Closing);

            ClientSize = new System.Drawing.Size(640, 472);
            Controls.AddRange(new Control[] { btnSource, lblStatus, tvSource, lblDestination, txtDestination, btnBrowse, lblUser, txtUser, lblPassword, txtPassword, lblCount, btnUpload, btnCancel, btnViewFile, btnCheckUpdates });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = wizardCaption;
        }

        void btnSource_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                return;
            string strSource = folderBrowserDialog.SelectedPath;
            tvSource.Nodes.Clear();
            olmFileCount = 0;
            stopScan = false;
            // The scan runs on a background thread, so the window stays responsive and the thread
            // does not keep the process alive on exit. It adds the root through Invoke, enumerates
            // beneath lastAddedNode, then reports the count.
            new Thread(() =>
            {
                tvSource.Invoke(new Add(AddNode), null, strSource, 6, 6);
                DoEnumenration(strSource, lastAddedNode);
                Invoke(new Action(() => lblStatus.Text = olmFileCount + " .olm file(s) found"));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Setting a child's Checked raises AfterCheck again for that child, so one click
        /// propagates through the whole subtree.
        /// </summary>
        void tvSource_AfterCheck(object sender, TreeViewEventArgs e)
        {
            foreach (TreeNode node in e.Node.Nodes)
                node.Checked = e.Node.Checked;
        }

        void btnUpload_Click(object sender, EventArgs e)
        {
            imapUser = txtUser.Text;
            imapPassword = txtPassword.Text;
            // Both lists are cleared first so a second upload does not repeat paths from the
            // first.
            srcMboxFiles.Clear();
            ListSelectedPath.Clear();
            CollectSelection(tvSource.Nodes, false);
            stopUpload = false;
            EnableInterface(false);
            uploadThread = new Thread(btnUploadClickHandler) { IsBackground = true };
            uploadThread.Start();
        }

        // srcMboxFiles: each .olm with a checked node; ListSelectedPath: each checked node below a .olm.
        // Returns whether one of the nodes or a node below them is checked.
        bool CollectSelection(TreeNodeCollection nodes, bool belowOlm)
        {
            bool anyChecked = false;
            foreach (TreeNode node in nodes)
            {
                // A node counts as an .olm only when no ancestor does, judged by its lowercased
                // text ending with the decoded suffix; checked nodes below it are collected as
                // paths.
                bool isOlm = !belowOlm && node.Text.ToLower().EndsWith(MyCode.Decode(12418));
                if (belowOlm && node.Checked)
                    ListSelectedPath.Add(node.FullPath);
                // The non-short-circuit | always recurses, so checked descendants are collected
                // even when the node itself is checked. Example: root > A.olm > Inbox with only
                // Inbox checked adds Inbox's path to ListSelectedPath; the call for A.olm's
                // children returns true, so A.olm's path goes into srcMboxFiles.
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
                stopUpload = true;
                stopScan = true;
            }
        }

        void EnableInterface(bool enabled)
        {
            // Cancel and Check for updates are left out of the list, so Cancel stays usable during
            // an upload.
            foreach (Control control in new Control[] { btnSource, tvSource, txtDestination, btnBrowse, txtUser, txtPassword, btnUpload, btnViewFile })
                control.Enabled = enabled;
        }

        void EnableInterfaceAfterConverting()
        {
            uploadThread = null;
            // Called from the upload thread; Invoke moves the re-enabling onto the UI thread and
            // waits until it is done.
            Invoke(new Action(() => EnableInterface(true)));
        }

        void SetLabelCountText(int count)
        {
            Invoke(new Action(() => lblCount.Text = shownFolder + " : " + count));
        }

        // Adds the nodes of a zip directory entry (a/b/c/) below the .olm node, reusing those already there.
        void AddEntryFolders(string strEntryName, TreeNode TnTreeNode)
        {
            tvSource.Invoke(new Action(() =>
            {
                foreach (string strFolder in strEntryName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Looks up a child by key, and null means no such child, so one is added and
                    // lastAddedNode is taken as the new node. Example: a/b/ under X reuses X/a if
                    // present, then adds or reuses b beneath it.
                    TreeNode folderNode = TnTreeNode.Nodes[strFolder];
                    if (folderNode == null)
                    {
                        AddNode(TnTreeNode, strFolder, 6, 6);
                        folderNode = lastAddedNode;
                    }
                    TnTreeNode = folderNode;
                }
            }));
        }

        void CloseAllPreviousFormsOpended()
        {
            // ToArray takes a snapshot, since closing a form removes it from OpenForms during the
            // loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                if (form != this)
                    form.Close();
        }

        // Opens each .pst in the destination with the file browser (on Windows in Outlook).
        bool ImportToOutlook()
        {
            bool opened = false;
            if (Directory.Exists(destinationPath))
                foreach (string strPst in Directory.GetFiles(destinationPath, "*.pst"))
                {
                    // Quoting keeps a path with spaces as a single argument.
                    Process.Start(MyCode.Decode(12341), "\"" + strPst + "\"");
                    opened = true;
                }
            return opened;
        }

        // An OLM message (<emails><email>…) to an .eml file; attachments are taken from the folder of the XML,
        // where ReadFolderStructure has extracted them.
        void ConvertToEml(string strXmlPath, string strEmlPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strXmlPath);
            XmlNode email = doc.SelectSingleNode("/emails/email");
            // Returns null when the element is absent, so optional fields can be skipped.
            Func<string, string> text = name => email.SelectSingleNode(name)?.InnerText;

            MimeMessage message = new MimeMessage();
            message.Subject = text("OPFMessageCopySubject") ?? string.Empty;
            string strDate = text("OPFMessageCopySentTime");
            // Parsed with the invariant culture; a time without a zone is taken as UTC and the
            // result is kept in UTC. An unparsable value throws.
            if (strDate != null)
                message.Date = DateTime.Parse(strDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
            string strMessageId = text("OPFMessageCopyMessageID");
            if (!string.IsNullOrEmpty(strMessageId))
                message.MessageId = strMessageId.Trim('<', '>');
            AddAddresses(message.From, email.SelectNodes("OPFMessageCopyFromAddresses/emailAddress"));
            // Falls back to the sender address when no From address is listed.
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
                // Only the last URL segment is used, with <, > and \ replaced by _, e.g.
                // x/<photo.jpg> becomes _photo.jpg_. Files that do not exist are skipped.
                string strFile = Path.Combine(Path.GetDirectoryName(strXmlPath), strUrl.Substring(strUrl.LastIndexOf('/') + 1).Replace('<', '_').Replace('>', '_').Replace('\\', '_'));
                if (File.Exists(strFile))
                    body.Attachments.Add(attachment.GetAttribute("OPFAttachmentName"), File.ReadAllBytes(strFile), ContentType.Parse(attachment.GetAttribute("OPFAttachmentContentType")));
            }
            message.Body = body.ToMessageBody();
            message.WriteTo(strEmlPath);
        }

        static void AddAddresses(InternetAddressList list, XmlNodeList addresses)
        {
            // GetAttribute returns an empty string for a missing attribute, so an address without
            // a name gets an empty display name.
            foreach (XmlElement address in addresses)
                list.Add(new MailboxAddress(address.GetAttribute("OPFContactEmailAddressName"), address.GetAttribute("OPFContactEmailAddressAddress")));
        }

        /// <summary>A message box on top of the other windows.</summary>
        public static class TopMostMessageBox
        {
            public static DialogResult Show(string text, string caption)
            {
                // DefaultDesktopOnly shows the box on the active desktop with no owner window.
                return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
    }
}
