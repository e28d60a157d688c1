namespace Welririx.MeterManagement.Water
{
	// Custom UserControl
	public class WaterMeterBillingRouteIdPopup : System.Web.UI.UserControl
	{
		/// <summary>
		/// These fields are bound by ID to controls in WaterMeterBillingRouteIdPopup.ascx. Field
		/// names and markup IDs must change together.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebCycle;
		protected Welririx.UI.Web.Controls.EditBox ebNextScheduledDate;
		protected Welririx.UI.Web.Controls.EditBox ebLastCompleted;
		
		/// <summary>
		/// The grid columns are declared here so code can reach them. The search applet fills the
		/// grid with Route rows.
		/// </summary>
		protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
		protected Welririx.UI.Web.Controls.GridColumn gcRouteId;
		protected Welririx.UI.Web.Controls.GridColumn gcDescription;
		protected Welririx.UI.Web.Controls.GridColumn gcCycle;
		protected Welririx.UI.Web.Controls.GridColumn gcLastCompleted;
		protected Welririx.UI.Web.Controls.GridColumn gcNextScheduled;
		protected Welririx.UI.Web.Controls.GridColumn gcRouteKey;
		protected Welririx.UI.Web.Controls.Grid gridRoute;
		
		protected Welririx.UI.Web.Controls.EditBox ebRouteId;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

		#region Web Form Designer generated code
		/// <summary>
		/// The handler wiring must happen before base.OnInit, or Page_Load would miss the Load
		/// event.
		/// </summary>
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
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
		#endregion
	}
}
