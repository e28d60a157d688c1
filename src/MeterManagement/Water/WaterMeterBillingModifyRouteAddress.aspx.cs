using System;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water

{
	
	/// <summary>
	/// Summary description for WaterMeterBillingModifyRouteAddress.
	/// </summary>
	public class WaterMeterBillingModifyRouteAddress : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// Each field is assigned by ASP.NET from the markup control with the same ID. A field
		/// whose name has no match stays null.
		/// </summary>
		protected Welririx.UI.Web.Controls.NavigationBar navBar;
		protected Welririx.UI.Web.Controls.EditBox ebSequenceNumber;
		protected Welririx.UI.Web.Controls.EditBox ebFieldCode;
		protected Welririx.UI.Web.Controls.CheckBox chkManualReviewFlag;
		protected Welririx.UI.Web.Controls.TextTemplate ttCommentsLink;
		protected Welririx.UI.Web.Controls.UserControlContainer uccComments;
		protected Welririx.UI.Web.Controls.Label lblComments;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first, so Page_Load is attached before base.OnInit raises
			// Init.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
