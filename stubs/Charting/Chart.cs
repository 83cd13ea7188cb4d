// Stand-in for System.Windows.Forms.DataVisualization's chart, whose Mono build throws
// NotImplementedException: only what SA calls; each series drawn as a line over the first area's axes.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// The real SeriesChartType has many chart types; this stub has only Line.
	/// </summary>
	public enum SeriesChartType { Line }

	public class Chart : Control
	{
		public ChartAreaCollection ChartAreas { get; }
		public List<Series> Series { get; } = new List<Series>();

		public Chart()
		{
			ChartAreas = new ChartAreaCollection(this);
			BackColor = Color.White;
			DoubleBuffered = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (ChartAreas.Count == 0) return;
			Axis x = ChartAreas[0].AxisX, y = ChartAreas[0].AxisY;
			foreach (Series series in Series)
			{
				if (series.Points.Count < 2 || x.Maximum <= x.Minimum || y.Maximum <= y.Minimum) continue;
				PointF[] line = series.Points.ConvertAll(p => new PointF(
					(float)((p.XValue - x.Minimum) / (x.Maximum - x.Minimum) * (Width - 1)),
					(float)((y.Maximum - p.YValues[0]) / (y.Maximum - y.Minimum) * (Height - 1)))).ToArray();
				// Every series is drawn as a blue line whatever its ChartType, unlike the real
				// chart.
				e.Graphics.DrawLines(Pens.Blue, line);
			}
		}
	}

	public class ChartAreaCollection : Collection<ChartArea>
	{
		private readonly Chart chart;

		internal ChartAreaCollection(Chart chart) { this.chart = chart; }

		protected override void InsertItem(int index, ChartArea item)
		{
			item.AxisX.Chart = item.AxisY.Chart = chart;
			base.InsertItem(index, item);
		}
	}

	public class ChartArea
	{
		public Axis AxisX { get; } = new Axis();
		public Axis AxisY { get; } = new Axis();
	}

	public class Axis
	{
		internal Chart Chart;
		public double Minimum { get; set; }
		public double Maximum { get; set; }

		/// <summary>
		/// A pixel across the chart's width, from its left edge, to the value there.
		/// </summary>
		public double PixelPositionToValue(double position)
		{
			// This stub maps across the whole control width, where the real chart measures against
			// the chart area's inner plot area.
			return Minimum + position / Chart.Width * (Maximum - Minimum);
		}
	}

	public class Series
	{
		public SeriesChartType ChartType { get; set; }
		public DataPointCollection Points { get; } = new DataPointCollection();
	}

	public class DataPointCollection : List<DataPoint>
	{
		public void AddXY(double xValue, double yValue)
		{
			Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
		}
	}

	public class DataPoint
	{
		public double XValue { get; set; }
		public double[] YValues { get; set; }

		public void SetValueY(double yValue)
		{
			YValues[0] = yValue;
		}
	}
}
