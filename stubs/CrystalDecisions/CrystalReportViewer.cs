// Stand-in for the Crystal Reports runtime's viewer control (no registry serves the runtime, and a
// report renderer is not rebuilt): it shows the file name of the report that it was handed.
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Windows.Forms
{
	public class CrystalReportViewer : Label
	{
		private object reportSource;

		public CrystalReportViewer()
		{
			TextAlign = ContentAlignment.MiddleCenter;
		}

		public object ReportSource
		{
			get { return reportSource; }
			set
			{
				reportSource = value;
				ReportDocument report = value as ReportDocument;
				Text = report == null || report.FileName == null ? "" : Path.GetFileName(report.FileName);
			}
		}
	}
}
