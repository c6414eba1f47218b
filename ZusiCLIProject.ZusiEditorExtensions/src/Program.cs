using System;
using System.Threading;
using System.Windows.Forms;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions.Properties;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    internal static class Program
    {
        /// <summary>
        /// Finds the running editors, shows one overlay for each and runs until the finder has
        /// been stopped through the overlay's menu.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var synchronizationContext = new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(synchronizationContext);
            var finder = new EditorFindAndInvoke()
            {
                SynchronizationContext = synchronizationContext,
                AutoHide = Settings.Default.AutoHide,
                BeepDebugging = Settings.Default.AutoBeep,
            };
            finder.StopAndWaitPerformed += (o, e) => synchronizationContext.Post(state => Application.ExitThread(), null);
            finder.Start();
            Application.Run();
        }
    }
}
