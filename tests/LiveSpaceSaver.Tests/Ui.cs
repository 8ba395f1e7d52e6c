/*
 * Starts the blog host once, on a free loopback port, and runs each test on a new, shown Form1 on
 * one STA thread that carries a WinForms synchronization context. Run queues the test to that
 * thread and blocks the caller until it ends, then rethrows any failure. Tests use the form's
 * private fields by reflection, type into its boxes, click its buttons, and pump messages until a
 * condition holds. Answer and AnswerMessageBox handle modal windows with a timer, because a
 * dialog's own loop blocks the test code.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LiveSpaceSaver;

/// <summary>
/// Runs Form1 as Program does, on a thread of its own, and reaches its handlers as a user does.
/// </summary>
static class Ui
{
    /// <summary>
    /// Space is built from Site, so Site must stay declared above it: static fields initialize in
    /// textual order.
    /// </summary>
    public static readonly string Site = StartHost();
    public static readonly string Space = Site + "/demo/";

    private static string StartHost()
    {
        // Port 0 asks the system for any free port, which is read and released so the host's
        // HttpListener can bind it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        new BlogHost(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spaces")).Start();
        return "http://127.0.0.1:" + port;
    }

    private static readonly BlockingCollection<Action> uiWork = StartUiThread();

    /// <summary>
    /// One thread holds every window, as the program's one thread does; WinForms under Mono
    /// posts to the thread that made its first control.
    /// </summary>
    private static BlockingCollection<Action> StartUiThread()
    {
        BlockingCollection<Action> work = new BlockingCollection<Action>();
        Thread thread = new Thread(() =>
        {
            // Posts from the controls, and from the browser engine, which captures the current
            // context when it loads, come back to this thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (Action action in work.GetConsumingEnumerable())
            {
                action();
            }
        });
        thread.IsBackground = true;
        // Must be set before Start. WinForms needs a single-threaded apartment, as Program's
        // STAThread gives it.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    public static void Run(Action<Form1> test)
    {
        Exception failure = null;
        ManualResetEvent done = new ManualResetEvent(false);
        uiWork.Add(() =>
        {
            try
            {
                using (Form1 form = new Form1())
                {
                    form.Show();
                    test(form);
                }
            }
            catch (Exception e)
            {
                // done is set on failure as well, so the waiting caller never hangs when a test
                // throws.
                failure = e;
            }
            done.Set();
        });
        done.WaitOne();
        if (failure != null)
        {
            throw new Exception("UI test failed", failure);
        }
    }

    public static T Get<T>(object owner, string name)
    {
        // Private fields of base classes are not returned for a derived type, so the walk climbs
        // BaseType. A name found nowhere reaches a null type and throws.
        for (Type type = owner.GetType(); ; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                return (T)field.GetValue(owner);
            }
        }
    }

    public static void Pump(Func<bool> done, string what)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > 30)
            {
                throw new TimeoutException(what);
            }
            // The test itself holds the UI thread, so queued load events run only here.
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Answers the next modal window from inside its own loop: answer gets each open form and
    /// returns true once it has answered.
    /// </summary>
    public static void Answer(Func<Form, bool> answer)
    {
        // A WinForms timer keeps ticking inside a modal dialog's loop. Call Answer before the
        // action that opens the dialog.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 100;
        timer.Tick += delegate
        {
            foreach (Form open in Application.OpenForms)
            {
                if (!(open is Form1) && open.Visible && answer(open))
                {
                    // Disposing after the first answer means only one window is answered.
                    timer.Dispose();
                    return;
                }
            }
        };
        timer.Start();
    }

    /// <summary>
    /// Closes the next message box and gives its caption.
    /// </summary>
    public static Func<string> AnswerMessageBox()
    {
        string caption = null;
        Answer(box =>
        {
            if (box.GetType().Name != "MessageBoxForm")
            {
                return false;
            }
            caption = box.Text;
            box.Close();
            return true;
        });
        // The caption is set later, when the box appears. Reading it earlier gives null.
        return () => caption;
    }

    public static void ClickCheckBox(TreeNode node)
    {
        // The private check_reason is set first so the form's check handlers see the change as
        // made by the mouse.
        typeof(TreeNode).GetField("check_reason", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(node, TreeViewAction.ByMouse);
        node.Checked = !node.Checked;
    }

    public static void Type(Form1 form, string box, string text)
    {
        Get<ToolStripTextBox>(form, box).Text = text;
    }

    public static void GetContent(Form1 form, string space, string from, string to)
    {
        Type(form, "toolStripTextBoxUserName", space);
        Type(form, "toolStripTextBoxGetIndexFrom", from);
        Type(form, "toolStripTextBoxGetIndexTo", to);
        Get<ToolStripButton>(form, "toolStripButtonGetContent").PerformClick();
        Pump(() => !Get<bool>(form, "InRetrievingBlogIndex"), "index retrieval");
    }

    public static TreeNode Root(Form1 form)
    {
        return Get<TreeView>(form, "treeViewSpaceContents").Nodes[0];
    }

    public static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "runlog.txt");

    public static string Log()
    {
        // ReadWrite sharing lets the log open while the program still has it open for writing.
        using (FileStream log = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            return new StreamReader(log).ReadToEnd();
        }
    }
}
