/*
 * Opens the viewer as a single instance with a chosen UI language. The static constructor reports
 * any unhandled exception in a message box. OnStartup runs before the Startup event, and returning
 * before base.OnStartup means Application_Startup never runs. Application_Startup picks the
 * language from the culture or a /l= argument, merges that resource dictionary, switches the
 * thread culture to invariant and opens the main window.
 */
using System;
using System.Windows;

namespace DaltaTix
{
    public partial class App : Application
    {
        static App()
        {
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                System.Windows.MessageBox.Show(e.ExceptionObject.ToString(), "ERROR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            catch
            {
            }
        }
        public string lang
        {
            get;
            private set;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            foreach (var itemProcess in System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (itemProcess.Id != currentProcess.Id)
                {
                    // The difference is the other process's start minus this one's, so zero or
                    // negative means the other started no later. For example, an instance started
                    // 5 s earlier gives -5000 ms and this newer one quits, while the older one
                    // sees a positive value and keeps running.
                    var timesub = itemProcess.StartTime - currentProcess.StartTime;
                    if (timesub.TotalMilliseconds <= 0)
                    {
                        this.Shutdown();
                        return;
                    }
                }
            }
            base.OnStartup(e);
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The culture name, such as "en-US", is read before the thread culture is changed
            // below, and a /l= argument can still override it.
            lang = System.Globalization.CultureInfo.CurrentCulture.Name;
            ParseArgument(e.Args);
            LoadLanguage(lang);
            // The language is already chosen at this point, so from here on only number and date
            // formatting on this thread uses invariant rules.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            MainWindow win = new MainWindow(lang);
            win.Show();
            win.FirstStart();
        }
        private void LoadLanguage()
        {
            // This overload uses the current culture name and ignores any /l= argument.
            LoadLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
        private void LoadLanguage(string lang)
        {
            try
            {
                // A missing or invalid Language\{lang}.xaml is swallowed and the existing
                // resources stay in place. Otherwise the first merged dictionary is treated as the
                // language dictionary and replaced.
                ResourceDictionary resLANG = Application.LoadComponent(new Uri(string.Format(@"Language\{0}.xaml", lang), UriKind.Relative)) as ResourceDictionary;
                if (resLANG != null)
                {
                    if (this.Resources.MergedDictionaries.Count > 0)
                        this.Resources.MergedDictionaries.RemoveAt(0);
                    this.Resources.MergedDictionaries.Add(resLANG);
                }
            }
            catch
            {
            }
        }
        private void ParseArgument(string[] args)
        {
            foreach (string arg in args)
            {
                // Only the part between the first and second '=' is used, so "/l=de-DE" sets
                // "de-DE". Unknown keys are ignored, and a later /l wins.
                string[] splitted = arg.Split('=');
                if (splitted.Length >= 2)
                {
                    switch (splitted[0])
                    {
                        case "/l":
                            lang = splitted[1];
                            break;
                    }
                }
            }
        }
    }
}
