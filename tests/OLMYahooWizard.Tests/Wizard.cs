/*
 * Runs the real wizard through its entry point on a background STA thread and finds its window in
 * Application.OpenForms. It reads private controls and fields by reflection and sends each action
 * to the UI thread through Invoke or BeginInvoke. Until polls any condition for up to 60 seconds,
 * and every wait in the tests goes through it. Static helpers build .olm zip files and OLM message
 * XML, record the paths the wizard opens by way of the BROWSER variable, and connect to the IMAP
 * test account. The assembly runs tests one at a time, so two wizards never share the open-forms
 * list or that log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MailKit.Net.Imap;
using MailKit.Security;
using OLMConverterWizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OLMYahooWizard.Tests
{
    /// <summary>The wizard started as Program.Main starts it, on its own UI thread, and used as a person would.</summary>
    sealed class Wizard : IDisposable
    {
        public readonly MainWindow Window;

        public Wizard()
        {
            // Holds the MainWindows already open, so the new window can be told apart. An empty
            // list is not null, so Until returns at once.
            List<MainWindow> before = Until(() => Application.OpenForms.OfType<MainWindow>().ToList());
            // Main blocks in Application.Run until the window closes, so it gets its own thread.
            // IsBackground keeps that thread from holding the test process open.
            Thread ui = new Thread(() => typeof(MainWindow).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
            // The STAThread attribute on Main affects only a process's first thread, so a thread
            // that calls Main by reflection must be set to STA itself before any dialog opens.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Window = Until(() => Application.OpenForms.OfType<MainWindow>().Except(before).FirstOrDefault(w => w.Visible));
        }

        public T Get<T>(string field)
        {
            // A field name that does not exist makes GetField return null, so GetValue then throws
            // NullReferenceException; a wrong T throws InvalidCastException.
            return (T)typeof(MainWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
        }

        public void Do(Action action)
        {
            // Blocks until the action has run. Messages posted earlier are handled first, so Do(()
            // => { }) serves as a wait for those earlier clicks to finish.
            Window.Invoke(action);
        }

        public void Press(string button)
        {
            // Posts the click without waiting, because a click that opens a modal box would block
            // the caller; Answer handles that box.
            Window.BeginInvoke(new Action(() => Get<Button>(button).PerformClick()));
        }

        public void Close()
        {
            // Posted rather than invoked, since closing can show a confirmation box that blocks
            // the UI thread.
            Window.BeginInvoke(new Action(Window.Close));
        }

        /// <summary>Waits for a box or dialog with that button, presses it and gives the box's message (or the dialog's title).</summary>
        public static string Answer(string button, Action<Form> fill = null)
        {
            Form box = Until(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainWindow) && f.Visible && f.Controls.OfType<Button>().Any(b => b.Text == button)));
            // When the form has a private msgbox_text field, its value is the box's message;
            // otherwise the form's title is used.
            string text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string ?? box.Text;
            box.Invoke(new Action(() =>
            {
                // Runs on the box's thread before the click, so it can fill in fields such as a
                // file name.
                fill?.Invoke(box);
                box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            }));
            // Waits until the box is hidden, so the next step sees what pressing the button
            // caused.
            Until(() => !box.Visible);
            return text;
        }

        public void LoadSources(string folder)
        {
            Get<FolderBrowserDialog>("folderBrowserDialog").SelectedPath = folder;
            Press("btnSource");
            Answer("OK");
            // The status text ends in "found" once the scan is done, as in "2 .olm file(s) found".
            Until(() => Get<Label>("lblStatus").Text.EndsWith("found"));
        }

        /// <summary>The node at a path below the source folder, e.g. "a.olm/Accounts".</summary>
        public TreeNode Node(string path)
        {
            // The string indexer matches a node's Name, not its Text, and gives null when no node
            // matches. The ?. passes that null on, so a missing level yields null rather than an
            // exception.
            TreeNode node = Get<TreeView>("tvSource").Nodes[0];
            foreach (string name in path.Split('/'))
                node = node?.Nodes[name];
            return node;
        }

        public void Upload(string destination, string password)
        {
            Do(() =>
            {
                Get<TextBox>("txtDestination").Text = destination;
                // The user name matches the account that Server logs in to.
                Get<TextBox>("txtUser").Text = "olmtest";
                Get<TextBox>("txtPassword").Text = password;
            });
            Press("btnUpload");
        }

        public void WaitUntilIdle()
        {
            // An enabled Upload button is taken as the sign that no upload is running.
            Until(() => Get<Button>("btnUpload").Enabled);
        }

        public void Dispose()
        {
            // The window is already disposed when a test has closed it, and Invoke on a disposed
            // control throws.
            if (!Window.IsDisposed)
                Window.Invoke(new Action(Window.Dispose));
        }

        public static T Until<T>(Func<T> value)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks the value every 50 ms and stops at the first value that is not default. Null,
            // false and 0 keep it waiting, so Until(() => !box.Visible) returns only once the box
            // is hidden.
            while (watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                try
                {
                    T result = value();
                    if (!EqualityComparer<T>.Default.Equals(result, default(T)))
                        return result;
                }
                catch (InvalidOperationException) { } // a form list changed while it was read
                Thread.Sleep(50);
            }
            // The condition never held within 60 seconds.
            throw new TimeoutException();
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "olmtest-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>Writes a .olm (a zip) with a directory entry for each folder of the entries, in order.</summary>
        public static void Olm(string path, params KeyValuePair<string, string>[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                HashSet<string> folders = new HashSet<string>();
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    // Adds a directory entry for each '/' in the name. For "Local/Drafts/m.xml"
                    // these are "Local/" and then "Local/Drafts/", and the set keeps an entry
                    // shared by several names from being written twice.
                    for (int i = entry.Key.IndexOf('/'); i != -1; i = entry.Key.IndexOf('/', i + 1))
                        if (folders.Add(entry.Key.Substring(0, i + 1)))
                            zip.CreateEntry(entry.Key.Substring(0, i + 1));
                    // Disposing the writer closes the entry, which Create mode requires before the
                    // next CreateEntry.
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry.Key).Open()))
                        writer.Write(entry.Value);
                }
            }
        }

        public static KeyValuePair<string, string> Entry(string name, string text)
        {
            return new KeyValuePair<string, string>(name, text);
        }

        /// <summary>An OLM message; extra holds the optional elements.</summary>
        public static string Message(string subject, string extra = "")
        {
            // The subject is inserted without escaping, so it must already be valid XML text. The
            // sent time, sender, recipient and the "Body of " prefix are the same in every
            // message.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><emails><email>"
                + "<OPFMessageCopySubject>" + subject + "</OPFMessageCopySubject>"
                + "<OPFMessageCopySentTime>2020-03-04T05:06:07</OPFMessageCopySentTime>"
                + "<OPFMessageCopyFromAddresses><emailAddress OPFContactEmailAddressAddress=\"alice@example.com\" OPFContactEmailAddressName=\"Alice\"/></OPFMessageCopyFromAddresses>"
                + "<OPFMessageCopyToAddresses><emailAddress OPFContactEmailAddressAddress=\"bob@example.com\" OPFContactEmailAddressName=\"Bob\"/></OPFMessageCopyToAddresses>"
                + "<OPFMessageCopyBody>Body of " + subject + "</OPFMessageCopyBody>" + extra + "</email></emails>";
        }

        /// <summary>Where a recording stand-in, set as the BROWSER that xdg-open hands pages and files on to, writes
        /// each path or address that the wizard opens.</summary>
        public static readonly string OpenedLog = RecordOpened();

        static string RecordOpened()
        {
            string folder = NewFolder(), script = Path.Combine(folder, "browser.sh"), log = Path.Combine(folder, "opened.log");
            // The script appends its first argument to the log as a single line, so a path
            // containing spaces still gives one line.
            File.WriteAllText(script, "echo \"$1\" >> " + log + "\n");
            // Child processes started afterwards inherit this variable.
            Environment.SetEnvironmentVariable("BROWSER", "sh " + script);
            return log;
        }

        public static string Opened()
        {
            // Returns an empty string until something has been opened.
            return File.Exists(OpenedLog) ? File.ReadAllText(OpenedLog) : string.Empty;
        }

        /// <summary>The test account on the IMAP stand-in (stubs/imap-server.sh).</summary>
        public static ImapClient Server()
        {
            // Uses SSL on port 993 with the olmtest account. The caller disposes the client.
            ImapClient client = new ImapClient();
            client.Connect("localhost", 993, SecureSocketOptions.SslOnConnect);
            client.Authenticate("olmtest", "secret");
            return client;
        }
    }
}
