/*
 * Exercises RPMMeterControl through its public properties, its XML settings methods and simulated
 * presses, checking the results on its inner Meter, its readout button and its tooltip, all found
 * by control name. Each test gets a fresh form and control from the constructor. The constructor
 * also routes trace failures into a FailureListener, so failures the control catches can be
 * counted without stopping the run. Presses go through the protected OnMouseDown by reflection,
 * and the needle is checked by rendering the Meter to a bitmap and sampling pixels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using BK.Platform.Presentation.RpmMeter;
using Xunit;


namespace prirolor.ad.RPMMeter.Tests
{
	/// <summary>
	/// Each test holds an RPMMeterControl in a shown form, as a host program does.
	/// </summary>
	public class RPMMeterControlTests : IDisposable
	{
		private readonly Form m_Form = new Form();

		private readonly RPMMeterControl m_Control = new RPMMeterControl { Name = "m_RPMMeter", Dock = DockStyle.Fill };

		private readonly FailureListener m_Failures = new FailureListener();

		public RPMMeterControlTests()
		{
			// The control reports caught failures through Debug.Assert; they are recorded here.
			Trace.Listeners.Clear();
			// Clearing the listeners first removes the default one, so assertion failures reach
			// only m_Failures.
			Trace.Listeners.Add(m_Failures);
			m_Form.Controls.Add(m_Control);
			// Showing the form creates the window handles and lays out the docked control, so
			// sizes, painting and DrawToBitmap behave as in a host program.
			m_Form.Show();
		}

		public void Dispose()
		{
			// Disposing the form also disposes the controls added to it, including the extra one
			// in SettingsAreWrittenAndReadBack.
			m_Form.Dispose();
		}

		private static T Part<T>(Control control, string strName) where T : Control
		{
			// Searches all nested controls by Name and takes the first match; a missing name
			// throws because the result array is empty.
			return (T)control.Controls.Find(strName, true)[0];
		}

		private Button Readout
		{
			get { return Part<Button>(m_Control, "m_Button_DigitalValue"); }
		}

		private static void Press(Control control, MouseButtons button)
		{
			// Raises MouseDown as a single click at (2, 2) without real input, which needs
			// reflection because OnMouseDown is protected.
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new MouseEventArgs(button, 1, 2, 2, 0) });
		}

		/// <summary>
		/// Whether the red needle crosses the point halfway out from the centre at fDegrees
		/// clockwise from straight up.
		/// </summary>
		private static bool NeedleAt(Meter meter, double dblDegrees)
		{
			using (Bitmap bitmap = new Bitmap(meter.Width, meter.Height))
			{
				meter.DrawToBitmap(bitmap, new Rectangle(0, 0, meter.Width, meter.Height));
				double dblRadians = dblDegrees * Math.PI / 180.0;
				// A quarter of the shorter side is half the Meter's radius, and the centre matches
				// the one Meter.OnPaint uses, so the sample point lies on the needle's path at
				// that angle.
				double dblDistance = (Math.Min(meter.Width, meter.Height) - 1) / 4.0;
				int x = (int)Math.Round(meter.Width / 2.0 + Math.Sin(dblRadians) * dblDistance);
				int y = (int)Math.Round(meter.Height / 2.0 - Math.Cos(dblRadians) * dblDistance);
				// The 3 by 3 block allows for rounding and antialiasing of a thin line; any
				// strongly red pixel counts as a hit.
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						Color color = bitmap.GetPixel(x + dx, y + dy);
						if (color.R > 150 && color.G < 100 && color.B < 100)
							return true;
					}
				}
				return false;
			}
		}

		[Fact]
		public void MeterShowsValueAsPercentOfMaxValue()
		{
			Meter meter = Part<Meter>(m_Control, "m_Meter");
			m_Control.MaxValue = 3000;
			m_Control.Value = 1500;
			m_Control.Refresh();
			// The Meter works in percent: 1500 of 3000 is 50.
			Assert.Equal(50f, meter.Value);
			// On the 0..110 scale that the comment below gives, 50 is a fraction 0.4545 of the
			// sweep, 122.73 of 270 degrees past the start at -122.73, so the needle lands on 0
			// degrees.
			Assert.True(NeedleAt(meter, 0));
			Assert.False(NeedleAt(meter, -122.73));

			// The scale starts at 12.27 - 270 / 2 degrees and ends 270 degrees later; 200 % is held at 110.
			m_Control.Value = 0;
			m_Control.Refresh();
			Assert.True(NeedleAt(meter, -122.73));
			m_Control.Value = 6000;
			m_Control.Refresh();
			// 6000 is 200%, which is held at 110, the end of the sweep at -122.73 + 270 = 147.27
			// degrees.
			Assert.True(NeedleAt(meter, 147.27));
		}

		[Fact]
		public void ReadoutIsWrittenInEnglishWhateverTheCulture()
		{
			// Under de-DE the default formatting writes a comma, so the expected period shows that
			// the readout uses a fixed culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			// A MaxValue that is never set is its DefaultValue, 100.
			m_Control.Value = 50;
			m_Control.Refresh();
			Assert.Equal("50.0%", Readout.Text);

			m_Control.MaxValue = 3000;
			m_Control.Value = 1500;
			m_Control.Refresh();
			Assert.Equal("50.0%", Readout.Text);

			m_Control.MaxValue = 0;
			m_Control.Refresh();
			// A MaxValue of 0 must give 0.0% rather than a division result.
			Assert.Equal("0.0%", Readout.Text);
		}

		[Fact]
		public void LeftPressOnReadoutCyclesTheUnit()
		{
			// The tooltip is a private field, so it is read by reflection to check the text shown
			// on the readout.
			ToolTip toolTip = (ToolTip)typeof(RPMMeterControl).GetField("m_ToolTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Control);
			m_Control.MaxValue = 3000;
			m_Control.Value = 1500;
			Press(Readout, MouseButtons.Right);
			Assert.Equal(EUnits.Percent, m_Control.ShowDigitalAs);
			Assert.Equal("0.0%", Readout.Text);

			// Each left press moves to the next unit, RPM, then Hz, then back to percent, and the
			// tooltip names the unit that follows. 1500 RPM is 1500 / 60 = 25 Hz, and 50% of 3000.
			foreach (string[] astrStep in new[] { new[] { "1500 RPM", "Switch to 'Hz'" }, new[] { "25.0 Hz", "Switch to '%'" }, new[] { "50.0%", "Switch to 'RPM'" } })
			{
				Press(Readout, MouseButtons.Left);
				Assert.Equal(astrStep[0], Readout.Text);
				Assert.Equal(astrStep[1], toolTip.GetToolTip(Readout));
			}
		}

		[Fact]
		public void SettingsAreWrittenAndReadBack()
		{
			m_Control.MaxValue = 3000;
			m_Control.Value = 1500;
			m_Control.ShowDigitalAs = EUnits.Hz;
			StringBuilder sbXml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sbXml))
			{
				m_Control.WriteXml(writer);
			}
			XmlDocument document = new XmlDocument();
			document.LoadXml(sbXml.ToString());
			// The root element takes the control's Name and carries a type attribute, which
			// ReadXml checks in the refusal test below.
			Assert.Equal("m_RPMMeter", document.DocumentElement.Name);
			Assert.Equal("RPMMeterControl", document.DocumentElement.GetAttribute("type"));

			// An unknown element is skipped with its children, and an empty one too.
			XmlElement unknown = document.CreateElement("unknown");
			// Had the reader descended into the unknown element, this 1 could have replaced Value;
			// the later assert on 1500 shows that it was skipped.
			unknown.InnerXml = "<m_dblValue>1</m_dblValue>";
			document.DocumentElement.PrependChild(unknown);
			document.DocumentElement.PrependChild(document.CreateElement("empty"));

			// Inside a larger document, the reader is left on what follows the control's element.
			RPMMeterControl restored = new RPMMeterControl();
			// Adding the control to the shown form gives it handles, so its readout can be read
			// after loading.
			m_Form.Controls.Add(restored);
			XmlReader reader = XmlReader.Create(new StringReader("<host>" + document.DocumentElement.OuterXml + "<next/></host>"));
			reader.ReadStartElement("host");
			// The reader sits on the control's element, and ReadXml must consume it whole, end tag
			// included.
			restored.ReadXml(reader);
			Assert.Equal("next", reader.Name);
			Assert.Equal(3000, restored.MaxValue);
			Assert.Equal(1500, restored.Value);
			Assert.Equal(EUnits.Hz, restored.ShowDigitalAs);
			// The restored unit and values reach the readout without any Refresh call.
			Assert.Equal("25.0 Hz", Part<Button>(restored, "m_Button_DigitalValue").Text);
		}

		[Fact]
		public void ReadXmlRefusesOtherTypesAndReadersWithoutElement()
		{
			m_Control.MaxValue = 3000;
			// The type attribute differs, so the MaxValue of 1 inside must not be applied.
			m_Control.ReadXml(XmlReader.Create(new StringReader("<m_RPMMeter type=\"Other\"><m_dblMaxValue>1</m_dblMaxValue></m_RPMMeter>")));
			// A fragment holding only a comment and text gives ReadXml no element to start on.
			m_Control.ReadXml(XmlReader.Create(new StringReader("<!-- none --> text"), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }));
			Assert.Equal(3000, m_Control.MaxValue);
		}

		[Fact]
		public void PressesAreHandedToTheParentWindow()
		{
			// Under Mono there is no user32 GetParent: each forwarding call fails and the control's catch takes it.
			Press(Part<Meter>(m_Control, "m_Meter"), MouseButtons.Left);
			Press(Part<SplitContainer>(m_Control, "m_SplitContainer"), MouseButtons.Left);
			Press(Readout, MouseButtons.Right);
			// Messages arrive in press order, so index i matches the handler named at index i.
			Assert.Equal(3, m_Failures.Messages.Count);
			string[] astrHandlers = { "m_Meter_MouseDown", "m_SplitContainer_MouseDown", "m_Button_DigitalValue_MouseDown" };
			for (int i = 0; i < 3; i++)
			{
				Assert.Contains(astrHandlers[i], m_Failures.Messages[i]);
				Assert.Contains("GetParent", m_Failures.Messages[i]);
			}
		}

		[Fact]
		public void ReadoutFontFollowsItsHeight()
		{
			m_Form.ClientSize = new Size(300, 500);
			// After the resize lays the control out again, the readout font is in pixels at 80% of
			// the button's height, checked to three decimal places.
			Assert.Equal(GraphicsUnit.Pixel, Readout.Font.Unit);
			Assert.Equal(Readout.Height * 0.8, Readout.Font.Size, 3);
		}

		[Fact]
		public void DesignerRedrawsAtOnce()
		{
			// A site whose DesignMode is true puts the control in design mode; the readout then
			// updates as each property is set, with no Refresh call.
			m_Control.Site = new DesignSite();
			m_Control.MaxValue = 3000;
			m_Control.Value = 1500;
			Assert.Equal("50.0%", Readout.Text);
			m_Control.ShowDigitalAs = EUnits.RPM;
			Assert.Equal("1500 RPM", Readout.Text);
		}

		/// <summary>
		/// Only DesignMode matters here; the other members return null or hold nothing.
		/// </summary>
		private sealed class DesignSite : ISite
		{
			public IComponent Component { get { return null; } }

			public IContainer Container { get { return null; } }

			public bool DesignMode { get { return true; } }

			public string Name { get; set; }

			public object GetService(Type serviceType)
			{
				return null;
			}
		}

		private sealed class FailureListener : TraceListener
		{
			public readonly List<string> Messages = new List<string>();

			/// <summary>
			/// Only Fail records anything; Write and WriteLine discard ordinary trace output, so
			/// Messages holds just the failure messages.
			/// </summary>
			public override void Fail(string strMessage, string strDetail)
			{
				Messages.Add(strMessage);
			}

			public override void Write(string strMessage)
			{
			}

			public override void WriteLine(string strMessage)
			{
			}
		}
	}
}
