/*
 * Shows a reading cycle's estimated usage, and that of one of its routes, in a modal window.
 * InitView loads both registered components and stores in state whether the route belongs to the
 * cycle. InitialLoad then converts the recorded averages into the cycle's display unit and fills
 * the labels. InitView must run first, because InitialLoad relies on the components and the state
 * flag it leaves behind.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// Shows the estimated usage of a reading cycle, and of one of its routes, in the cycle's unit of measure.
	/// </summary>
	public class UsageEstimateApplet : ChildVisualApplet
	{
		private const string m_Cycle = "ReadingCycle";
		private const string m_Route = "Route";
		private const string m_STATE_HasRoute = "HasRoute";

		protected override string PageUrl
		{
			get { return this.PagePath + "/UsageEstimate.aspx"; }
		}

		protected override Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			if (result.IsSuccess)
			{
				CompList.Add("Welririx.MeterManagement.Water.ReadingCycle", m_Cycle);
				CompList.Add("Welririx.MeterManagement.Water.Route", m_Route);
			}
			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			// Clears the route flag so a later view cannot reuse it.
			ClearStateValue(m_STATE_HasRoute);
		}

		/// <summary>Loads the cycle and, where the key names a route of that cycle, the route.</summary>
		public Result InitView(string sCycleCode, string sRouteKey)
		{
			Result result = Result.Success;
			IReadingCycle cycle = (IReadingCycle)CompList.GetByID(m_Cycle);
			IRoute route = (IRoute)CompList.GetByID(m_Route);
			cycle.Code = sCycleCode;
			result += cycle.LoadByKey();
			bool bHasRoute = false;
			if (result.IsSuccess && Converter.CastToInt(sRouteKey) > 0)
			{
				route.RouteKey = Converter.CastToInt(sRouteKey);
				Result routeResult = route.LoadByKey();
				// The route is shown only when it loads and its cycle code matches the requested
				// one. A failed route load is not added to the result, so the window still opens.
				bHasRoute = routeResult.IsSuccess && !routeResult.IsNoDataFound && route.ReadingCycle.Code == sCycleCode;
			}
			SaveStateValue(m_STATE_HasRoute, bHasRoute);
			if (result.IsSuccess)
			{
				result += OpenModalWindow(PageUrl, 400, 200, "Usage Estimate");
			}
			return result;
		}

		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			IReadingCycle cycle = (IReadingCycle)CompList.GetByID(m_Cycle);
			IRoute route = (IRoute)CompList.GetByID(m_Route);
			// A cycle with no unit falls back to cubic feet, whose factor is then read from the
			// same volume table.
			string sUnitOfMeasure = cycle.UnitOfMeasure != NullDefault.StringDefault ? cycle.UnitOfMeasure : "Cubic Feet";
			double dConversion = NullDefault.DoubleDefault;
			double dFactor = NullDefault.DoubleDefault;
			result += cycle.GetConversionFactor(ref dConversion);
			if (result.IsSuccess)
				result += cycle.GetUnitConversionFactor(sUnitOfMeasure, ref dFactor);
			if (result.IsSuccess)
			{
				result += SetControlValue("lblUnit", sUnitOfMeasure);
				// The recorded average is multiplied by cubic feet per recorded unit and divided
				// by cubic feet per display unit. For example, 100 with factors 2 and 4 gives 50.
				result += SetControlValue("lblCycleEstimate", cycle.AverageConsumption * dConversion / dFactor);
				if ((bool)GetStateValue(m_STATE_HasRoute))
					result += SetControlValue("lblRouteEstimate", route.AverageConsumption * dConversion / dFactor);
			}
			return result;
		}

		public Result OnClickClose()
		{
			return CloseModalView(false, null);
		}
	}
}
