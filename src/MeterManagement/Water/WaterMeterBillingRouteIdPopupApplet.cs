using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// Custom Applet for WaterMeterBillingRouteIdPopup
	/// </summary>
	public class WaterMeterBillingRouteIdPopupApplet : Welririx.Search.SearchApplet
	{
		#region ResultCodes
		/// <summary>
		/// This struct provides the custom error results related to the applet.
		/// </summary>
		public struct ResultCodesApplet
		{
			/// <summary>The component is null. Please check that required assemblies for the component are deployed properly, and/or do the appropriate diagnostics.</summary>
			static public long ComponentIsNull;
		}
		#endregion

		public WaterMeterBillingRouteIdPopupApplet() : base() {}

		/// <summary>PageUrl</summary>
		override protected string PageUrl
		{
			get
			{
				return (PagePath + "/WaterMeterBillingRouteIdPopup.ascx");
			}
		}

		/// <summary>SetDefaultValues(Initialize)</summary>
		override protected Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			// The Route component is registered under the key "Route" after the base defaults are
			// set. The search uses this component for the popup grid.
			this.CompList.Add("Welririx.MeterManagement.Water.Route", "Route");
			return result;
		}

		/// <summary>CleanUpStateSettings</summary>
		override protected void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}

		/// <summary>Initialize the search</summary>
		public Result InitView(string sRouteId)	
		{
			Result result = Result.Success;

			// A null or empty id skips filtering entirely. The search then opens with no criteria
			// and with the second flag off.
			if ((sRouteId != null) && (sRouteId.Length > 0))
			{
				DBOperativeCollection BrowseQueryCriteria = new DBOperativeCollection();
				// The route id text is passed unchanged to a Like comparison on Route.RouteId. Any
				// wildcard handling depends on the text the caller supplies.
				BrowseQueryCriteria.Add( new IDOperativeByCommonID("MeterManagement.Water", "Route.RouteId", ComparisonOperator.Like, sRouteId ) );
				
				// Results are accumulated with +=, so a failure in the base search setup is
				// reported to the caller rather than thrown.
				result += base.InitView(true, true, PageUrl, BrowseQueryCriteria);
			}
			else 
			{
				result += base.InitView(true, false, PageUrl);
			}

			return result;
		}

		/// <summary>InitialLoad</summary>
		override protected Result InitialLoad()
		{
			Result result = base.InitialLoad();
			return result;
		}
	}

}
