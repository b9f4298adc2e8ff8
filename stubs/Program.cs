// Stand-in for the shell's window, on the console: it prints what the tab shows and the messages
// that carry news, and presses the buttons whose names are typed.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using IXVEVO.CSI.Contracts.Messages;
using NLog;

namespace IXVEVO.CSI.Shell
{
    public class Program : IHandle<object>
    {
        public static void Main(string[] args)
        {
            App.CommandLineArgsRaw = string.Join(" ", args);
            NLog.LogManager.Setup().LoadConfiguration(b => b.ForLogger().FilterMinLevel(LogLevel.Info).WriteToConsole("  log ${logger}: ${message}"));
            new Program().Run();
        }

        private void Run()
        {
            m_host = new ShellHost(AppDomain.CurrentDomain.BaseDirectory);
            m_host.EventAggregator.SubscribeOnPublishedThread(this);
            m_host.Tab.PropertyChanged += (s, e) => ShowWindow();
            m_host.Start();

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Press(line.Trim());
                }
                m_closed.Set();
            }) { IsBackground = true }.Start();
            m_closed.WaitOne();
        }

        #region Window

        private object Property(object owner, string name)
        {
            return owner?.GetType().GetProperty(name).GetValue(owner);
        }

        /// <summary>The visible overlay, or else the enabled screen: what a click reaches.</summary>
        private object Shown()
        {
            if ((bool)Property(m_host.Tab, "IsOverlayViewVisible"))
                return Property(m_host.Tab, "OverlayView");
            return (bool)Property(m_host.Tab, "IsCurrentViewEnabled") ? Property(m_host.Tab, "CurrentView") : null;
        }

        /// <summary>A view-model's actions: its own public methods without parameters, one a button.</summary>
        private static MethodInfo[] Actions(object viewModel)
        {
            if (viewModel == null)
                return new MethodInfo[0];
            return viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.IsSpecialName).ToArray();
        }

        private void ShowWindow()
        {
            if (Property(m_host.Tab, "CurrentView") == null)
                return;
            var line = string.Format("[window] screen {0} ({1}), overlay {2} ({3}), buttons: {4}",
                Property(m_host.Tab, "CurrentView")?.GetType().Name,
                (bool)Property(m_host.Tab, "IsCurrentViewEnabled") ? "enabled" : "disabled",
                Property(m_host.Tab, "OverlayView")?.GetType().Name,
                (bool)Property(m_host.Tab, "IsOverlayViewVisible") ? "visible" : "hidden",
                string.Join(" ", Actions(Shown()).Select(m => m.Name)));
            lock (m_closed)
            {
                if (line != m_lastWindow)
                    Console.WriteLine(m_lastWindow = line);
            }
        }

        private void Press(string button)
        {
            var shown = Shown();
            var action = Actions(shown).FirstOrDefault(m => m.Name == button);
            if (action == null)
            {
                Console.WriteLine("[window] no button " + button);
                return;
            }
            action.Invoke(shown, null);
        }

        #endregion

        #region Messages

        public Task HandleAsync(object message, CancellationToken cancellationToken)
        {
            var state = message as ExtensionStateMessage;
            if (state != null)
            {
                Console.WriteLine("[shell] " + state.CurrentState);
                if (state.CurrentState == State.CloseApplication)
                    m_closed.Set();
            }
            else if (message.GetType().Name == "ExtensionActivityMessage")
            {
                var activity = Property(message, "CurrentExtensionActivity").ToString();
                var data = Property(message, "CurrentActivityData");
                if (activity == "UpdateInfo")
                    Console.WriteLine("[shell] UpdateInfo: version {0}, {1} MiB", Property(data, "Version"), Property(data, "PackageSize"));
                else if (activity == "UpdateProgress")
                    Console.WriteLine("[shell] UpdateProgress: {0}", Property(data, "Progress"));
                else if (activity == "Failure" || activity == "FatalFailure")
                    Console.WriteLine("[shell] " + activity);
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Fields

        private ShellHost m_host;
        private string m_lastWindow;
        private readonly ManualResetEvent m_closed = new ManualResetEvent(false);

        #endregion
    }
}
