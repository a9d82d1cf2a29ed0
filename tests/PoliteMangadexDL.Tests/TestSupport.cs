using System.IO;
using System.Reflection;

// Every test shares the program's static state (Global.db, Global.settings, the log), so they run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PoliteMangadexDL.Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// Global.Init as Program.Main runs it, then a fresh folder under the temp folder and
        /// Global.dbFile pointing at a database in it.
        /// </summary>
        public static string NewDbFile()
        {
            Global.Init();
            string dir = Path.Combine(Path.GetTempPath(), "pmdl-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Global.dbFile = Path.Combine(dir, Global.defaultDbFile);
            return Global.dbFile;
        }

        /// <summary>
        /// A private member of the program's classes (controls of the main window, mostly).
        /// </summary>
        public static T Get<T>(object o, string name)
        {
            for (Type? t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo? f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(f.IsStatic ? null : o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>
        /// Runs the message loop until the condition holds (requests answer on the UI thread when
        /// started from it), failing after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not met in time; the log:\n" + Log.log.CopyToClipboard(false));
                Application.DoEvents();
                PumpedContext.Active?.Run();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A synchronisation context whose posts wait for WaitFor to run them on the test's thread,
        /// for tests without a window to run them. (xunit wraps the context a test starts with in
        /// its own, which passes posts on to it.)
        /// </summary>
        public sealed class PumpedContext : SynchronizationContext
        {
            public static PumpedContext? Active;

            private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object?)> _posts = new();

            public override void Post(SendOrPostCallback d, object? state) => _posts.Enqueue((d, state));

            public void Run()
            {
                while (_posts.TryDequeue(out var post))
                    post.Item1(post.Item2);
            }
        }

        /// <summary>
        /// Answers the next modal dialog of type T while the code under test shows it: fill sets its
        /// fields, then it closes with the given result.
        /// </summary>
        public static IDisposable Answer<T>(DialogResult result, Action<T>? fill = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (_, _) =>
            {
                if (Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible) is not T form)
                    return;
                timer.Stop();
                fill?.Invoke(form);
                form.DialogResult = result;
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Nothing queued or in flight at the site, every answer handled. A test that asks the site
        /// ends with this: xunit waits at a test's end for the answers it saw asked for, and those
        /// are handled only while WaitFor runs.
        /// </summary>
        public static void WaitForIdle(SiteComplex site, Func<bool>? also = null)
        {
            var worker = Get<System.ComponentModel.BackgroundWorker>(Get<HttpQueue>(site, "_httpQueue"), "_worker");
            WaitFor(() => site.HttpQueueCount() == 0 && !worker.IsBusy && (also?.Invoke() ?? true));
        }

        public static object? Call(object o, string name, params object?[] args)
        {
            MethodInfo m = (o as Type ?? o.GetType()).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                ?? throw new MissingMethodException(o.GetType().Name, name);
            return m.Invoke(m.IsStatic ? null : o, args);
        }
    }
}
