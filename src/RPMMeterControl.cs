/*
 * A Windows Forms user control that shows a speed given in RPM as a percentage of a configurable
 * maximum on an analog meter, above a digital readout button that shows the same speed as percent,
 * RPM or Hz. The property setters only store values, and Refresh recomputes the meter position and
 * the readout text from them. Outside the designer, callers must therefore call Refresh after
 * changing a property. Clicking the readout cycles its unit, and mouse presses on the child
 * controls are forwarded as messages to the parent window. The state, including the split
 * container's private layout ratios, is saved and restored through IXmlSerializable.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using BK.Platform.Presentation.RpmMeter;


namespace prirolor.ad.RPMMeter
{
	#region --- CLASS RPMMeterControl ---

	public class RPMMeterControl : UserControl, IXmlSerializable
	{
		private SplitContainer m_SplitContainer;

		private Meter m_Meter;

		private Button m_Button_DigitalValue;

		private Timer m_Timer;

		private ToolTip m_ToolTip;

		private System.ComponentModel.IContainer components;

		#region --- FIELDS ---

		private PrivateFontCollection m_PrivateFontCollection;

		/// <summary>
		/// This is the RPM that maps to 100 % on the meter and in the percent readout.
		/// </summary>
		private double m_dblMaxValue;  // in RPM

		private double m_dblValue;     // in RPM

		/// <summary>
		/// This selects the readout's unit and is read by Refresh and by the click handler that
		/// cycles it.
		/// </summary>
		private EUnits m_eShowDigitalAs;

		/// <summary>
		/// This stacks the meter above the readout in a horizontal split: 226 of the 276 px go to
		/// the meter, and the splitter takes 3 px. The meter's scale runs from 0 to 110, so percent
		/// values are passed to it directly. The button font set here is replaced by the resize
		/// handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_SplitContainer = new System.Windows.Forms.SplitContainer();
			this.m_Meter = new BK.Platform.Presentation.RpmMeter.Meter();
			this.m_Button_DigitalValue = new System.Windows.Forms.Button();
			this.m_Timer = new System.Windows.Forms.Timer(this.components);
			this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_SplitContainer.Panel1.SuspendLayout();
			this.m_SplitContainer.Panel2.SuspendLayout();
			this.m_SplitContainer.SuspendLayout();
			base.SuspendLayout();
			this.m_SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_SplitContainer.Location = new System.Drawing.Point(0, 0);
			this.m_SplitContainer.Name = "m_SplitContainer";
			this.m_SplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.m_SplitContainer.Panel1.Controls.Add(this.m_Meter);
			this.m_SplitContainer.Panel2.Controls.Add(this.m_Button_DigitalValue);
			this.m_SplitContainer.Size = new System.Drawing.Size(208, 276);
			this.m_SplitContainer.SplitterDistance = 226;
			this.m_SplitContainer.SplitterWidth = 3;
			this.m_SplitContainer.TabIndex = 1;
			this.m_SplitContainer.MouseDown += new System.Windows.Forms.MouseEventHandler(m_SplitContainer_MouseDown);
			this.m_Meter.Angle = 270f;
			this.m_Meter.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
			this.m_Meter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_Meter.Location = new System.Drawing.Point(0, 0);
			this.m_Meter.MajorTick = 10f;
			this.m_Meter.MajorTickTextDivisor = 10;
			this.m_Meter.MicroTick = 1f;
			this.m_Meter.MinorTick = 5f;
			this.m_Meter.Name = "m_Meter";
			this.m_Meter.RangeMax = 110f;
			this.m_Meter.RangeMin = 0f;
			this.m_Meter.RotateDisplay = 12.27f;
			this.m_Meter.ScaleFont = true;
			this.m_Meter.Size = new System.Drawing.Size(208, 226);
			this.m_Meter.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			this.m_Meter.SuppressDecimals = true;
			this.m_Meter.TabIndex = 0;
			this.m_Meter.UnitsText = "nx10% RPM";
			this.m_Meter.Value = 0f;
			this.m_Meter.ValueWidth = 0f;
			this.m_Meter.MouseDown += new System.Windows.Forms.MouseEventHandler(m_Meter_MouseDown);
			this.m_Button_DigitalValue.BackColor = System.Drawing.Color.Black;
			this.m_Button_DigitalValue.Cursor = System.Windows.Forms.Cursors.Hand;
			this.m_Button_DigitalValue.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_Button_DigitalValue.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.m_Button_DigitalValue.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Black;
			this.m_Button_DigitalValue.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Black;
			this.m_Button_DigitalValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_Button_DigitalValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 26.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.m_Button_DigitalValue.ForeColor = System.Drawing.Color.Lime;
			this.m_Button_DigitalValue.Location = new System.Drawing.Point(0, 0);
			this.m_Button_DigitalValue.Name = "m_Button_DigitalValue";
			this.m_Button_DigitalValue.Size = new System.Drawing.Size(208, 47);
			this.m_Button_DigitalValue.TabIndex = 2;
			this.m_Button_DigitalValue.Text = "0.0%";
			this.m_Button_DigitalValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_ToolTip.SetToolTip(this.m_Button_DigitalValue, "Switch to 'RPM'");
			this.m_Button_DigitalValue.UseVisualStyleBackColor = false;
			this.m_Button_DigitalValue.MouseDown += new System.Windows.Forms.MouseEventHandler(m_Button_DigitalValue_MouseDown);
			this.m_Button_DigitalValue.Resize += new System.EventHandler(m_Button_DigitalValue_Resize);
			this.m_Timer.Enabled = true;
			this.m_Timer.Interval = 600000;
			this.m_Timer.Tick += new System.EventHandler(m_Timer_Tick);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.Controls.Add(this.m_SplitContainer);
			base.Name = "RPMMeterControl";
			base.Size = new System.Drawing.Size(208, 276);
			this.m_SplitContainer.Panel1.ResumeLayout(false);
			this.m_SplitContainer.Panel2.ResumeLayout(false);
			this.m_SplitContainer.ResumeLayout(false);
			base.ResumeLayout(false);
		}
		#endregion // --- FIELDS ---

		#region --- CTOR/DTOR ---

		public RPMMeterControl()
		{
			// These are set before InitializeComponent, so the readout starts in percent, matching
			// its initial "0.0%" text and tooltip, and MaxValue starts at its DefaultValue of 100.
			m_eShowDigitalAs = EUnits.Percent;
			m_dblMaxValue = 100.0;

			// This shows value 0 and the text "0.0%" without calling Refresh.
			InitializeComponent();
		}
		#endregion // --- CTOR/DTOR ---

		#region --- PROPERTIES ---

		[Category("Values"), Description(""), DefaultValue(100.0)]
		public double MaxValue
		{
			get
			{
				return m_dblMaxValue;
			}
			set
			{
				m_dblMaxValue = value;

				// Outside design mode the display keeps its old state until Refresh is called.
				if (DesignMode)
				{
					Refresh();
				}
			}
		}

		[Category("Values"), Description("Value in RPM."), DefaultValue(0.0)]
		public double Value
		{
			get
			{
				return m_dblValue;
			}
			set
			{
				m_dblValue = value;

				if (DesignMode)
				{
					Refresh();
				}
			}
		}

		[Category("Values"), Description(""), DefaultValue(EUnits.Percent)]
		public EUnits ShowDigitalAs
		{
			get
			{
				return m_eShowDigitalAs;
			}
			set
			{
				m_eShowDigitalAs = value;

				if (DesignMode)
				{
					Refresh();
				}
			}
		}

		/// <summary>
		/// For example, a Value of 1500 RPM with a MaxValue of 3000 gives 50.0. A MaxValue of 0
		/// produces an infinity or a NaN, and the check on the next line turns that into 0.
		/// </summary>
		[Category("Values"), Description("Value in %.")]
		protected double ValuePercent
		{
			get
			{
				double dblValuePercent;

				try
				{
					dblValuePercent = Value * 100.0 / MaxValue;
					if ((Double.IsInfinity(dblValuePercent) == true) || (Double.IsNaN(dblValuePercent) == true))
						dblValuePercent = 0d;
				}
				catch (System.Exception)
				{
					dblValuePercent = 0d;
				}

				return dblValuePercent;
			}
		}

		/// <summary>
		/// For example, 1500 RPM gives 25.0 Hz.
		/// </summary>
		[Category("Values"), Description("Value in Hz.")]
		protected double ValueHz
		{
			get
			{
				double dblValueHz;

				try
				{
					dblValueHz = Value / 60.0;
					if ((Double.IsInfinity(dblValueHz) == true) || (Double.IsNaN(dblValueHz) == true))
						dblValueHz = 0d;
				}
				catch (System.Exception)
				{
					dblValueHz = 0d;
				}

				return dblValueHz;
			}
		}
		#endregion // --- PROPERTIES ---

		#region --- METHODS ---

		#region --- Override Methods ---

		#region --- IXmlSerializable ---

		public virtual System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// The reader must stand on an element whose "type" attribute equals this class's name.
		/// Otherwise the ArgumentException is raised, then caught by the outer handler and only
		/// asserted, so nothing is loaded and the caller sees no exception. Children are matched by
		/// name in any order, and missing ones keep their current values.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			try
			{
				if (reader.MoveToContent() != XmlNodeType.Element)
				{
					System.ArgumentException excArgument = new System.ArgumentException("reader");
					AssertException(excArgument, 206, "ReadXml");
					throw excArgument;
				}

				string strValue = reader.GetAttribute("type");
				if (
					(strValue != null) &&
					(strValue == GetType().Name)
					)
				{
					int nDepth = reader.Depth;
					reader.Read();


					// The loop ends after this control's end tag, which it reads past so that the
					// caller can go on with what follows, or at the end of the reader. Refresh runs
					// on either exit.
					while (true)
					{
						if (reader.MoveToContent() == XmlNodeType.Element)
						{
							if (reader.Name == "m_SplitContainer.ratioHeight")
							{
								try
								{
									// The ratio is written into a private field of SplitContainer
									// by reflection. A failure here is asserted, and reading then
									// continues with the next element.
									typeof(SplitContainer).GetField("ratioHeight", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(m_SplitContainer, Convert.ToDouble(reader.ReadElementString(), new CultureInfo("en-US")));
								}
								catch (System.Exception exc)
								{
									AssertException(exc, 239, "ReadXml");
								}
							}
							else if (reader.Name == "m_SplitContainer.ratioWidth")
							{
								try
								{
									typeof(SplitContainer).GetField("ratioWidth", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(m_SplitContainer, Convert.ToDouble(reader.ReadElementString(), new CultureInfo("en-US")));
								}
								catch (System.Exception exc)
								{
									AssertException(exc, 255, "ReadXml");
								}
							}
							else if (reader.Name == "m_dblMaxValue")
							{
								// Doubles are parsed with the en-US culture to match WriteXml. A
								// value that cannot be parsed falls to the outer catch, which
								// abandons the rest of the read and skips the Refresh.
								m_dblMaxValue = Convert.ToDouble(reader.ReadElementString(), new CultureInfo("en-US"));
							}
							else if (reader.Name == "m_dblValue")
							{
								m_dblValue = Convert.ToDouble(reader.ReadElementString(), new CultureInfo("en-US"));
							}
							else if (reader.Name == "m_eShowDigitalAs")
							{
								// The parse ignores case, and WriteXml stores the member name, so
								// the enum's numeric values do not matter here.
								m_eShowDigitalAs = (EUnits)Enum.Parse(typeof(EUnits), reader.ReadElementString(), true);
							}
							else
							{
								// Skip moves past the whole unknown element, children included,
								// and past an empty one too.
								reader.Skip();
							}
						}
						else
						{
							// The end-element check is taken before Read moves on, so that it
							// tests this control's own closing tag.
							bool bEnd = (reader.NodeType == XmlNodeType.EndElement) && (reader.Depth == nDepth);
							if (!reader.Read() || bEnd)
							{
								Refresh();
								break;
							}
						}
					}
				}
				else
				{
					System.ArgumentException excArgument = new System.ArgumentException("reader");
					AssertException(excArgument, 215, "ReadXml");
					throw excArgument;
				}
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 279, "ReadXml");
			}
		}

		/// <summary>
		/// This writes one element named after the control's Name, tagged with the class name that
		/// ReadXml checks. If a split ratio cannot be read by reflection, its element is left out,
		/// and ReadXml then keeps the current ratio.
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(Name);


				writer.WriteAttributeString("type", GetType().Name);

				try
				{
					double dblRatio = (double)typeof(SplitContainer).GetField("ratioHeight", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GetValue(m_SplitContainer);
					writer.WriteElementString("m_SplitContainer.ratioHeight", dblRatio.ToString(new CultureInfo("en-US")));
				}
				catch (System.Exception exc)
				{
					AssertException(exc, 302, "WriteXml");
				}

				try
				{
					double dblRatio = (double)typeof(SplitContainer).GetField("ratioWidth", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GetValue(m_SplitContainer);
					writer.WriteElementString("m_SplitContainer.ratioWidth", dblRatio.ToString(new CultureInfo("en-US")));
				}
				catch (System.Exception exc)
				{
					AssertException(exc, 317, "WriteXml");
				}

				writer.WriteElementString("m_dblMaxValue", m_dblMaxValue.ToString(new CultureInfo("en-US")));

				writer.WriteElementString("m_dblValue", m_dblValue.ToString(new CultureInfo("en-US")));

				writer.WriteElementString("m_eShowDigitalAs", Enum.GetName(typeof(EUnits), m_eShowDigitalAs));



				writer.WriteEndElement();
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 330, "WriteXml");
			}
		}
		#endregion // --- IXmlSerializable ---

		#region --- UserControl ---

		/// <summary>
		/// With Value 1500 and MaxValue 3000, the meter is set to 50 and the readout shows "50.0%",
		/// "1500 RPM" or "25.0 Hz". base.Refresh runs even when updating the children failed.
		/// </summary>
		public override void Refresh()
		{
			try
			{
				m_Meter.Value = (float)ValuePercent;

				switch (ShowDigitalAs)
				{
					case EUnits.Percent:
						m_Button_DigitalValue.Text = ValuePercent.ToString("0.0", new CultureInfo("en-US")) + "%";
						break;

					case EUnits.RPM:
						m_Button_DigitalValue.Text = Value.ToString("0", new CultureInfo("en-US")) + " RPM";
						break;

					case EUnits.Hz:
						m_Button_DigitalValue.Text = ValueHz.ToString("0.0", new CultureInfo("en-US")) + " Hz";
						break;

					// default(EUnits) is 0, which is none of the named members, so it lands here.
					default:
						System.Diagnostics.Debug.Assert(false, TraceLocation(336, "Refresh"));
						break;
				}
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 342, "Refresh");
			}

			base.Refresh();
		}
		#endregion // --- UserControl ---

		#endregion // --- Override Methods ---

		#region --- Event handling ---

		private void m_Timer_Tick(object sender, EventArgs e)
		{
		}

		private void m_Button_DigitalValue_Resize(object sender, EventArgs e)
		{
			try
			{
				// The font is sized in pixels at 80 % of the button height, so a 47 px button gets
				// a 37.6 px font.
				// The replaced font is disposed, as the button holds the only reference to it.
				System.Drawing.Font fontOld = m_Button_DigitalValue.Font;
				m_Button_DigitalValue.Font = new System.Drawing.Font(fontOld.FontFamily, (float)(m_Button_DigitalValue.Height * 0.8), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
				fontOld.Dispose();
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 343, "m_Button_DigitalValue_Resize");
			}
		}

		#region --- Let the underlying (containing) form do the dragging ---

		/// <summary>
		/// The press is passed to the parent window as a message carrying a code for the meter and
		/// the meter's handle. What happens next is up to the parent. With no parent window, the
		/// method asserts and stops.
		/// </summary>
		private void m_Meter_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				System.IntPtr hWndParent = GetParent(Handle);
				if (hWndParent == System.IntPtr.Zero)
				{
					System.Diagnostics.Debug.Assert(false, TraceLocation(354, "m_Meter_MouseDown"));

					return;
				}

				SendMessage(hWndParent, 0x0111, 0x00690068, m_Meter.Handle);
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 362, "m_Meter_MouseDown");
			}
		}

		private void m_SplitContainer_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				System.IntPtr hWndParent = GetParent(Handle);
				if (hWndParent == System.IntPtr.Zero)
				{
					System.Diagnostics.Debug.Assert(false, TraceLocation(373, "m_SplitContainer_MouseDown"));

					return;
				}

				SendMessage(hWndParent, 0x0111, 0x0069006B, m_SplitContainer.Handle);
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 381, "m_SplitContainer_MouseDown");
			}
		}

		/// <summary>
		/// A left click cycles the readout from Percent to RPM to Hz and back to Percent. The
		/// tooltip then names the unit that the next click will switch to. Refresh is called
		/// explicitly because the setter refreshes only in design mode. A press with any button is
		/// then forwarded to the parent, as in the other handlers.
		/// </summary>
		private void m_Button_DigitalValue_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Left)
				{
					switch (ShowDigitalAs)
					{
						case EUnits.Percent:
							ShowDigitalAs = EUnits.RPM;
							m_ToolTip.SetToolTip(m_Button_DigitalValue, "Switch to 'Hz'");
							Refresh();

							break;

						case EUnits.RPM:
							ShowDigitalAs = EUnits.Hz;
							m_ToolTip.SetToolTip(m_Button_DigitalValue, "Switch to '%'");
							Refresh();

							break;

						case EUnits.Hz:
							ShowDigitalAs = EUnits.Percent;
							m_ToolTip.SetToolTip(m_Button_DigitalValue, "Switch to 'RPM'");
							Refresh();

							break;

						default:
							System.Diagnostics.Debug.Assert(false, TraceLocation(415, "m_Button_DigitalValue_MouseDown"));
							break;
					}
				}

				System.IntPtr hWndParent = GetParent(Handle);
				if (hWndParent == System.IntPtr.Zero)
				{
					System.Diagnostics.Debug.Assert(false, TraceLocation(423, "m_Button_DigitalValue_MouseDown"));

					return;
				}


				SendMessage(hWndParent, 0x0111, 0x0069006C, m_Button_DigitalValue.Handle);
			}
			catch (System.Exception exc)
			{
				AssertException(exc, 432, "m_Button_DigitalValue_MouseDown");
			}

		}
		#endregion // --- Let the underlying (containing) form do the dragging ---

		#endregion // --- Event handling ---

		#region --- Diagnostics ---

		/// <summary>
		/// The text holds the current date and time, formatted in the current culture, then a fixed
		/// source name, the given number and the method name.
		/// </summary>
		private static string TraceLocation(int nLine, string strFunction)
		{
			DateTime dtNow = DateTime.Now;

			return "[" + dtNow.ToLongDateString() + ", " + dtNow.ToLongTimeString() + "]: "
				+ ".\\RPMMeterControl.cpp" + "(" + nLine + "), "
				+ "prirolor::ad::RPMMeter::RPMMeterControl::" + strFunction;
		}

		/// <summary>
		/// The assert fails when the exception maps to a negative HRESULT, and it shows the
		/// location, message and stack trace. Debug.Assert is compiled only into debug builds, so
		/// in release builds this does nothing.
		/// </summary>
		private static void AssertException(System.Exception exc, int nLine, string strFunction)
		{
			System.Diagnostics.Debug.Assert(
				Marshal.GetHRForException(exc) >= 0,
				TraceLocation(nLine, strFunction) + "\r\n" + "EXCEPTION: " + exc.Message + "\r\n" + exc.StackTrace);
		}

		#endregion // --- Diagnostics ---

		#region --- Native ---

		[DllImport("user32.dll")]
		private static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint uMsg, uint wParam, IntPtr lParam);

		#endregion // --- Native ---

		/// <summary>
		/// components owns the timer and the tooltip. The split container, the meter and the button
		/// are child controls, which base.Dispose disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		#endregion // --- METHODS ---
	}
	#endregion // --- CLASS RPMMeterControl ---

	/// <summary>
	/// The values start at 1, so an uninitialized EUnits (0) matches no case in Refresh or in the
	/// click handler.
	/// </summary>
	public enum EUnits
	{
		Percent = 1,
		RPM = 2,
		Hz = 3
	}
}
