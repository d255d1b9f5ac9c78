// Stand-in for the Internet Explorer ActiveX control (AxSHDocVw.AxWebBrowser), which needs COM and
// Windows. It renders no page: Navigate records the address and shows it as the control's text.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSHDocVw
{
	public class AxWebBrowser : System.Windows.Forms.Label, ISupportInitialize
	{
		private AxHost.State ocxState = null;
		public AxHost.State OcxState { get { return ocxState; } set { ocxState = value; } }

		private string locationURL = "";
		public string LocationURL { get { return locationURL; } }

		public void Navigate(string URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			locationURL = URL;
			Text = "Page (not rendered by this stand-in): " + URL;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
