using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Property;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Text;


namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// Defines the choices for a route address that already belongs to another route
	/// </summary>
	public enum WaterMeterBillingRouteAddressTask 
	{
		/// <summary>
		/// Values start at 1. The chosen member is returned to the opener as the first element of
		/// the CloseModalView argument array, so renumbering changes what callers compare against.
		/// </summary>
		None = 1,
		Transfer		= 2,
		Skip			= 3,
		Stop			= 4,
		Add				= 5
	}

	/// <summary>
	/// Defines the task that can be performed on the Route Screen
	/// </summary>
	public enum WaterMeterBillingRouteTask 
	{
		/// <summary>
		/// create
		/// </summary>
		Create = 1,
		/// <summary>
		/// modify or edit
		/// </summary>
		Modify = 2
	}

	/// <summary>
	/// This enum define the billing cycle functionalities that can be performed on the billing cycle page.
	/// </summary>
	public enum WaterMeterBillingCycleTask
	{
		/// <summary>
		/// Create
		/// </summary>
		Create = 1,
		/// <summary>
		/// Modify or edit
		/// </summary>
		Modify = 2
	};
	
	/// <summary>
	/// Child applet to hold the TransferRouteAddress page
	/// </summary>
	public class WaterMeterBillingTransferRouteAddressApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region State Values
		/// <summary>
		/// Every state key added here must also be cleared in CleanUpStateSettings, or values leak
		/// into the next use of the applet.
		/// </summary>
		private static readonly string m_STATE_ExistRouteAddrKey= "ExistRouteAddrKey";
		private static readonly string m_STATE_RouteKey			= "RouteKey";
		#endregion
		
		#region ResultCodes
		/// <summary>
		/// This struct provides the custom error results related to the applet.
		/// </summary>
		public struct ResultCodesApplet
		{
			/// <summary>The component in CompList is null. Please check that required asseblies for the component are deployed properly, and/or do the appropriate diagnostics.</summary>
			static public long ComponentIsNullFromCompList = 0;

			/// <summary>There was a problem while loading the current row of data. Please see the attached component result for more information.</summary>
			static public long LoadError = 1;

			/// <summary>No objects from the component.</summary>
			static public long ObjectIsNull = 2;
			
			/// <summary>RouteAddresses or Address or Route component is null in SetLabels.</summary>
			static public long ComponentIsNull = 3;
		}
		#endregion

		public WaterMeterBillingTransferRouteAddressApplet() : base() {}

		/// <summary>PageUrl</summary>
		override protected string PageUrl
		{
			get
			{
				return (PagePath + "/WaterMeterBillingTransferRouteAddress.aspx");
			}
		}

		/// <summary>SetDefaultValues(Initialize)</summary>
		override protected Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			
			return result;
		}

		/// <summary>CleanUpStateSettings</summary>
		override protected void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			
			this.ClearStateValue(m_STATE_ExistRouteAddrKey);
			this.ClearStateValue(m_STATE_RouteKey);
		}

		/// <summary>Stores the existing route address key and the destination route key, then opens the modal window</summary>
		public Result InitView(int iExistRouteAddrKey, int iRouteKey)	
		{
			Result result = Result.Success;
			
			// Both keys are saved before the window opens because SetLabels reads them back during
			// the popup's InitialLoad.
			this.SaveStateValue(m_STATE_ExistRouteAddrKey, iExistRouteAddrKey);
			this.SaveStateValue(m_STATE_RouteKey, iRouteKey);
						
			// This opens a fixed 475 by 386 window with its caption. The modal result later comes
			// back through CloseModalView.
			result += base.OpenModalWindow(PageUrl, 475, 386,
				"Problem Inserting Meter Position");

			return result;
		}

		/// <summary>InitialLoad</summary>
		override protected Result InitialLoad()
		{
			Result result = base.InitialLoad();
			
			// Any failure in SetLabels is merged into the load result, and the labels keep their
			// markup text.
			result += SetLabels();
			
			return result;
		}
		
		/// <summary>
		/// Handle the click event of the transfer button.
		/// </summary>
		/// <returns>returns the Result object</returns>
		public Result OnClickTransfer()
		{
			Result result = Result.Success;

			result += this.CloseModalView(true, new object[] {WaterMeterBillingRouteAddressTask.Transfer});
			
			return result;
		}

		/// <summary>
		/// Handle the click event of the skip button.
		/// </summary>
		/// <returns>returns the Result object</returns>
		public Result OnClickSkip()
		{
			Result result = Result.Success;

			result += this.CloseModalView(true, new object[] {WaterMeterBillingRouteAddressTask.Skip});
			
			return result;
		}

		/// <summary>
		/// Handle the click event of the stop button.
		/// </summary>
		/// <returns>returns the Result object</returns>
		public Result OnClickStop()
		{
			Result result = Result.Success;
			result += this.CloseModalView(true, new object[] {WaterMeterBillingRouteAddressTask.Stop});
			return result;
		}
		
		/// <summary>
		/// Handle the close event for transfer meter position popup
		/// </summary>
		/// <returns>returns the Result object</returns>
		public Result OnCloseTransferMeterPosition()
		{
			Result result = Result.Success;
			// Closing this popup is handled exactly like the Skip button, so the opener sees Skip.
			result += this.CloseModalView(true, new object[] {WaterMeterBillingRouteAddressTask.Skip});
			return result;			
		}

		/// <summary>
		/// Set label to display existing meter position & the destinamtion route
		/// </summary>
		private Result SetLabels()
		{
			Result result = Result.Success;
			
			// These defaults of zero and empty are used only if every earlier step succeeds. A
			// failed load stops the later steps through the IsSuccess checks.
			int iAddrKey = 0, iPosition = 0, iRouteKey = 0;
			
			string sFullAddress = string.Empty, sExistRouteId = string.Empty, sNewRouteId = string.Empty, sReadingCycleId = string.Empty;
			
			// This direct cast assumes the page defines labels with these exact IDs.
			Welririx.UI.Web.Controls.Label lblMeterExists		= (Welririx.UI.Web.Controls.Label)this.FindControl("lblMeterExists");
			Welririx.UI.Web.Controls.Label lblTransferMeter	= (Welririx.UI.Web.Controls.Label)this.FindControl("lblTransferMeter");
			
			IRouteAddresses compExistRouteAddress     = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses");
			if (compExistRouteAddress != null)
			{
				// This is the route address that is already assigned, taken from state saved in
				// InitView.
				compExistRouteAddress.RouteAddressesKey = Converter.CastToInt(this.GetStateValue(m_STATE_ExistRouteAddrKey));
				result += compExistRouteAddress.LoadByKey();
			}
			else 
			{
				result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "RouteAddress component is null in SetLabels");
			}
			
			// Because result accumulates, each block runs only when every earlier step succeeded.
			// Once a step fails, no later lookup is attempted.
			if (result.IsSuccess)
			{
				iAddrKey   = compExistRouteAddress.Address.AddressKey;
				iPosition  = compExistRouteAddress.Position;
				// iRouteKey is the route that currently holds the address, not the destination
				// route stored in m_STATE_RouteKey.
				iRouteKey  = compExistRouteAddress.Route.RouteKey;
			}
			
			if (result.IsSuccess)
			{
				Welririx.Property.IAddress compExistAddress = (Welririx.Property.IAddress)NewComponent("Welririx.Property.Address");
				if (compExistAddress != null)
				{
					compExistAddress.AddressKey = iAddrKey;
					result += compExistAddress.LoadByKey();
				}
				else 
				{
					result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Address component is null in SetLabels");
				}
	
				if (result.IsSuccess)
				{
					result += compExistAddress.AsString(ref sFullAddress);
				}
			}
			
			if (result.IsSuccess)
			{
				// One Route component is loaded twice: first with the existing route, then with
				// the destination route.
				IRoute compRoute = (IRoute)NewComponent("Welririx.MeterManagement.Water.Route");
				if (compRoute != null)
				{
					compRoute.RouteKey = iRouteKey;
					result += compRoute.LoadByKey();
		
					if (result.IsSuccess)
					{
						sExistRouteId         = compRoute.RouteId;
						sReadingCycleId  = compRoute.ReadingCycle.Code;
					}
					
		
					// The component is cleared before it is reused, so the destination load starts
					// without the existing route's values. The first load's result still stays in
					// result.
					result += compRoute.Clear();
					
					compRoute.RouteKey = Converter.CastToInt(this.GetStateValue(m_STATE_RouteKey));
					result += compRoute.LoadByKey();
					
					if (result.IsSuccess)
					{
						sNewRouteId = compRoute.RouteId;
					}
				}
				else 
				{
					result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Route component is null in SetLabels");
				}
			}
			
			// Labels are written only when all four loads succeeded. Otherwise, both keep their
			// markup text.
			if (result.IsSuccess)
			{
				StringBuilder sbExistMsg = new StringBuilder();
				
				sbExistMsg.Append("Meter position ");
				sbExistMsg.Append(iPosition.ToString());
				sbExistMsg.Append(" at " );
				// Each loaded value is HTML-encoded because the label renders its text as HTML.
				// Only the fixed font and bold tags stay raw. For position 3 on route R-10, this
				// produces "Meter position 3 at … is currently a member of R-10 …".
				sbExistMsg.Append("<font color=\"red\"><b>" + System.Web.HttpUtility.HtmlEncode(sFullAddress) + "</b></font>" );
				sbExistMsg.Append(" is currently a member of " );
				sbExistMsg.Append(System.Web.HttpUtility.HtmlEncode(sExistRouteId));
				sbExistMsg.Append(" associated to " );
				sbExistMsg.Append(System.Web.HttpUtility.HtmlEncode(sReadingCycleId));
				sbExistMsg.Append(" billing cycle.");
				lblMeterExists.Text = sbExistMsg.ToString();
				
				StringBuilder sbTransferMsg = new StringBuilder();
				
				sbTransferMsg.Append("Transfer this meter position from ");
				sbTransferMsg.Append( System.Web.HttpUtility.HtmlEncode(sExistRouteId) + " to " + System.Web.HttpUtility.HtmlEncode(sNewRouteId) + ".");
				lblTransferMeter.Text = sbTransferMsg.ToString();
			}
			
			return result;
		}
	}

}
