using System;

namespace Welririx.MeterManagement.Water

{
	
	/// <summary>
	/// Summary description for WaterMeterBillingModifyLabels.
	/// </summary>
	public class WaterMeterBillingModifyLabels : System.Web.UI.UserControl
	{
		/// <summary>
		/// ASP.NET fills these fields from the markup controls with matching IDs. Renaming one
		/// without its markup leaves it null.
		/// </summary>
		protected Welririx.UI.Web.Controls.TextTemplate ttTransferMeterPositions;
		protected Welririx.UI.Web.Controls.Label lblTransfer;
		protected Welririx.UI.Web.Controls.TextTemplate ttModifySeqNum;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		override protected void OnInit(EventArgs e)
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
	}
}
