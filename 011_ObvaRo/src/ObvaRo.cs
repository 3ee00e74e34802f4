using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObvaRo.ObvaRo3.USB;

namespace ObvaRo {
    /// <summary>
    /// Initializes LibUsbDotNet from embedded resources.
    /// </summary>
    public static class ModuleInitializer {
        private static Assembly libUsbAssembly;

        public static void Initialize() {
            // Every failed assembly lookup in the domain runs this handler; it answers only requests
            // for LibUsbDotNet, with the embedded image, which is loaded once and reused.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, a) => {
                Trace.WriteLineIf(RRTrace.sdkTraceSwitch.TraceVerbose, string.Format("Resolving: {0}", a.Name));
                if (!string.Equals(new AssemblyName(a.Name).Name, "LibUsbDotNet", StringComparison.OrdinalIgnoreCase)) {
                    return null;
                }
                if (libUsbAssembly != null) {
                    return libUsbAssembly;
                }

                // The resource name is built from the short name of this assembly, so renaming the
                // assembly or its default namespace changes the name looked up here.
                var resourceName = Assembly.GetExecutingAssembly().FullName.Split(',')[0] + ".Resources.LibUsbDotNet.dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) {
                    if (stream == null) {
                        throw new Exception(string.Format("Unable to find {0} in resources.", resourceName));
                    }
                    var assemblyData = new byte[stream.Length];
                    // A single Read is relied on to fill the whole buffer; its return count is not
                    // checked.
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    var assembly = libUsbAssembly = Assembly.Load(assemblyData);
                    Trace.WriteLineIf(RRTrace.sdkTraceSwitch.TraceInfo, "LibUsbDotNet loaded from resources.");
                    return assembly;
                }
            };
        }
    }
    
    /// <summary>
    /// A window object to capture the Windows close event.
    /// Allows code to do cleanup when the application is closed.
    /// </summary>
    [ComVisible(false)]    
    public class WndHandle : NativeWindow {
        /// <summary>
        /// One hidden window per process; CreateWndHandle keeps a second one from being made.
        /// </summary>
        private static WndHandle instance;
        private const int WM_CLOSE = 0x0010;
        private const int WM_QUIT = 0x0012;

        private WndHandle() {
            var cp = new CreateParams();
            cp.Caption = "ObvaRo WndHandle";
            // Creating the native handle is what lets this window receive WM_CLOSE and WM_QUIT.
            CreateHandle(cp);
        }

        /// <summary>
        /// Creates the WndHandle for capturing the close event. 
        /// If it already exists, it will not create another.
        /// </summary>
        public static void CreateWndHandle() {
            if (instance == null) {
                instance = new WndHandle();
            }
        }

        protected override void WndProc(ref Message m) {
            switch(m.Msg){
                case WM_CLOSE:
                case WM_QUIT:
                    // Devices are released before the message goes on to the base handler, so
                    // cleanup runs ahead of the default close processing.
                    ObvaRo3USBImpl.DisposeOfAll();
                    break;
            }
            base.WndProc(ref m);
        }
    }
}
