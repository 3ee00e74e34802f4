using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using Xunit.Abstractions;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Tests {
  /// <summary>
  /// The remotes 001-010 found as their host would find them, without creating a window. Mono has no WPF,
  /// so a Window-derived class cannot be loaded: the [Remote] window class is read from metadata
  /// (System.Reflection.MetadataLoadContext); the web description is a plain class, created by reflection.
  /// </summary>
  public class RemoteTests {
    static readonly string[] parts =
      { "Directv", "StandardRemote", "Sky", "ObleNor", "Zaldaren", "Wind", "CybeDor", "LorviLor", "HpMce", "Zenvimex" };

    readonly ITestOutputHelper output;

    public RemoteTests(ITestOutputHelper output) {
      this.output = output;
    }

    static IWebRemoteInfo FindWebRemoteInfo(Assembly asm) {
      Type[] types;
      try {
        types = asm.GetTypes();
      }
      catch (ReflectionTypeLoadException e) {
        types = e.Types; // the window class needs WPF
      }
      var web = types.Single(t => t != null && IsWebRemoteInfo(t));
      return (IWebRemoteInfo)Activator.CreateInstance(web);
    }

    static bool IsWebRemoteInfo(Type t) {
      try {
        return typeof(IWebRemoteInfo).IsAssignableFrom(t);
      }
      catch (TypeLoadException) {
        return false; // the window class again
      }
    }

    [Theory]
    [InlineData("Directv", "DirectvRemote", "Directv", 47)]
    [InlineData("StandardRemote", "StandardRemoteControl", "Standard", 41)]
    [InlineData("Sky", "SkyRemote", "Sky", 35)]
    [InlineData("ObleNor", "ObleNorRemote", "ObleNor", 45)]
    [InlineData("Zaldaren", "ZaldarenRemote", "Zaldaren", 35)]
    [InlineData("Wind", "WindRemote", "Wind", 34)]
    [InlineData("CybeDor", "V6Remote", "CybeDor V6", 46)]
    [InlineData("LorviLor", "LorviLorRemote", "LorviLor", 39)]
    [InlineData("HpMce", "HpMceRemote", "HP MCE", 46)]
    [InlineData("Zenvimex", "ZenvimexRemoteControl", "Zenvimex", 41)]
    public void HostFindsRemoteWindowAndWebDescription(string part, string windowClass, string displayName, int buttons) {
      var asm = Assembly.Load("ObvaRo.Remotes." + part);
      var paths = new[] { asm.Location, typeof(RemoteAttribute).Assembly.Location, typeof(object).Assembly.Location };
      string name;
      using (var mlc = new MetadataLoadContext(new PathAssemblyResolver(paths))) {
        var remotes = mlc.LoadFromAssemblyPath(asm.Location).GetTypes()
          .Select(t => (type: t, attr: t.GetCustomAttributesData()
            .SingleOrDefault(a => a.Constructor.DeclaringType.FullName == typeof(RemoteAttribute).FullName)))
          .Where(r => r.attr != null).ToList();
        var remote = Assert.Single(remotes);
        Assert.Equal(windowClass, remote.type.Name);
        Assert.Equal(typeof(RemoteAttribute).Namespace + "." + nameof(WpfRemoteControlBase), remote.type.BaseType.FullName);
        name = (string)remote.attr.ConstructorArguments[0].Value;
        Assert.Equal(displayName, remote.attr.ConstructorArguments[1].Value);
      }

      var web = FindWebRemoteInfo(asm);
      Assert.Equal(name, web.Name, ignoreCase: true);
      var commands = web.RcuButtonInfo.Select(b => b.DefaultCommand).ToList();
      output.WriteLine($"{name} ({web.DisplayName}): {string.Join(" ", commands)}");
      Assert.Equal(buttons, commands.Count);
    }

    /// <summary>
    /// A web button sends its command as a signal name: capitals and digits, one button each, and every
    /// button and the blink shape lie on the background picture.
    /// </summary>
    [Fact]
    public void WebDescriptionsHoldSignalNamesOnThePicture() {
      foreach (var part in parts) {
        var web = FindWebRemoteInfo(Assembly.Load("ObvaRo.Remotes." + part));
        var buttons = web.RcuButtonInfo;
        Assert.All(buttons, b => Assert.Matches(new Regex("^[A-Z0-9]+$"), b.DefaultCommand));
        Assert.Equal(buttons.Count, buttons.Select(b => b.DefaultCommand).Distinct().Count());
        Assert.All(buttons, b => Assert.True(b.X < web.Width && b.Y < web.Height, part + " " + b.DefaultCommand));
        var blink = web.WebBlinkShape;
        Assert.True(blink.X + blink.Width <= web.Width && blink.Y + blink.Height <= web.Height, part);
      }
    }
  }
}
