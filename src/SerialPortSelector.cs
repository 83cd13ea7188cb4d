namespace SA
{
	/// <summary>
	/// The window that picks the serial port.
	/// </summary>
	public class SerialPortSelector : System.Windows.Forms.Form
	{
	}
}
