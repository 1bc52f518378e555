/*
 * Each test writes .olm archives into a new temporary folder, starts a wizard, drives it the way a
 * user would, and checks either its private state or what arrived on the IMAP test server
 * afterwards. Uploads go into a newly named top folder, so tests never see each other's messages.
 * Message boxes are answered in the order the wizard shows them, so each Answer call matches one
 * box that the test expects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using OLMConverterWizard;
using OLMConverter;
using Xunit;
using static OLMYahooWizard.Tests.Wizard;

namespace OLMYahooWizard.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// These are paths inside an archive. The trailing slash lets a file name be appended
        /// directly.
        /// </summary>
        const string Inbox = "Accounts/me/com.microsoft.__Messages/Inbox/";
        const string Sent = "Accounts/me/com.microsoft.__Messages/Sent/";

        static string Destination()
        {
            // A "T" followed by 8 hex digits, which gives each test its own top folder on the
            // server.
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static string[] Paths(TreeNodeCollection nodes)
        {
            // Flattens the tree depth first and joins each node's Text with its ancestors' Text,
            // e.g. "a.olm", then "a.olm/Accounts".
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Text }.Concat(Paths(n.Nodes).Select(p => n.Text + "/" + p))).ToArray();
        }

        [Fact]
        public void Start_ShowsTheWizardWindow()
        {
            using (Wizard wizard = new Wizard())
            {
                Assert.Equal("OLM Yahoo Wizard", wizard.Window.Text);
                Assert.True(wizard.Get<TreeView>("tvSource").CheckBoxes);
                string[] buttons = wizard.Window.Controls.OfType<Button>().Where(b => b.Visible && b.Enabled).Select(b => b.Text).ToArray();
                // The order is the order of the window's Controls collection, limited to buttons
                // that are visible and enabled.
                Assert.Equal(new[] { "Select source folder...", "Browse...", "Upload", "Cancel", "View file", "Check for updates" }, buttons);
            }
        }

        [Fact]
        public void LoadSources_ShowsTheOlmFilesAndTheFoldersInsideThem()
        {
            string folder = NewFolder();
            // a.olm's attachment folder and the folder holding only notes.txt are expected to be
            // missing from the tree, while the nested sub/deeper path is kept.
            Olm(Path.Combine(folder, "a.olm"), Entry(Inbox + "com.microsoft.__Attachments/n.txt", "x"), Entry(Inbox + "m.xml", Message("one")), Entry(Sent + "m.xml", Message("two")));
            Olm(Path.Combine(folder, "sub", "deeper", "b.olm"), Entry("Local/Drafts/m.xml", Message("three")));
            Directory.CreateDirectory(Path.Combine(folder, "empty"));
            File.WriteAllText(Path.Combine(folder, "empty", "notes.txt"), "no archive here");
            using (Wizard wizard = new Wizard())
            {
                wizard.LoadSources(folder);
                TreeNode root = wizard.Get<TreeView>("tvSource").Nodes.Cast<TreeNode>().Single();
                Assert.Equal(folder, root.Text);
                Assert.Equal(new[] { "a.olm", "a.olm/Accounts", "a.olm/Accounts/me", "a.olm/Accounts/me/com.microsoft.__Messages",
                    "a.olm/Accounts/me/com.microsoft.__Messages/Inbox", "a.olm/Accounts/me/com.microsoft.__Messages/Sent",
                    "sub", "sub/deeper", "sub/deeper/b.olm", "sub/deeper/b.olm/Local", "sub/deeper/b.olm/Local/Drafts" }, Paths(root.Nodes));
                // Counts only archives, two here, wherever they sit in the folder.
                Assert.Equal("2 .olm file(s) found", wizard.Get<Label>("lblStatus").Text);
            }
        }

        [Fact]
        public void LoadSources_ShowsACorruptOlmRedAndGoesOn()
        {
            string folder = NewFolder();
            Olm(Path.Combine(folder, "good.olm"), Entry(Inbox + "m.xml", Message("one")));
            byte[] zip = File.ReadAllBytes(Path.Combine(folder, "good.olm"));
            // Keeps only the first half of a valid archive, which cuts off the zip's central
            // directory at the end.
            File.WriteAllBytes(Path.Combine(folder, "bad.olm"), zip.Take(zip.Length / 2).ToArray());
            Olm(Path.Combine(folder, "sub", "later.olm"), Entry(Inbox + "m.xml", Message("two")));
            using (Wizard wizard = new Wizard())
            {
                wizard.LoadSources(folder);
                TreeNode bad = wizard.Node("bad.olm");
                Assert.Equal(Color.Red, bad.ForeColor);
                Assert.True(bad.NodeFont.Bold);
                Assert.NotEqual(Color.Red, wizard.Node("good.olm").ForeColor);
                // An archive found after the broken one still loads, so one bad file does not stop
                // the scan.
                Assert.NotNull(wizard.Node("sub/later.olm/Accounts/me/com.microsoft.__Messages/Inbox"));
            }
        }

        [Fact]
        public void CheckingAnOlm_SelectsItsFolders_AndAWrongPasswordUploadsNothing()
        {
            string folder = NewFolder(), destination = Destination();
            Olm(Path.Combine(folder, "a.olm"), Entry(Inbox + "m.xml", Message("one")), Entry(Sent + "m.xml", Message("two")));
            Olm(Path.Combine(folder, "b.olm"), Entry(Inbox + "m.xml", Message("three")));
            using (Wizard wizard = new Wizard())
            {
                wizard.LoadSources(folder);
                wizard.Do(() => wizard.Node("a.olm").Checked = true);
                // Checking an archive node checks every folder below it but nothing in the other
                // archive.
                Assert.True(wizard.Node("a.olm/Accounts/me/com.microsoft.__Messages/Sent").Checked);
                Assert.False(wizard.Node("b.olm/Accounts").Checked);

                wizard.Upload(destination, "wrong");
                // A wrong password shows a box containing "Authentication failed".
                Assert.Contains("Authentication failed", Answer("OK"));
                wizard.WaitUntilIdle();

                string olm = Path.Combine(folder, "a.olm");
                // Only the checked archive is listed. Its folders follow as paths under the
                // archive file, in tree order.
                Assert.Equal(new[] { olm }, wizard.Get<ArrayList>("srcMboxFiles").Cast<string>());
                string messages = Path.Combine(olm, "Accounts", "me", "com.microsoft.__Messages");
                Assert.Equal(new[] { Path.Combine(olm, "Accounts"), Path.Combine(olm, "Accounts", "me"), messages, Path.Combine(messages, "Inbox"), Path.Combine(messages, "Sent") },
                    wizard.Get<List<string>>("ListSelectedPath"));
            }
            using (ImapClient server = Server())
                Assert.Throws<FolderNotFoundException>(() => server.GetFolder(destination));
        }

        [Fact]
        public void Upload_PutsTheCheckedFoldersOnTheServer()
        {
            string folder = NewFolder(), destination = Destination();
            string full = Message("Full one",
                "<OPFMessageCopyMessageID>&lt;full@example.com&gt;</OPFMessageCopyMessageID>"
                + "<OPFMessageCopyCCAddresses><emailAddress OPFContactEmailAddressAddress=\"carol@example.com\" OPFContactEmailAddressName=\"Carol\"/></OPFMessageCopyCCAddresses>"
                + "<OPFMessageCopyHTMLBody>&lt;b&gt;html&lt;/b&gt;</OPFMessageCopyHTMLBody>"
                + "<OPFMessageCopyAttachmentList><messageAttachment OPFAttachmentName=\"note.txt\" OPFAttachmentContentType=\"text/plain\" "
                + "OPFAttachmentURL=\"" + Inbox + "com.microsoft.__Attachments/note&lt;1&gt;.txt\"/></OPFMessageCopyAttachmentList>");
            Olm(Path.Combine(folder, "a.olm"), Entry(Inbox + "com.microsoft.__Attachments/note<1>.txt", "attached text"),
                Entry(Inbox + "m.xml", full), Entry(Sent + "m.xml", Message("Plain one")));
            using (Wizard wizard = new Wizard())
            {
                wizard.LoadSources(folder);
                wizard.Do(() => wizard.Node("a.olm").Checked = true);
                wizard.Upload(destination, "secret");
                // The first box reports the destination folder and the second reports that HTML
                // bodies are skipped, which the null HtmlBody below also shows.
                Assert.Equal("Main folder : \n" + destination, Answer("OK"));
                Assert.StartsWith("Html body is not imported!", Answer("OK"));
                wizard.WaitUntilIdle();
            }
            using (ImapClient server = Server())
            {
                // Folders land under destination/archive name without ".olm"/the folder path
                // inside the archive.
                IMailFolder inbox = server.GetFolder(destination + "/a/" + Inbox.TrimEnd('/'));
                inbox.Open(FolderAccess.ReadOnly);
                MimeMessage message = inbox.Single();
                Assert.Equal("Full one", message.Subject);
                Assert.Equal("full@example.com", message.MessageId);
                // A sent time with no zone is expected as UTC.
                Assert.Equal(new DateTimeOffset(2020, 3, 4, 5, 6, 7, TimeSpan.Zero), message.Date);
                Assert.Equal("\"Alice\" <alice@example.com>", message.From.ToString());
                Assert.Equal("\"Bob\" <bob@example.com>", message.To.ToString());
                Assert.Equal("\"Carol\" <carol@example.com>", message.Cc.ToString());
                Assert.Equal("Body of Full one", message.TextBody);
                Assert.Null(message.HtmlBody);
                MimePart attachment = message.Attachments.OfType<MimePart>().Single();
                Assert.Equal("note.txt", attachment.FileName);
                using (StreamReader reader = new StreamReader(attachment.Content.Open()))
                    Assert.Equal("attached text", reader.ReadToEnd());

                IMailFolder sent = server.GetFolder(destination + "/a/" + Sent.TrimEnd('/'));
                sent.Open(FolderAccess.ReadOnly);
                MimeMessage plain = sent.Single();
                Assert.Equal("Plain one", plain.Subject);
                Assert.Empty(plain.Cc);
                Assert.Empty(plain.Attachments);
                // Only the plain message's body is trimmed, since trailing line ends on it are not
                // part of the check.
                Assert.Equal("Body of Plain one", plain.TextBody.TrimEnd());
            }
        }

        [Fact]
        public void Upload_KeepsAtMost25MessagesAFolder()
        {
            string folder = NewFolder(), destination = Destination();
            // Writes 30 messages into one folder; the server should hold only 25 of them.
            Olm(Path.Combine(folder, "big.olm"), Enumerable.Range(0, 30).Select(i => Entry(Inbox + "m" + i + ".xml", Message("n" + i))).ToArray());
            using (Wizard wizard = new Wizard())
            {
                wizard.LoadSources(folder);
                wizard.Do(() => wizard.Node("big.olm").Checked = true);
                wizard.Upload(destination, "secret");
                Assert.StartsWith("Main folder :", Answer("OK"));
                Answer("OK");
                wizard.WaitUntilIdle();
            }
            using (ImapClient server = Server())
            {
                IMailFolder inbox = server.GetFolder(destination + "/big/" + Inbox.TrimEnd('/'));
                inbox.Status(StatusItems.Count);
                Assert.Equal(25, inbox.Count);
            }
        }

        [Fact]
        public void Cancel_StopsTheUpload_AndClosingIsRefusedWhileItRuns()
        {
            string folder = NewFolder(), destination = Destination();
            // i / 25 spreads 200 messages over F0 to F7, 25 each; i = 199 falls in F7.
            Olm(Path.Combine(folder, "big.olm"), Enumerable.Range(0, 200).Select(i => Entry("Local/F" + i / 25 + "/m" + i + ".xml", Message("n" + i))).ToArray());
            using (Wizard wizard = new Wizard())
            {
                wizard.LoadSources(folder);
                wizard.Do(() => wizard.Node("big.olm").Checked = true);
                wizard.Upload(destination, "secret");
                // A non-empty count label shows that the upload has started.
                Until(() => wizard.Get<Label>("lblCount").Text != string.Empty);
                wizard.Close();
                // Closing during the upload shows the "upload in progress" box, and the window
                // stays open.
                Assert.Equal(MyCode.Decode(12095), Answer("OK"));
                wizard.Press("btnCancel");
                // After Cancel, one box reports the folder being uploaded and a second one
                // follows.
                Assert.StartsWith("Single folder :", Answer("OK"));
                Answer("OK");
                wizard.WaitUntilIdle();
                Assert.True(wizard.Window.Visible);
            }
            using (ImapClient server = Server())
                Assert.Throws<FolderNotFoundException>(() => server.GetFolder(destination + "/big/Local/F7"));
        }

        [Fact]
        public void Browse_PutsTheChosenFileInTheDestination_AndCancelChangesNothing()
        {
            string file = Path.Combine(NewFolder(), "out.mbox");
            using (Wizard wizard = new Wizard())
            {
                wizard.Press("btnBrowse");
                // Types the path into the Save dialog's file-name combo box, the one whose text
                // starts with "mbox-".
                Answer("Save", dialog => dialog.Controls.OfType<ComboBox>().First(c => c.Text.StartsWith("mbox-")).Text = file);
                // Waits until the handlers queued by the dialog have run.
                wizard.Do(() => { });
                Assert.Equal(file, wizard.Get<TextBox>("txtDestination").Text);
                Assert.Equal(file, wizard.Get<string>("destinationPath"));

                wizard.Press("btnBrowse");
                // Cancel leaves the text box and destinationPath as they were.
                Answer("Cancel");
                wizard.Do(() => { });
                Assert.Equal(file, wizard.Get<TextBox>("txtDestination").Text);
                Assert.Equal(file, wizard.Get<string>("destinationPath"));
            }
        }

        [Fact]
        public void Closing_AsksFirst()
        {
            using (Wizard wizard = new Wizard())
            {
                wizard.Close();
                // Answering No keeps the window open, and Yes later disposes it.
                Assert.Equal("Do you want to exit?", Answer("No"));
                wizard.Do(() => { });
                Assert.True(wizard.Window.Visible);
                wizard.Close();
                Answer("Yes");
                Until(() => wizard.Window.IsDisposed);
            }
        }

        [Fact]
        public void ViewFile_OpensTheDestination_ClosesTheOtherForms_AndOpensEachPst()
        {
            // The space in "my mail" checks that each path reaches the browser as one argument,
            // since the script logs only its first argument.
            string destination = Directory.CreateDirectory(Path.Combine(NewFolder(), "my mail")).FullName, pst = Path.Combine(destination, "mail.pst");
            File.WriteAllBytes(pst, new byte[] { 0x21, 0x42, 0x44, 0x4E, 0 });
            using (Wizard wizard = new Wizard())
            {
                // Sets the destination directly, without going through Browse.
                typeof(MainWindow).GetField("destinationPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard.Window, destination);
                Form other = new Form();
                wizard.Do(other.Show);
                wizard.Press("btnViewFile");
                // Both the .pst file and the destination folder must appear in the log, each on
                // its own line.
                Until(() => Opened().Contains(pst + "\n"));
                Assert.Contains(destination + "\n", Opened());
                // Pressing View file also closes the other open form.
                Until(() => other.IsDisposed);
            }
        }

        [Fact]
        public void CheckForUpdates_OpensTheUpdatePage()
        {
            using (Wizard wizard = new Wizard())
            {
                wizard.Press("btnCheckUpdates");
                // The logged line must be exactly the update page from the string table.
                Until(() => Opened().Contains(MyCode.Decode(2087) + "\n"));
            }
        }
    }
}
