using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using prirolor.ad.RPMMeter;


namespace RPMMeterExample
{
	/// <summary>
	/// Plays the host form's part: holds one RPMMeterControl and sets it going.
	/// Arguments: MaxValue and Value in RPM, then an optional settings file that is read at the
	/// start, where it exists, and written when the form closes.
	/// </summary>
	public class ExampleForm : Form
	{
		private RPMMeterControl m_RPMMeterControl;

		private string m_strSettingsFile;

		public ExampleForm(string[] args)
		{
			m_RPMMeterControl = new RPMMeterControl();
			m_RPMMeterControl.Name = "m_RPMMeterControl";
			m_RPMMeterControl.Dock = DockStyle.Fill;
			ClientSize = m_RPMMeterControl.Size;
			Controls.Add(m_RPMMeterControl);
			Text = "RPMMeter";

			if (args.Length >= 2)
			{
				m_RPMMeterControl.MaxValue = Double.Parse(args[0], CultureInfo.InvariantCulture);
				m_RPMMeterControl.Value = Double.Parse(args[1], CultureInfo.InvariantCulture);
			}
			m_RPMMeterControl.Refresh();

			if (args.Length >= 3)
			{
				m_strSettingsFile = args[2];
				if (File.Exists(m_strSettingsFile))
				{
					using (XmlReader reader = XmlReader.Create(m_strSettingsFile))
					{
						m_RPMMeterControl.ReadXml(reader);
					}
				}
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (m_strSettingsFile != null)
			{
				using (XmlWriter writer = XmlWriter.Create(m_strSettingsFile, new XmlWriterSettings { Indent = true }))
				{
					m_RPMMeterControl.WriteXml(writer);
				}
			}

			base.OnFormClosed(e);
		}

		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new ExampleForm(args));
		}
	}
}
