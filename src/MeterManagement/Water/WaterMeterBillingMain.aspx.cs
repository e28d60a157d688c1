using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.MeterManagement.Water 
{
	//-------------------------------------------------------------------------
	/// <summary>
	/// Generated Page class for WaterMeterBillingMain.aspx.
	/// </summary>
	//-------------------------------------------------------------------------
	public class WaterMeterBillingMain : Welririx.UI.Web.Controls.Page 
	{
		 
		/// <summary>
		/// These field names must match the control ids in the page markup. The applet addresses
		/// the tree as "trCycle" and swaps the route panels into "uccRoute".
		/// </summary>
		protected Welririx.UI.Web.Controls.Splitter spWaterMeterRoute;
		protected Welririx.UI.Web.Controls.GroupBox gbCycle;
		protected Welririx.UI.Web.Controls.GroupBox gbRoute;
		protected Welririx.UI.Web.Controls.Tree trCycle;
		protected Welririx.UI.Web.Controls.UserControlContainer uccRoute;
		protected Welririx.UI.Web.Controls.MenuCommand menuCommand1;
		protected Welririx.UI.Web.Controls.NavigationBar navBar;

		//---------------------------------------------------------------------
		/// <summary>
		/// Page Load event handler.
		/// </summary>
		//---------------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Overridden OnInit. Please, wire all event raising controls here. Example:
		/// this.MyButton.Click += new System.EventHandler(this.MyButton_Click);.
		/// Please, avoid manually generated web form code.
		/// </summary>
		//---------------------------------------------------------------------
		protected override void OnInit(System.EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the page raises Load.
			base.OnInit(e);
		}

		/// <summary>
		/// Method needed for Designer support. Modify method contents using
		/// the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//Designer wire-up of generated event handlers...
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
