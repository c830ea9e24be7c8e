using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using FentaVikServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalnoTix.Tests
{
    /// <summary>
    /// Each test gets its own settings and documents folders; one stand-in server serves them all.
    /// </summary>
    public abstract class TestBase
    {
        /// <summary>
        /// A static initializer runs once, so every test shares this server and its in-memory
        /// entries; entries added by one test stay there for later tests.
        /// </summary>
        private static readonly int port = StartServer();

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a folder named with a new
        /// GUID.
        /// </summary>
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "talnotix-" + Guid.NewGuid())).FullName;
        protected readonly OfficeStandIn.Application Office = new OfficeStandIn.Application();

        protected TestBase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            ConfigHelper.ServerAddress = "http://127.0.0.1:" + port + "/";
            ConfigHelper.TempDocumentsPath = Path.Combine(Folder, "documents");
        }

        protected OfficeStandIn.Document NewDocument(string name)
        {
            File.WriteAllText(Path.Combine(Folder, name), "draft");
            return Office.Documents.Open(Path.Combine(Folder, name));
        }

        private static int StartServer()
        {
            // Port 0 lets the system pick a free port. The probe is stopped so the server can bind
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new DocumentServer().Start(free);
            return free;
        }

        /// <summary>
        /// A context whose user is signed in, with the id stored as a sign-in stores it.
        /// </summary>
        protected static LA_AppContext SignedIn()
        {
            var userInfo = ApiHelper.Login(DocumentServer.Login, DocumentServer.Password);
            ConfigHelper.ConfigUserId = userInfo.Id;
            return new LA_AppContext { UserInfo = userInfo };
        }
    }

    /// <summary>
    /// Answers dialogs as a user would, from Application.Idle: each step waits until the last open form's
    /// caption starts with its text, then acts on it. Dispose checks that every step was taken.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        /// <summary>
        /// Steps are answered strictly in order; only the head of the queue is compared with the
        /// current form.
        /// </summary>
        private readonly Queue<(string Caption, Action<Form> Act)> steps;
        private readonly Stopwatch watch = Stopwatch.StartNew();
        /// <summary>
        /// Application.Idle fires only when the message queue empties. The timer's messages, every
        /// 100 ms, let the queue empty again, so OnIdle keeps running while a modal dialog waits.
        /// No Tick handler is needed.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 100 };
        private string seen;

        public Ui(params (string Caption, Action<Form> Act)[] answers)
        {
            steps = new Queue<(string, Action<Form>)>(answers);
            // Application.Idle belongs to the thread that creates Ui. It runs inside the modal
            // loop of a dialog shown on that thread.
            Application.Idle += OnIdle;
            timer.Start();
        }

        private void OnIdle(object sender, EventArgs e)
        {
            var forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            // Thirty seconds after construction, every visible form is closed so that a dialog
            // waiting for an answer returns. Dispose then reports the step that was not taken.
            if (watch.Elapsed.TotalSeconds > 30)
            {
                forms.ForEach(f => f.Close());
                return;
            }
            if (steps.Count == 0) return;
            var form = forms.LastOrDefault();
            // Records the newest form's caption and the text of all its controls for the failure
            // message. The previous value is kept while no form is visible.
            seen = form == null ? seen : form.Text + ": " + string.Join(" ", All(form).Select(c => c.Text));
            // StartsWith lets a step's text match a longer caption; the step acts on the most
            // recently opened visible form.
            if (form != null && form.Text.StartsWith(steps.Peek().Caption)) steps.Dequeue().Act(form);
        }

        public void Dispose()
        {
            Application.Idle -= OnIdle;
            timer.Dispose();
            Assert.True(steps.Count == 0, "Dialog not answered: " + (steps.Count > 0 ? steps.Peek().Caption : "") + ", last seen " + seen);
        }

        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            // First throws when no control matches.
            return All(root).OfType<T>().First(c => match == null || match(c));
        }

        private static IEnumerable<Control> All(Control root)
        {
            // Walks depth-first, listing each control before its descendants.
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void Click(Form form, string text)
        {
            Find<Button>(form, b => b.Text == text).PerformClick();
        }

        public static void Type(Form form, string name, string text)
        {
            Find<TextBox>(form, t => t.Name == name).Text = text;
        }

        public static void SelectFolder(Form form, string path)
        {
            var tree = Find<TreeView>(form);
            TreeNodeCollection nodes = tree.Nodes;
            // Each part of a path such as "Reports/2026" must name a node at the current level.
            // Selection then moves into that node's children; First throws when a name is missing.
            foreach (string name in path.Split('/'))
            {
                tree.SelectedNode = nodes.Cast<TreeNode>().First(n => n.Text == name);
                nodes = tree.SelectedNode.Nodes;
            }
        }
    }
}
