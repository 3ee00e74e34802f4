/*
 * A read-only description of a web remote: names, background image, size, button placements and
 * the blink shape.
 */
using System.Collections.Generic;
using System.Windows;

namespace ObvaRo.WpfGui.Remotes
{
	/// <summary>
	/// Provides web remote widget properties.
	/// </summary>
	public interface IWebRemoteInfo
	{
		string Name { get; }
		string DisplayName { get; }
		string BackgroundImage { get; }
		int Width { get; }
		int Height { get; }
		IList<WebRcuButtonInfo> RcuButtonInfo { get; }
		WebBlinkShapeModel WebBlinkShape { get; }
	}
}
