/*
 * Draws a round analog dial entirely in OnPaint: a circle, three layers of ticks, labels on the
 * long ticks, an optional units caption and a red needle. Every property setter only stores its
 * value and calls Invalidate, so all geometry is recomputed from the current client size on each
 * paint and nothing is cached between paints. PointOnScale turns a scale value into a point, Ticks
 * lists the values a spacing produces, and DrawTicks joins the two. OnPaint calls them with fixed
 * fractions of the radius.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;


namespace BK.Platform.Presentation.RpmMeter
{
	#region --- CLASS Meter ---

	/// <summary>
	/// A round analog dial: a scale from RangeMin to RangeMax swept over Angle degrees, tick marks
	/// and labels in ForeColor on BackColor, and a needle from the centre that points at Value.
	/// </summary>
	public class Meter : Control
	{
		#region --- FIELDS ---

		private float m_fRangeMin;

		private float m_fRangeMax = 100f;

		private float m_fAngle = 270f;

		private float m_fRotateDisplay;   // in degrees, clockwise

		private float m_fMajorTick = 10f;

		private float m_fMinorTick = 5f;

		private float m_fMicroTick = 1f;

		private int m_nMajorTickTextDivisor = 1;

		private bool m_bSuppressDecimals;

		private string m_strUnitsText = "";

		private float m_fValue;

		private float m_fValueWidth;      // in pixels, 0 draws the thinnest line

		private bool m_bScaleFont;

		private SmoothingMode m_eSmoothingMode = SmoothingMode.Default;

		#endregion // --- FIELDS ---

		#region --- CTOR/DTOR ---

		public Meter()
		{
			// ResizeRedraw repaints the whole control on every resize, which matters because the
			// radius and centre come from ClientRectangle. Double buffering with user painting
			// lets each paint redraw everything without flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}
		#endregion // --- CTOR/DTOR ---

		#region --- PROPERTIES ---

		[Category("Scale"), DefaultValue(0f)]
		public float RangeMin
		{
			get { return m_fRangeMin; }
			set { m_fRangeMin = value; Invalidate(); }
		}

		[Category("Scale"), DefaultValue(100f)]
		public float RangeMax
		{
			get { return m_fRangeMax; }
			set { m_fRangeMax = value; Invalidate(); }
		}

		[Category("Scale"), Description("Sweep of the scale in degrees."), DefaultValue(270f)]
		public float Angle
		{
			get { return m_fAngle; }
			set { m_fAngle = value; Invalidate(); }
		}

		[Category("Scale"), Description("Clockwise turn of the whole scale in degrees; 0 centres the sweep on straight up."), DefaultValue(0f)]
		public float RotateDisplay
		{
			get { return m_fRotateDisplay; }
			set { m_fRotateDisplay = value; Invalidate(); }
		}

		[Category("Scale"), Description("Spacing of the long ticks in scale units."), DefaultValue(10f)]
		public float MajorTick
		{
			get { return m_fMajorTick; }
			set { m_fMajorTick = value; Invalidate(); }
		}

		[Category("Scale"), Description("Spacing of the middle ticks in scale units."), DefaultValue(5f)]
		public float MinorTick
		{
			get { return m_fMinorTick; }
			set { m_fMinorTick = value; Invalidate(); }
		}

		[Category("Scale"), Description("Spacing of the short ticks in scale units."), DefaultValue(1f)]
		public float MicroTick
		{
			get { return m_fMicroTick; }
			set { m_fMicroTick = value; Invalidate(); }
		}

		[Category("Scale"), Description("Each long tick is labelled with its value divided by this."), DefaultValue(1)]
		public int MajorTickTextDivisor
		{
			get { return m_nMajorTickTextDivisor; }
			set { m_nMajorTickTextDivisor = value; Invalidate(); }
		}

		[Category("Scale"), DefaultValue(false)]
		public bool SuppressDecimals
		{
			get { return m_bSuppressDecimals; }
			set { m_bSuppressDecimals = value; Invalidate(); }
		}

		[Category("Scale"), DefaultValue("")]
		public string UnitsText
		{
			get { return m_strUnitsText; }
			set { m_strUnitsText = value; Invalidate(); }
		}

		/// <summary>
		/// The setter keeps out-of-range values as given, so the getter can return a value beyond
		/// the scale; the needle is clamped only while painting.
		/// </summary>
		[Category("Values"), Description("Where the needle points, held to RangeMin..RangeMax."), DefaultValue(0f)]
		public float Value
		{
			get { return m_fValue; }
			set { m_fValue = value; Invalidate(); }
		}

		[Category("Appearance"), Description("Pen width of the needle in pixels; 0 draws the thinnest line."), DefaultValue(0f)]
		public float ValueWidth
		{
			get { return m_fValueWidth; }
			set { m_fValueWidth = value; Invalidate(); }
		}

		[Category("Appearance"), Description("The labels grow with the dial instead of keeping Font's size."), DefaultValue(false)]
		public bool ScaleFont
		{
			get { return m_bScaleFont; }
			set { m_bScaleFont = value; Invalidate(); }
		}

		[Category("Appearance"), DefaultValue(SmoothingMode.Default)]
		public SmoothingMode SmoothingMode
		{
			get { return m_eSmoothingMode; }
			set { m_eSmoothingMode = value; Invalidate(); }
		}
		#endregion // --- PROPERTIES ---

		#region --- METHODS ---

		/// <summary>
		/// The point at fDistance from the centre in the direction of fScaleValue on the scale.
		/// Angles run clockwise from straight up.
		/// </summary>
		private PointF PointOnScale(PointF ptCentre, float fScaleValue, float fDistance)
		{
			// Maps the value linearly onto the sweep, which is centred on RotateDisplay. With
			// RangeMin 0, RangeMax 100, Angle 270 and RotateDisplay 0, value 50 gives fraction 0.5
			// and 0 degrees, straight up. Value 0 gives -135 degrees, lower left. A zero span puts
			// every value at the start of the sweep.
			float fSpan = m_fRangeMax - m_fRangeMin;
			double dblFraction = (fSpan != 0f) ? (fScaleValue - m_fRangeMin) / fSpan : 0d;
			double dblRadians = (m_fRotateDisplay - m_fAngle / 2.0 + dblFraction * m_fAngle) * Math.PI / 180.0;

			// Sine for X and minus cosine for Y measure the angle clockwise from straight up,
			// because screen Y grows downwards.
			return new PointF(ptCentre.X + (float)(Math.Sin(dblRadians) * fDistance), ptCentre.Y - (float)(Math.Cos(dblRadians) * fDistance));
		}

		/// <summary>
		/// The scale values, from RangeMin towards RangeMax, of ticks fSpacing apart.
		/// </summary>
		private IEnumerable<float> Ticks(float fSpacing)
		{
			// A zero or negative spacing yields no ticks instead of dividing by zero or looping.
			if (fSpacing <= 0f)
				yield break;

			// The 0.001 tolerance keeps the tick at RangeMax when float rounding leaves the
			// quotient just below a whole number; span 100 with spacing 10 gives 10 steps and 11
			// ticks, 0 to 100. A negative span gives a negative count and no ticks. A spacing that
			// does not divide the span stops at the last tick below RangeMax.
			int nTicks = (int)Math.Floor((m_fRangeMax - m_fRangeMin) / fSpacing + 0.001);
			for (int i = 0; i <= nTicks; i++)
			{
				yield return m_fRangeMin + i * fSpacing;
			}
		}

		private void DrawTicks(Graphics g, Pen pen, PointF ptCentre, float fRadius, float fSpacing, float fLength)
		{
			foreach (float fTick in Ticks(fSpacing))
			{
				// Every tick ends on a circle at 95% of the radius and reaches inwards by fLength
				// of the radius, so the three tick sizes share one outer edge.
				g.DrawLine(pen, PointOnScale(ptCentre, fTick, fRadius * (0.95f - fLength)), PointOnScale(ptCentre, fTick, fRadius * 0.95f));
			}
		}

		#region --- Override Methods ---

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Rectangle rcClient = ClientRectangle;
			// The shorter side is used so the dial fits; a 201 by 151 client area gives a radius
			// of 75. Nothing is drawn when the control is 1 pixel or less across.
			float fRadius = (Math.Min(rcClient.Width, rcClient.Height) - 1) / 2f;
			if (fRadius <= 0f)
				return;

			Graphics g = e.Graphics;
			g.SmoothingMode = m_eSmoothingMode;
			PointF ptCentre = new PointF(rcClient.Left + rcClient.Width / 2f, rcClient.Top + rcClient.Height / 2f);

			// When not scaled, Font is cloned so that the using block disposes only the copy and
			// not the control's own Font. A scaled font is one eighth of the radius in pixels. A
			// ValueWidth of 0 gives the thinnest pen.
			using (Pen penFore = new Pen(ForeColor))
			using (Brush brushFore = new SolidBrush(ForeColor))
			using (Font fontScale = m_bScaleFont ? new Font(Font.FontFamily, fRadius / 8f, Font.Style, GraphicsUnit.Pixel) : (Font)Font.Clone())
			using (Pen penNeedle = new Pen(Color.Red, m_fValueWidth))
			{
				g.DrawEllipse(penFore, ptCentre.X - fRadius, ptCentre.Y - fRadius, 2f * fRadius, 2f * fRadius);

				// Ticks are drawn from shortest to longest, so where spacings coincide the longer
				// tick is drawn over the shorter.
				DrawTicks(g, penFore, ptCentre, fRadius, m_fMicroTick, 0.04f);
				DrawTicks(g, penFore, ptCentre, fRadius, m_fMinorTick, 0.08f);
				DrawTicks(g, penFore, ptCentre, fRadius, m_fMajorTick, 0.13f);

				// Each long tick is labelled inside the ticks with its value divided by the divisor.
				foreach (float fTick in Ticks(m_fMajorTick))
				{
					// The divisor is an int but the division is done in float, so a tick at 2500
					// with divisor 1000 is labelled 2.5.
					float fLabel = fTick / m_nMajorTickTextDivisor;
					// The fixed en-US culture keeps the decimal point a period whatever the thread
					// culture. With SuppressDecimals the value is rounded to a whole number.
					string strLabel = m_bSuppressDecimals ? fLabel.ToString("0", new CultureInfo("en-US")) : fLabel.ToString(new CultureInfo("en-US"));
					SizeF sizeLabel = g.MeasureString(strLabel, fontScale);
					// The label's centre sits at 82% of the radius less half its height, so along
					// the radius the label roughly ends where the long ticks begin, at 95% minus
					// 13% of the radius.
					PointF ptLabel = PointOnScale(ptCentre, fTick, fRadius * 0.82f - sizeLabel.Height / 2f);
					g.DrawString(strLabel, fontScale, brushFore, ptLabel.X - sizeLabel.Width / 2f, ptLabel.Y - sizeLabel.Height / 2f);
				}

				if (!String.IsNullOrEmpty(m_strUnitsText))
				{
					SizeF sizeUnits = g.MeasureString(m_strUnitsText, fontScale);
					// The caption is centred horizontally at 40% of the radius below the centre.
					g.DrawString(m_strUnitsText, fontScale, brushFore, ptCentre.X - sizeUnits.Width / 2f, ptCentre.Y + fRadius * 0.4f);
				}

				// The needle is held to the scale.
				float fValue = Math.Max(Math.Min(m_fValue, m_fRangeMax), m_fRangeMin);
				// The needle reaches 90% of the radius, short of the ticks' outer edge. The red
				// hub drawn after it covers its base with a circle 8% of the radius across.
				g.DrawLine(penNeedle, ptCentre, PointOnScale(ptCentre, fValue, fRadius * 0.9f));
				g.FillEllipse(Brushes.Red, ptCentre.X - fRadius * 0.04f, ptCentre.Y - fRadius * 0.04f, fRadius * 0.08f, fRadius * 0.08f);
			}
		}
		#endregion // --- Override Methods ---

		#endregion // --- METHODS ---
	}
	#endregion // --- CLASS Meter ---
}
