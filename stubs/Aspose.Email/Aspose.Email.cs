// Stand-in for the paid Aspose.Email library: only the members that OLM Yahoo Wizard calls,
// doing the IMAP and MIME work through MailKit/MimeKit.
using System;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace Aspose.Email
{
    public class MailMessage
    {
        internal readonly MimeMessage Message;

        MailMessage(MimeMessage message)
        {
            Message = message;
        }

        public static MailMessage Load(string path)
        {
            return new MailMessage(MimeMessage.Load(path));
        }
    }
}

namespace Aspose.Email.Clients
{
    /// <summary>Base of the mail clients: the connection's timeout, in milliseconds.</summary>
    public abstract class EmailClient
    {
        protected readonly MailService Service;

        protected EmailClient(MailService service)
        {
            Service = service;
        }

        public int Timeout
        {
            get { return Service.Timeout; }
            set { Service.Timeout = value; }
        }
    }
}

namespace Aspose.Email.Clients.Imap
{
    using Aspose.Email.Clients;

    public class ImapFolderInfo
    {
        public int TotalMessageCount { get; internal set; }
    }

    /// <summary>Connects with SSL and logs in at once; folder paths use the server's separator '/'.</summary>
    public class ImapClient : EmailClient, IDisposable
    {
        readonly MailKit.Net.Imap.ImapClient client;

        public ImapClient(string host, int port, string username, string password)
            : this(new MailKit.Net.Imap.ImapClient())
        {
            client.Connect(host, port, SecureSocketOptions.SslOnConnect);
            client.Authenticate(username, password);
        }

        ImapClient(MailKit.Net.Imap.ImapClient client) : base(client)
        {
            this.client = client;
        }

        public bool ExistFolder(string path)
        {
            try
            {
                client.GetFolder(path);
                return true;
            }
            catch (FolderNotFoundException)
            {
                return false;
            }
        }

        /// <summary>Creates each missing level of a/b/c.</summary>
        public void CreateFolder(string path)
        {
            IMailFolder folder = client.GetFolder(client.PersonalNamespaces[0]);
            foreach (string name in path.Split('/'))
            {
                try
                {
                    folder = folder.GetSubfolder(name);
                }
                catch (FolderNotFoundException)
                {
                    folder = folder.Create(name, true);
                }
            }
        }

        public ImapFolderInfo GetFolderInfo(string path)
        {
            IMailFolder folder = client.GetFolder(path);
            folder.Status(StatusItems.Count);
            return new ImapFolderInfo { TotalMessageCount = folder.Count };
        }

        public void AppendMessage(string path, MailMessage message)
        {
            client.GetFolder(path).Append(message.Message);
        }

        public void Dispose()
        {
            if (client.IsConnected)
                client.Disconnect(true);
            client.Dispose();
        }
    }
}

namespace Aspose.Email.Mapi
{
    public class MapiConversionOptions
    {
        /// <summary>
        /// In this stub it is an empty object that carries no setting, whereas Aspose.Email's
        /// UnicodeFormat selects Unicode string conversion.
        /// </summary>
        public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
    }

    public class MapiMessage
    {
        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            // Ignores both the message and the options and returns an empty MapiMessage, unlike
            // Aspose.Email, which converts the message's content into MAPI properties.
            return new MapiMessage();
        }
    }
}

namespace Aspose.Email.Storage.Pst
{
    public class FolderInfo
    {
    }
}
