/*
 * Drives Form1 through its named controls and the chart's axes and points. One test loads a
 * settings file and waits for a sweep through the port to fill the points; the other simulates
 * wheel and mouse presses on the chart and checks span, center and axis range.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using SA;
using Xunit;

// make test starts stubs/device.py at this port (carrier 5 MHz) before the runner.
public class Form1Tests
{
	const string Port = "/tmp/ttySA.test";

	static T Find<T>(Form form, string name) where T : Control
	{
		return (T)form.Controls.Find(name, true).Single();
	}

	static void Raise(Control control, string method, MouseEventArgs e)
	{
		// The mouse handlers are protected, so reflection calls them to simulate input without a
		// real mouse.
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
	}

	[Fact]
	public void StartLoadsSettingsAndSweepsThroughThePort()
	{
		string file = Path.GetTempFileName();
		// The last two lines, one without '=' and one naming no control, must not stop the load:
		// the asserts below still see the earlier values.
		File.WriteAllLines(file, new[] { "port=" + Port, "centerFreqBox=8000000", "spanFreqBox=10000000",
			"attenuatorBox=10", "mPointsBox=11", "minLevelBox=-115", "no value here", "noSuchBox=3" });
		using (Form1 form = new Form1(new[] { file }))
		{
			Assert.Equal(8000000m, Find<NumericUpDown>(form, "centerFreqBox").Value);
			Assert.Equal("10", Find<ComboBox>(form, "attenuatorBox").Text);
			Assert.Equal("11", Find<ComboBox>(form, "mPointsBox").Text);
			Assert.Equal("-115", Find<TextBox>(form, "minLevelBox").Text);
			Chart chart = Find<Chart>(form, "chart1");
			DataPointCollection points = chart.Series[0].Points;
			Assert.Equal(11, points.Count);
			// Center 8 MHz and span 10 MHz give 3 to 13 MHz over 11 points, 1 MHz apart.
			Assert.Equal(3e6, points[0].XValue);
			Assert.Equal(13e6, points[10].XValue);
			Assert.Equal(-115, chart.ChartAreas[0].AxisY.Minimum);

			form.Show();
			Stopwatch watch = Stopwatch.StartNew();
			while (points[10].YValues[0] == -115 && watch.ElapsedMilliseconds < 10000) Application.DoEvents();
			DataPoint highest = points.OrderBy(p => p.YValues[0]).Last();
			Assert.Equal(5e6, highest.XValue);
			Assert.Equal(-40, highest.YValues[0]);
			Assert.Equal(-60, points[0].YValues[0]);
			Assert.Equal(-110, points[10].YValues[0]);
		}
	}

	[Fact]
	public void WheelZoomsAndLeftPressCenters()
	{
		using (Form1 form = new Form1(new string[0]))
		{
			Chart chart = Find<Chart>(form, "chart1");
			NumericUpDown span = Find<NumericUpDown>(form, "spanFreqBox");
			NumericUpDown center = Find<NumericUpDown>(form, "centerFreqBox");
			Axis axis = chart.ChartAreas[0].AxisX;

			Raise(chart, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120));
			Assert.Equal(10000000m, span.Value);
			Assert.Equal(5e6, axis.Minimum);
			Assert.Equal(15e6, axis.Maximum);

			Raise(chart, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, chart.Width / 4, 10, 0));
			Assert.Equal(10000000m, center.Value);
			Raise(chart, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, chart.Width / 4, 10, 0));
			// A quarter of the way across 5 to 15 MHz is 7.5 MHz, which becomes the new center.
			Assert.Equal(7500000m, center.Value);
			Assert.Equal(2.5e6, axis.Minimum);

			Raise(chart, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
			Raise(chart, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
			Assert.Equal(20000000m, span.Value);
			// A 20 MHz span around 7.5 MHz would start at -2.5 MHz, but the axis starts at 0.
			Assert.Equal(0, axis.Minimum);
			Assert.Equal(17.5e6, axis.Maximum);
		}
	}
}
