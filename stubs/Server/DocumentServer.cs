// Stand-in for the FentaVik document server, which cannot be had here: a small HttpListener
// program on 127.0.0.1 that speaks the server's protocol (see ApiHelper). One seeded user, two
// notebooks (the second shared read-only) with a few folders and files; sign-in ids, entries and
// files are kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using FentaVikAPI.Domain.Behaviors;
using FentaVikAPI.Domain.Office;

namespace FentaVikServer
{
    public class DocumentServer
    {
        public const string Login = "user";
        public const string Password = "secret";

        private class Folder
        {
            public string NotebookId, ParentId;
            public LevelNode Node;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> userIds = new HashSet<string>();
        private readonly List<Notebook> notebooks = new List<Notebook>();
        private readonly List<Folder> folders = new List<Folder>();
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private int lastId;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8400;
            new DocumentServer().Start(port);
            Console.WriteLine("Document server stand-in on http://127.0.0.1:" + port + "/ (login " + Login + ", password " + Password + ")");
            Thread.Sleep(Timeout.Infinite);
        }

        public DocumentServer()
        {
            notebooks.Add(new Notebook { Id = "nb1", Name = "Projects" });
            notebooks.Add(new Notebook { Id = "nb2", Name = "Shared" });
            string reports = AddFolder("nb1", "", "Reports");
            AddFolder("nb1", reports, "2026");
            string letters = AddFolder("nb1", "", "Letters");
            string templates = AddFolder("nb2", "", "Templates");
            AddEntry("nb1", reports, "Summary.docx", Encoding.UTF8.GetBytes("Summary of the year"));
            AddEntry("nb1", reports, "Budget.xlsx", Encoding.UTF8.GetBytes("Budget of the year"));
            AddEntry("nb1", letters, "Welcome.docx", Encoding.UTF8.GetBytes("Welcome to the team"));
            AddEntry("nb2", templates, "Memo.docx", Encoding.UTF8.GetBytes("Memo template"));
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private string NewId()
        {
            return (++lastId).ToString();
        }

        private string AddFolder(string notebookId, string parentId, string name)
        {
            var folder = new Folder { NotebookId = notebookId, ParentId = parentId, Node = new LevelNode { TreeId = "f" + NewId(), Name = name } };
            folders.Add(folder);
            return folder.Node.TreeId;
        }

        private Entry AddEntry(string notebookId, string treeId, string fileName, byte[] contents)
        {
            var entry = new Entry { EId = "e" + NewId(), NotebookId = notebookId, TreeId = treeId, Version = 0, IsReadOnly = notebookId == "nb2" };
            entries.Add(entry);
            return UpdateEntry(entry, fileName, contents);
        }

        private Entry UpdateEntry(Entry entry, string fileName, byte[] contents)
        {
            entry.AttachFileName = fileName;
            entry.Version++;
            entry.UpdatedAt = DateTime.Now;
            files[entry.EId] = contents;
            return entry;
        }

        private void Handle(HttpListenerContext context)
        {
            NameValueCollection query = context.Request.QueryString;
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            int status = 200;
            object answer = null;
            string call = context.Request.Url.AbsolutePath.Trim('/');
            Entry entry = entries.FirstOrDefault(e => e.EId == query["eid"]);
            if (call == "users/login")
            {
                if (query["login"] == Login && query["password"] == Password)
                {
                    answer = new UserInfo { Id = Guid.NewGuid().ToString() };
                    userIds.Add(((UserInfo)answer).Id);
                }
                else status = 401;
            }
            else if (!userIds.Contains(query["uid"] ?? ""))
                status = 401;
            else if (call == "users/check")
                answer = new UserInfo { Id = query["uid"] };
            else if (call == "notebooks")
                answer = notebooks;
            else if (call == "tree")
                answer = folders.Where(f => f.NotebookId == query["nbid"] && f.ParentId == (query["parent"] ?? "")).Select(f => f.Node).ToList();
            else if (call == "entries")
                answer = entries.Where(e => e.NotebookId == query["nbid"] && e.TreeId == query["treeid"]).ToList();
            else if (call == "entries/add")
            {
                if (query["nbid"] == "nb2") status = 403;
                else if (!folders.Any(f => f.NotebookId == query["nbid"] && f.Node.TreeId == query["parent"])) status = 404;
                else answer = AddEntry(query["nbid"], query["parent"], query["filename"], body.ToArray());
            }
            else if (entry == null)
                status = 404;
            else if (call == "entries/info")
                answer = entry;
            else if (call == "entries/attachment")
                answer = files[entry.EId];
            else if (call == "entries/update")
            {
                if (entry.IsReadOnly) status = 403;
                else answer = UpdateEntry(entry, query["filename"], body.ToArray());
            }
            else status = 404;
            context.Response.StatusCode = status;
            if (answer is byte[])
                context.Response.OutputStream.Write((byte[])answer, 0, ((byte[])answer).Length);
            else if (answer != null)
                new XmlSerializer(answer.GetType()).Serialize(context.Response.OutputStream, answer);
            context.Response.Close();
        }
    }
}
