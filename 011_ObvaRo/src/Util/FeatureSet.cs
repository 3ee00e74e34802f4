using System;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Threading;
// ReSharper disable UnusedMember.Global

namespace ObvaRo.Util {
  /// <summary>Tests the system to discover which features are available.</summary>
  public static class FeatureSet {

    /// <summary>
    /// Runs once, on first use, so the flags and Name stay fixed for the life of the process. Any
    /// system whose path separator is a backslash is treated as Windows.
    /// </summary>
    static FeatureSet() {
      IsWindows = Path.DirectorySeparatorChar == '\\';
      if (IsWindows) {
        Name = Environment.OSVersion.VersionString;
        Name = Name.Replace("Microsoft ", "");
        Name = Name.Replace("  ", " ");
        Name = Name.Replace(" )", ")");
        Name = Name.Trim();
        // These replaces run after the spacing cleanup so they match single-spaced text. %bit is a
        // placeholder filled in by the replace that follows.
        Name = Name.Replace("NT 6.2", "8 or later, %bit 6.2");
        Name = Name.Replace("NT 6.1", "7, %bit 6.1");
        Name = Name.Replace("NT 6.0", "Vista, %bit 6.0");
        Name = Name.Replace("NT 5.", "XP, %bit 5.");
        // This is the bitness of the OS, not of the process; see Is64BitProcess.
        Name = Name.Replace("%bit", Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
        Is64bit = Environment.Is64BitOperatingSystem;
        Is32bit = !Is64bit;
      } else {
        String unameF = ReadProcessOutput("uname");
        // Empty output means the command failed, so the platform is unknown. Any other non-Mac,
        // non-Linux output still counts as Unix, but then both bitness flags stay false and Name
        // stays null.
        if (unameF.Contains("Darwin")) {
          //Mac
          IsUnix = true;
          IsMac = true;
          Name = "MacOS X " + ReadProcessOutput("sw_vers", "-productVersion");
          Name = Name.Trim();
          // Only x86_64 counts as 64bit; any other machine name is treated as 32bit.
          if (ReadProcessOutput("uname", "-m").Contains("x86_64")) {
            Is64bit = true;
          } else {
            Is32bit = true;
          }
          Name = Name + " " + (Is32bit ? "32bit" : "64bit");
        } else if (unameF.Contains("Linux")) {
          //Linux
          IsUnix = true;
          IsLinux = true;
          Name = ReadProcessOutput("lsb_release", "-d");
          // Keeps the text after the first colon, e.g. "Description:\tUbuntu" gives "Ubuntu". With
          // no colon, IndexOf returns -1 and the whole string is kept.
          Name = Name.Substring(Name.IndexOf(":") + 1);
          Name = Name.Trim();
          if (ReadProcessOutput("uname", "-m").Contains("x86_64")) {
            Is64bit = true;
          } else {
            Is32bit = true;
          }
          Name = Name + " " + (Is32bit ? "32bit" : "64bit");
        } else if (unameF != "") {
          IsUnix = true;
        } else {
          IsUnknown = true;
        }
      }
    }
    
    /// <summary>Returns <c>true</c> if the current platform is Windows.</summary>
    public static bool IsWindows { get; }

    /// <summary>Returns <c>true</c> if the current platform is Unix(based).</summary>
    public static bool IsUnix { get; }
    /// <summary>Returns <c>true</c> if the current platform is Mac(OSX).</summary>
    public static bool IsMac { get; }
    /// <summary>Returns <c>true</c> if the current platform is Linux.</summary>
    public static bool IsLinux { get; }

    /// <summary>Returns <c>true</c> if the current platform is unknown.</summary>
    public static bool IsUnknown { get; }

    /// <summary>Returns <c>true</c> if the current platform is 32bit based.</summary>
    public static bool Is32bit { get; }
    /// <summary>Returns <c>true</c> if the current platform is 64bit based.</summary>
    public static bool Is64bit { get; }

    /// <summary>Returns <c>true</c> if the current process is 64bit based.</summary>
    public static bool Is64BitProcess => IntPtr.Size == 8;

    /// <summary>Returns <c>true</c> if the current process is 32bit based.</summary>
    public static bool Is32BitProcess => IntPtr.Size == 4;

    /// <summary>The name of the OS including 32/64bit, if known.</summary>
    public static string Name { get; }

    /// <summary>Returns <c>true</c> if this platform can use the Registry.</summary>
    public static bool CanUseRegistry => IsWindows;

    static string ReadProcessOutput(string name) {
      return ReadProcessOutput(name, null);
    }

    public static bool IsLibUsbKInstalled {
      get {
        // Runs a new WMI query on every read.
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(
             new SelectQuery("Win32_SystemDriver") { Condition = "Name = 'libusbk'" });
        return searcher.Get().Count > 0;
      }
    }
    
    /// <summary>
    /// Any failure to start or read the process gives "", which the static constructor reads as an
    /// unknown platform. Standard output is read fully before WaitForExit, so the child cannot
    /// block on a full pipe.
    /// </summary>
    static string ReadProcessOutput(string name, string args) {
      try {
        Process p = new Process {
          StartInfo = {
            UseShellExecute = false,
            RedirectStandardOutput = true
          }
        };
        if (!string.IsNullOrEmpty(args)) {
          p.StartInfo.Arguments = " " + args;
        }
        p.StartInfo.FileName = name;
        p.Start();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (output == null) output = "";
        output = output.Trim();
        return output;
      } catch {
        return "";
      }
    }

    /// <summary>
    /// On Windows the Global\ prefix shares the named handle across sessions. Elsewhere an unnamed
    /// handle is returned and the name is ignored.
    /// </summary>
    public static EventWaitHandle CreateGlobalWaitHandle(bool initialState, EventResetMode mode, string waitHandleName) {
      if (!IsWindows) {
        return new EventWaitHandle(initialState, mode);
      }
      return new EventWaitHandle(initialState, mode, "Global\\" + waitHandleName);
    }

    /// <summary>
    /// Same naming rule as CreateGlobalWaitHandle.
    /// </summary>
    public static Mutex CreateGlobalMutex(bool initiallyOwned, string mutexName) {
      if (!IsWindows) {
        return new Mutex(initiallyOwned);
      }    
      return new Mutex(initiallyOwned, "Global\\" + mutexName);
    }
    
  }
}
