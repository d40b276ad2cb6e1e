using System;
using System.Windows.Forms;

namespace cr_sample_view_cpp_net05
{
	internal static class Program
	{
		/// <summary>
		/// Opens the report file named on the command line in the viewer window.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.Run(new Form1(args[0]));
		}
	}
}
