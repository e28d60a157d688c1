using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Xml.XPath;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.MeterManagement.Water 
{
	//-------------------------------------------------------------------------
	/// <summary>
	/// Generated Page class for WaterMeterBillingCreateModifyCycle.aspx.
	/// </summary>
	//-------------------------------------------------------------------------
	public class WaterMeterBillingCreateModifyCycle : Welririx.UI.Web.Controls.Page 
	{
		protected Welririx.UI.Web.Controls.NavigationBar navBar;

		//---------------------------------------------------------------------
		/// <summary>
		/// Page Load event handler.
		/// </summary>
		//---------------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The header title is set on every load, postbacks included, because Page_Load does
			// not check IsPostBack.
			base.HeaderTitle = @"Reading Cycle";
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
			// InitializeComponent attaches the Load handler before base.OnInit runs, so Page_Load
			// is registered before the page raises Load.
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

		/// <summary>
		/// These fields must keep the ids used in the page markup. The applet finds "ebCode" by
		/// name and disables it when a cycle is modified.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebCode;
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
		protected Welririx.UI.Web.Controls.EditBox ebExpireDate;

	}
}
