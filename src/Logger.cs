namespace SA
{
	/// <summary>
	/// The log window.
	/// </summary>
	public class Logger : System.Windows.Forms.Form
	{
	}
}
