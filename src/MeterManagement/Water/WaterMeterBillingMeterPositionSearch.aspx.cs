/*
 * Defines a page class that holds references to its navigation, search-field, grid-column, button
 * and label controls; its only logic attaches an empty Page_Load handler to the Load event during
 * initialisation.
 */
using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// User Interface
	/// </summary>
	public class WaterMeterBillingMeterPositionSearch : Page
	{
        /// <summary>
        /// Nothing in this class assigns or reads these control fields.
        /// </summary>
        protected global::Welririx.UI.Web.Controls.NavigationBar navBar;
        protected global::Welririx.UI.Web.Controls.GroupArea GroupArea1;
        protected global::Welririx.UI.Web.Controls.DropDownItem dropDownItem1;
        protected global::Welririx.UI.Web.Controls.DropDownItem dropDownItem2;
        protected global::Welririx.UI.Web.Controls.DropDownItem dropDownItem3;
        protected global::Welririx.UI.Web.Controls.Label Label1;
        protected global::Welririx.UI.Web.Controls.GridColumn gcAddress;
        protected global::Welririx.UI.Web.Controls.GridColumn gcPosition;
        protected global::Welririx.UI.Web.Controls.GridColumn gcArea;
        protected global::Welririx.UI.Web.Controls.GridColumn gcSubDiv;
        protected global::Welririx.UI.Web.Controls.DropDownBox ddLoadStreetNo;
        protected global::Welririx.UI.Web.Controls.EditBox ebSubDivisionCode;
        protected global::Welririx.UI.Web.Controls.EditBox ebArea;
        protected global::Welririx.UI.Web.Controls.GridColumn gcAddressKey;
        protected global::Welririx.UI.Web.Controls.UserControlContainer uccAddressSearchGrid;
        protected global::Welririx.UI.Web.Controls.Button btnAppendToRoute;
        protected global::Welririx.UI.Web.Controls.Label lblSelectAll;
        protected global::Welririx.UI.Web.Controls.Label lblClearAll;
        protected global::Welririx.UI.Web.Controls.UserControlContainer AddressSearchControl;


		/// <summary>
		/// Receives the Load event through the subscription made in InitializeComponent.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{ 
        }

		override protected void OnInit(EventArgs e)
		{
			// InitializeComponent runs before base.OnInit, so the Load handler is already attached
			// when base initialisation runs.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Each call adds one more subscription, so Page_Load runs once per call made before Load
		/// fires; within this class, OnInit is its only caller.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
