/*
 * Wraps either a WinForms Form or a WPF Window so callers can run a delegate on that window's UI
 * thread without knowing which toolkit hosts them. The constructor used fixes AppType, and Invoke
 * casts Parent to match.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace ObvaRo.Gui.SoftwareUpdate
{
    /// <summary>Allows differences between WinForms and Wpf to be handled more easily.</summary>
    public class HostAppWrapper
    {
        /// <summary>
        /// Public and writable: an object of another type than AppType expects makes Invoke's cast
        /// throw.
        /// </summary>
        public object Parent;
        public readonly AppTypeEnum AppType;

        public HostAppWrapper(Form winFormsParent)
        {
            AppType = AppTypeEnum.WindowsForms;
            Parent = winFormsParent;
        }

        public HostAppWrapper(Window wpfWindow)
        {
            AppType = AppTypeEnum.Wpf;
            Parent = wpfWindow;
        }

        public Assembly GetProgramAssembly()
        {
            return Assembly.GetEntryAssembly();
        }

        /// <summary>
        /// Blocks until the delegate has run on the owner's UI thread.
        /// </summary>
        public void Invoke(Delegate method)
        {
            switch (AppType)
            {
                case AppTypeEnum.WindowsForms:
                    ((Form)Parent).Invoke(method);
                    break;
                case AppTypeEnum.Wpf:
                    ((Window)Parent).Dispatcher.Invoke(method);
                    break;
            }
        }

        public enum AppTypeEnum
        {
            WindowsForms,
            Wpf
        }
    }
}
