/*
 * Starts the processes the tests talk to, points Form1's app settings at them, and offers static
 * helpers for driving Form1 through reflection. Program_Collection makes xUnit create one fixture,
 * shared by every class in the Program collection, and dispose it after all of them. Because
 * parallelization is off, tests run one at a time against the same processes and settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AutoStoredProcCreator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoStoredProcCreator.Tests
{
    /// <summary>
    /// Starts the stand-ins from stubs/ on 127.0.0.1 for the tests and points the settings at them.
    /// </summary>
    public class Program_Fixture : IDisposable
    {
        public readonly string Advert_Url;
        public readonly string Conn_Str;
        private readonly List<Process> Started = new List<Process>();

        public Program_Fixture()
        {
            Advert_Url = "http://127.0.0.1:" + Start_Stand_In("advert_service.py") + "/";
            Conn_Str = "server=127.0.0.1," + Start_Stand_In("sql_server.py") + ";database=Example;uid=sa;pwd=x";
            Set_Setting("ping_host_1", "127.0.0.1");
            Set_Setting("ping_host_2", "127.0.0.1");
            Set_Setting("advert_service_url", Advert_Url);
            Set_Setting("dbconn", Conn_Str);
            // Minimising needs a window manager.
            Started.Add(Process.Start("openbox"));
        }

        private string Start_Stand_In(string Script)
        {
            string Dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Dir, "stubs")))
            {
                Dir = Path.GetDirectoryName(Dir);
            }
            var Info = new ProcessStartInfo("python3", "\"" + Path.Combine(Dir, "stubs", Script) + "\" 0");
            Info.UseShellExecute = false;
            Info.RedirectStandardOutput = true;
            Process Stand_In = Process.Start(Info);
            Started.Add(Stand_In);
            // "listening on ...:PORT" or "listening on http://...:PORT/"
            return Stand_In.StandardOutput.ReadLine().TrimEnd('/').Split(':').Last();
        }

        /// <summary>
        /// Mono reads the settings once and its RefreshSection does nothing, so the setting is
        /// changed in the configuration that it keeps.
        /// </summary>
        public static void Set_Setting(string Key, string Value)
        {
            object Config_System = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var Config = (Configuration)Config_System.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Config_System);
            // Removing first makes the key hold only Value, whatever it held before.
            Config.AppSettings.Settings.Remove(Key);
            Config.AppSettings.Settings.Add(Key, Value);
        }

        /// <summary>
        /// Runs Act while a timer closes each message box that it shows; returns their texts.
        /// </summary>
        public static List<string> Close_Message_Boxes(Action Act)
        {
            var Texts = new List<string>();
            // A Windows Forms timer ticks on the UI thread whenever a message loop runs, including
            // the loop inside a modal MessageBox.Show, so boxes are closed while Act is still
            // running.
            var Closer = new Timer();
            Closer.Interval = 50;
            Closer.Tick += (s, e) =>
            {
                // ToList copies the matches first because closing a box removes it from OpenForms;
                // texts come from the private msgbox_text field.
                foreach (Form Box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Texts.Add((string)Box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Box));
                    Box.Close();
                }
            };
            Closer.Start();
            try
            {
                Act();
            }
            finally
            {
                Closer.Dispose();
            }
            return Texts;
        }

        public static bool Wait_For(Func<bool> Condition)
        {
            // Up to 100 tries, 50 ms apart (about five seconds), pumping events between tries.
            // Condition runs once more at the end, so it may run up to 102 times and must tolerate
            // repeats.
            for (int i = 0; i < 100 && !Condition(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return Condition();
        }

        public static T Find<T>(Form1 Form, string Name)
        {
            // Controls and state are private fields of Form1; a wrong Name makes GetField return
            // null, and the call throws.
            return (T)typeof(Form1).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Dispose()
        {
            foreach (Process Running in Started.Where(p => !p.HasExited))
            {
                Running.Kill();
            }
        }
    }

    [CollectionDefinition("Program")]
    public class Program_Collection : ICollectionFixture<Program_Fixture>
    {
    }
}
