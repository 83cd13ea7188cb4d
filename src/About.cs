namespace SA
{
	/// <summary>
	/// The About window.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
	}
}
