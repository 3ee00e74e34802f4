/*
 * Plain property bags: a blink rectangle with position, size, corner radius and opacity, and a
 * button with position, default and custom commands and an image name.
 */
namespace ObvaRo.WpfGui.Remotes
{
	public class WebBlinkShapeModel
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public int CornerRadius { get; set; }
		public double Opacity { get; set; }
	}


	public class WebRcuButtonInfo
	{
		public int X { get; set; }
		public int Y { get; set; }
		public string DefaultCommand { get; set; }
		public string CustomCommand { get; set; }
		public string ImageName { get; set; }
	}
}
