using System.Windows;

namespace ObvaRo.Scheduler
{
	/// <summary>
	/// Application class; the startup window is set by StartupUri in App.xaml.
	/// </summary>
	public partial class App : System.Windows.Application
	{
	}
}
