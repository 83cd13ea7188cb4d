using System;
using System.Windows.Forms;

namespace SA
{
	static class Program
	{
		/// <summary>
		/// Opens the main window; the first argument names a settings file.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new Form1(args));
		}
	}
}
