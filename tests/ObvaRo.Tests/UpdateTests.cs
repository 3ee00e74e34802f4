/*
 * Runs the software update search against a local HTTP server that serves a version list from a
 * temporary folder. The constructor writes that list, starts the server on a background thread and
 * routes every `WebRequest` through it by making it the default proxy. `Dispose` undoes all three
 * steps after each test.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using ObvaRo.Config;
using Xunit;

namespace ObvaRo.Tests {
  /// <summary>Check for Updates against the update server stand-in, reached as an HTTP proxy.</summary>
  public class UpdateTests : IDisposable {
    private readonly string folder = Path.Combine(Path.GetTempPath(), "obvaro-update-" + Guid.NewGuid());
    private readonly UpdateServer.Server server;
    private readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;

    public UpdateTests() {
      Directory.CreateDirectory(Path.Combine(folder, "update-info"));
      // Listing Scheduler at exactly the test assembly's own version makes it the case with no
      // update.
      string own = typeof(UpdateTests).Assembly.GetName().Version.ToString();
      File.WriteAllText(Path.Combine(folder, "update-info", "SoftwareVersions.xml"),
        "<Applications>" + App("SignalDBUtil", "9.1.0.0") + App("Scheduler", own) + "</Applications>");
      // Port 0 is passed in, so the proxy address is built from `server.Port`.
      server = new UpdateServer.Server(folder, 0);
      new Thread(server.Run) { IsBackground = true }.Start();
      WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port + "/");
    }

    private static string App(string name, string version) =>
      "<Application><Name>" + name + "</Name><ChangeHistoryUrl>http://history.example/" + name + "</ChangeHistoryUrl>" +
      "<Versions><VersionInfo><Version>" + version + "</Version><Download>" + name + ".zip</Download></VersionInfo></Versions></Application>";

    public void Dispose() {
      // The proxy is process-wide, so it is put back before the next test class uses `WebRequest`.
      WebRequest.DefaultWebProxy = oldProxy;
      server.Stop();
      Directory.Delete(folder, true);
    }

    [Fact]
    public void NewerVersionInTheListIsAnUpdate() {
      var search = new SoftwareUpdateSearch(typeof(UpdateTests).Assembly, "SignalDBUtil");
      Assert.Null(search.DoSearch());
      Assert.True(search.UpdateAvailable);
      Assert.Equal(new Version(9, 1, 0, 0), search.LatestVersion);
      Assert.Equal("SignalDBUtil.zip", search.DownloadFile);
      Assert.Equal("http://history.example/SignalDBUtil", search.ChangeHistoryUrl);
    }

    [Fact]
    public void OwnVersionAsNewestIsNoUpdate() {
      var search = new SoftwareUpdateSearch(typeof(UpdateTests).Assembly, "Scheduler");
      Assert.Null(search.DoSearch());
      Assert.False(search.UpdateAvailable);
    }

    [Fact]
    public void NoServerEndsInAnError() {
      server.Stop();
      Assert.NotNull(new SoftwareUpdateSearch(typeof(UpdateTests).Assembly, "SignalDBUtil").DoSearch());
    }
  }
}
