using System.Windows;


namespace Ellemex.Framework.UXLibrary.Controls
{
	/// <summary>
	/// A window in the tool-window style; the base of the picker's dialogs.
	/// </summary>
	public class ToolWindow : Window
	{
		public ToolWindow()
		{
			WindowStyle = WindowStyle.ToolWindow;
		}
	}
}
