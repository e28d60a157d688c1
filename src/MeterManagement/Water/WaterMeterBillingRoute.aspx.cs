/*
 * Code-behind for a water meter route page. It declares the page's controls: edit boxes for route
 * fields such as identifier, cycle, interval and next scheduled date, grid columns for the route's
 * meter positions, and containers for the route grid and labels. Its only logic gives the page its
 * header title on load.
 */
using System;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water

{

	/// <summary>
	/// Summary description for WaterMeterBillingRoute.
	/// </summary>
	public class WaterMeterBillingRoute : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox ebNextScheduledDate;
		protected Welririx.UI.Web.Controls.EditBox ebRouteTime;
		protected Welririx.UI.Web.Controls.EditBox ebInterval;
		protected Welririx.UI.Web.Controls.EditBox ebCycle;
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebRouteId;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.DropDownBox ddUnit;
		protected Welririx.UI.Web.Controls.GroupArea gaRouteFields;
		protected Welririx.UI.Web.Controls.EditBox ebLastCompleted;
		/// <summary>
		/// These grid column fields are only declared; this class neither reads nor sets them.
		/// </summary>
		protected Welririx.UI.Web.Controls.GridColumn colRouteAddressesKey;
		protected Welririx.UI.Web.Controls.GridColumn colIndexNum;
		protected Welririx.UI.Web.Controls.GridColumn colAddress;
		protected Welririx.UI.Web.Controls.GridColumn colPosition;
		protected Welririx.UI.Web.Controls.GridColumn colFieldCode;
		protected Welririx.UI.Web.Controls.GridColumn colComments;
		protected Welririx.UI.Web.Controls.GridColumn colSeqNumber;
		protected Welririx.UI.Web.Controls.GridColumn colMeter;
		protected Welririx.UI.Web.Controls.GridColumn colRegister;
		protected Welririx.UI.Web.Controls.CheckBox cbIsOutForActivity;
    protected Welririx.UI.Web.Controls.UserControlContainer uccRouteGrid;
		protected Welririx.UI.Web.Controls.Label lblModify;
		protected Welririx.UI.Web.Controls.UserControlContainer uccShowHideLabels;
		protected Welririx.UI.Web.Controls.NavigationBar navBar;

		/// <summary>
		/// This runs on every request, postbacks included, because the title is set without an
		/// IsPostBack check.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			base.HeaderTitle = "Water Meter Route";
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so that Page_Load is attached before the Load event
			// is raised.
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
