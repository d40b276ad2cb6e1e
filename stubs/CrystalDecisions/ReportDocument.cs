// Stand-in for the Crystal Reports runtime's ReportDocument (no registry serves the runtime, and a
// report renderer is not rebuilt): it only keeps the name of the report file that it loaded.
using System.ComponentModel;
using System.IO;

namespace CrystalDecisions.CrystalReports.Engine
{
	public class ReportDocument : Component
	{
		public string FileName { get; private set; }

		public void Load(string filename)
		{
			if (!File.Exists(filename))
			{
				throw new FileNotFoundException("Report file not found.", filename);
			}
			FileName = filename;
		}

		public void Close()
		{
			FileName = null;
		}
	}
}
