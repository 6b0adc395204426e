// Replacement for the WebChart chart control: only the members that the report page uses.
// RedrawChart draws the pie charts with System.Drawing; the control renders the picture as an <img>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebChart
{
    public enum InteriorType { Solid }
    public enum LegendPosition { Top }

    public class ChartInterior
    {
        public InteriorType Type;
        public Color Color;
        public Color ForeColor;
        public Point EndPoint;
    }

    public class ChartLine
    {
        public Color Color = Color.Black;
        public float Width = 1.0F;
    }

    public class ChartText
    {
        public string Text = "";
        public Color ForeColor = Color.Black;
        public bool Visible;
    }

    public class ChartLegend
    {
        public LegendPosition Position;
    }

    public class PieChart
    {
        public int Explosion;
        public ChartInterior Fill = new ChartInterior();
        public ChartLine Line = new ChartLine();
        public bool ShowLegend;
        public ChartText DataLabels = new ChartText();
        public object DataSource;
        public string DataXValueField;
        public string DataYValueField;
        internal List<KeyValuePair<string, double>> points = new List<KeyValuePair<string, double>>();

        public void DataBind()
        {
            points.Clear();
            foreach (object row in (IEnumerable)DataSource)
            {
                DataRowView view = (DataRowView)row;
                points.Add(new KeyValuePair<string, double>(view[DataXValueField].ToString(), Convert.ToDouble(view[DataYValueField])));
            }
        }
    }

    public class ChartControl : WebControl
    {
        public ChartInterior Background = new ChartInterior();
        public ChartLegend Legend = new ChartLegend();
        public ChartText YAxisFont = new ChartText();
        public ChartText XAxisFont = new ChartText();
        public ChartText ChartTitle = new ChartText();
        public ChartLine Border = new ChartLine();
        public List<PieChart> Charts = new List<PieChart>();
        private string picture = "";

        public void RedrawChart()
        {
            int width = (int)Width.Value, height = (int)Height.Value;
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9))
            using (Font titleFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Background.ForeColor);
                g.DrawRectangle(new Pen(Border.Color), 0, 0, width - 1, height - 1);
                g.DrawString(ChartTitle.Text, titleFont, new SolidBrush(ChartTitle.ForeColor), new RectangleF(10, 8, width - 20, 40));
                float top = 50;
                foreach (PieChart chart in Charts)
                {
                    if (chart.ShowLegend)
                    {
                        foreach (KeyValuePair<string, double> point in chart.points)
                        {
                            g.FillRectangle(new SolidBrush(chart.Fill.Color), 10, top + 2, 10, 10);
                            g.DrawString(point.Key, font, new SolidBrush(ChartTitle.ForeColor), 24, top);
                            top += 16;
                        }
                    }
                    drawPie(g, chart, font, new RectangleF(width / 2 - (height - top - 40) / 2, top + 20, height - top - 40, height - top - 40));
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    picture = Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        private void drawPie(Graphics g, PieChart chart, Font font, RectangleF area)
        {
            double total = 0;
            foreach (KeyValuePair<string, double> point in chart.points)
                total += point.Value;
            float start = -90;
            foreach (KeyValuePair<string, double> point in chart.points)
            {
                float sweep = total == 0 ? 0 : (float)(point.Value / total * 360);
                double middle = (start + sweep / 2) * Math.PI / 180;
                RectangleF slice = area;
                slice.Offset((float)(Math.Cos(middle) * chart.Explosion), (float)(Math.Sin(middle) * chart.Explosion));
                g.FillPie(new SolidBrush(chart.Fill.Color), slice.X, slice.Y, slice.Width, slice.Height, start, sweep);
                g.DrawPie(new Pen(chart.Line.Color, chart.Line.Width), slice.X, slice.Y, slice.Width, slice.Height, start, sweep);
                if (chart.DataLabels.Visible)
                {
                    float x = slice.X + slice.Width / 2 + (float)(Math.Cos(middle) * slice.Width / 3);
                    float y = slice.Y + slice.Height / 2 + (float)(Math.Sin(middle) * slice.Height / 3);
                    g.DrawString(point.Value.ToString("0.00"), font, Brushes.Black, x - 15, y - 6);
                }
                start += sweep;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (picture == "")
                return;
            writer.Write("<img src='data:image/png;base64," + picture + "' width='" + Width.Value + "' height='" + Height.Value + "' alt='" + System.Web.HttpUtility.HtmlAttributeEncode(ChartTitle.Text) + "' />");
        }
    }
}
