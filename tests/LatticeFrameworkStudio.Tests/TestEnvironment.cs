/*
 * Gives xUnit tests a shared setup for driving the program's Windows Forms code. The static
 * constructor adds a trailing separator to the base directory, sets that path as the domain's
 * application base, and starts one background STA thread that runs queued actions in order.
 * OnUiThread hands a test body to that thread and blocks until it ends, rethrowing any failure on
 * the test's thread. The other helpers restore and reload Config.xml, recreate empty folders,
 * reach private members by reflection, find menu commands, close message boxes and pump messages
 * until a condition holds. Tests run one at a time because they share this thread and these files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LatticeFrameworkStudio.Tests
{
    /// <summary>
    /// Runs test bodies on one long-lived UI thread, restores the shipped Config.xml, and reaches
    /// the private parts of the program's forms.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string BasePath;
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static TestEnvironment()
        {
            // The program joins its base directory and file names directly, as a started program
            // sees it: with a trailing separator, which the test runner's domain leaves off.
            BasePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            // SetupInformationNoCopy is non-public, so it is read through reflection, and the base
            // path is set as ApplicationBase on the object it returns.
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy",
                BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase = BasePath;
            Thread thread = new Thread(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty, and nothing ever
                // completes the queue, so this loop lasts as long as the process.
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // As a background thread, the loop does not keep the test process alive after the
            // tests end.
            thread.IsBackground = true;
            // Windows Forms expects its windows to live on a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void OnUiThread(Action body)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    // Catching the exception here keeps it from ending the UI thread, and with it
                    // every later test.
                    try
                    {
                        body();
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    // The event is set after the try/catch, so the Wait below returns whether the
                    // body succeeded or threw.
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
            {
                // The exception is wrapped, which keeps the original with its stack trace as the
                // inner exception.
                throw new Exception(failure.Message, failure);
            }
        }

        public static void ResetConfig()
        {
            File.Copy(Path.Combine(BasePath, "Config.pristine.xml"), Path.Combine(BasePath, "Config.xml"), true);
            ConfigManager.Instance.Load();
        }

        public static string NewFolder(string name)
        {
            string folder = Path.Combine(BasePath, "Product Line", name);
            if (Directory.Exists(folder))
            {
                // The delete is recursive, so each call hands back an empty folder.
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static T Field<T>(object owner, string name)
        {
            // Only non-public instance fields are found, so a public or missing name gives null
            // here and the call throws.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// The main window's Product Line tree.
        /// </summary>
        public static TreeView ProductLine(MainForm form)
        {
            return Field<TreeView>(Field<SolutionExplorer>(form, "solutionExplorer"), "tvSolutionExplorer");
        }

        /// <summary>
        /// A command of the main window's menus, by name.
        /// </summary>
        public static ToolStripItem Command(Form form, string name)
        {
            // Cast throws if a top-level item is not a menu item, and Single throws unless exactly
            // one menu has an item with this name.
            return form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Select(menu => menu.DropDownItems[name]).Single(item => item != null);
        }

        public static object Call(object owner, string name, params object[] arguments)
        {
            // GetMethod looks up the name alone, so overloaded private methods throw an ambiguity
            // error.
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, arguments);
        }

        /// <summary>
        /// Closes each message box that the body shows, and returns their captions.
        /// </summary>
        public static System.Collections.Generic.List<string> AnswerMessageBoxes(Action body)
        {
            System.Collections.Generic.List<string> captions = new System.Collections.Generic.List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                // A Forms timer ticks through the message loop, which a modal message box keeps
                // pumping, so this runs while the body waits.
                timer.Tick += delegate
                {
                    // OpenForms is copied first because closing a form changes that collection
                    // during the loop.
                    foreach (Form form in new System.Collections.Generic.List<Form>(Application.OpenForms.Cast<Form>()))
                    {
                        if (form.GetType().Name.Contains("MessageBox"))
                        {
                            captions.Add(form.Text);
                            form.Close();
                        }
                    }
                };
                timer.Start();
                body();
            }
            return captions;
        }

        public static void PumpUntil(Func<bool> condition)
        {
            // The condition gets 60 seconds; after that the assert fails the test.
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                // DoEvents lets pending messages and timer ticks run on this thread between
                // checks.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
