/*
 * Checks Form1 with the Crystal Reports classes: the report named at start is loaded and shown,
 * the window size persists through the registry, and disposing releases the report and the viewer.
 * Each test gets its own empty temp file, which exists so Load accepts it, and deletes it in
 * Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using cr_sample_view_cpp_net05;
using CrystalDecisions.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class Form1Tests : IDisposable
{
	private readonly string report = Path.GetTempFileName();

	public void Dispose()
	{
		File.Delete(report);
	}

	[Fact]
	public void ShowsTheReportNamedAtTheStart()
	{
		using (var form = new Form1(report))
		{
			CrystalReportViewer viewer = form.Controls.OfType<CrystalReportViewer>().Single();
			Assert.Equal(report, form.m_rd.FileName);
			Assert.Same(form.m_rd, viewer.ReportSource);
		}
	}

	[Fact]
	public void OpensAtTheSizeSavedAtTheEndOfAResize()
	{
		Registry.CurrentUser.DeleteSubKeyTree("Software\\Norvotra Lön\\Norvotra Lön\\CRViewer", false);
		using (var form = new Form1(report))
		{
			form.Size = new Size(456, 345);
			// OnResizeEnd is protected on Form, so reflection raises it as a finished resize
			// would, letting the size be saved.
			typeof(Form).GetMethod("OnResizeEnd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
		}
		using (var form = new Form1(report))
		{
			Assert.Equal(new Size(456, 345), form.Size);
		}
	}

	[Fact]
	public void ClosingReleasesTheReportAndTheViewer()
	{
		var form = new Form1(report);
		CrystalReportViewer viewer = form.Controls.OfType<CrystalReportViewer>().Single();

		form.Dispose();

		Assert.Null(form.m_rd.FileName);
		Assert.Null(viewer.ReportSource);
		Assert.True(viewer.IsDisposed);
	}
}
