/*
 * Shows a report file in a viewer that fills the window and keeps the window size in the current
 * user's registry between runs. The constructor loads the report and restores the saved size. Each
 * finished resize writes the size back. Disposal closes the report and removes the viewer before
 * the base form is disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Windows.Forms;
using Microsoft.Win32;

namespace cr_sample_view_cpp_net05
{
	public delegate void ResizeEnd();

	public class Form1 : Form
	{
		public ReportDocument m_rd;

		private CrystalReportViewer boCrystalReportViewer;

		private ReportDocument boReportDocument;

		private Container components;

		private ReportDocument rd;

		public Form1(string reportFile)
		{
			InitializeComponent();
			m_rd = new ReportDocument();
			m_rd.Load(reportFile);
			boCrystalReportViewer.ReportSource = m_rd;
			// The size is applied only if both values exist. The int casts depend on
			// Form1_ResizeEnd having stored them as integers.
			object h = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Norvotra Lön\\Norvotra Lön\\CRViewer", "h", null);
			object w = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Norvotra Lön\\Norvotra Lön\\CRViewer", "w", null);
			if (h != null && w != null)
			{
				base.Size = new Size((int)w, (int)h);
			}
		}

		private void InitializeComponent()
		{
			components = new Container();
			boCrystalReportViewer = new CrystalReportViewer();
			SuspendLayout();
			boCrystalReportViewer.Dock = DockStyle.Fill;
			boCrystalReportViewer.Name = "boCrystalReportViewer";
			base.Controls.Add(boCrystalReportViewer);
			base.Name = "Form1";
			base.Load += new EventHandler(Form1_Load);
			base.ResizeEnd += new EventHandler(Form1_ResizeEnd);
			ResumeLayout(false);
		}

		/// <summary>
		/// The report is closed and disposed before the viewer is detached and disposed. The second
		/// collection reclaims objects freed by the finalizers.
		/// </summary>
		private void ReleaseReport()
		{
			m_rd.Close();
			m_rd.Dispose();
			boCrystalReportViewer.ReportSource = null;
			boCrystalReportViewer.Dispose();
			boCrystalReportViewer = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			components?.Dispose();
		}

		private void Form1_Load(object sender, EventArgs e)
		{
		}

		private void Form1_ResizeEnd(object sender, EventArgs e)
		{
			Registry.SetValue("HKEY_CURRENT_USER\\Software\\Norvotra Lön\\Norvotra Lön\\CRViewer", "h", base.Size.Height);
			Registry.SetValue("HKEY_CURRENT_USER\\Software\\Norvotra Lön\\Norvotra Lön\\CRViewer", "w", base.Size.Width);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// On the finalizer path, only the base form is cleaned up.
			if (!disposing)
			{
				base.Dispose(disposing: false);
				return;
			}
			try
			{
				ReleaseReport();
			}
			finally
			{
				base.Dispose(disposing: true);
			}
		}
	}
}
