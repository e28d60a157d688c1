/*
 * Exercises the routes list, the route node, and route creation and modification from the main
 * tree and from the Billing Route screen. It also covers duplicate route ids, the export-scheduled
 * confirmation, access checks and the consumption averages. The constructor seeds two cycles,
 * three routes, two addresses and a metered position, then opens the main applet, so every test
 * begins on the main window. Helpers read controls of the active window, and WithAccess limits the
 * access environment variable to one block of actions.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Tests
{
	/// <summary>Jobs 2, 3, 6, 7 and 8: routes list, route information, create a route, modify a route (main screen and Route screen).</summary>
	public class RouteTests : HostTest
	{
		private const string Duplicate = "A route with this Route ID already exists.";

		/// <summary>C1 in gallons with R2 (key 1, scheduled, two meter positions) and R1 (key 2); C2 without a unit with R3 (key 3).</summary>
		public RouteTests()
		{
			// Runs after the base constructor's truncation, so keys restart at 1: route key 1 is
			// R2, key 2 is R1 and key 3 is R3 on C2.
			Sql("INSERT INTO metermanagement_water.readingcycle(code, unitofmeasure, avgconsumption) VALUES ('C1', 'Gallons', 100), ('C2', NULL, 40)");
			Sql("INSERT INTO metermanagement_water.route(routeid, description, cyclecode, interval, timeunit, routetime, nextscheddate, avgconsumption, scheduled) VALUES "
				+ "('R2', 'Second', 'C1', 1, 'M', '08:00', '2024-05-01', 50, true), ('R1', 'First', 'C1', 2, 'W', '09:00', '2024-06-01', 20, false), ('R3', 'Third', 'C2', 1, 'M', NULL, NULL, 2, false)");
			Sql("INSERT INTO property.address(hsno, stname, sttype) VALUES ('12', 'Main', 'St'), ('7', 'Oak', 'Ave')");
			// Component keys 1 to 3 are M100, LR1 and HR1. The meter row points its low and high
			// registers at keys 2 and 3, which the grid shows as LR1 and HR1.
			Sql("INSERT INTO assetmanagement.comp(unitid) VALUES ('M100'), ('LR1'), ('HR1')");
			Sql("INSERT INTO assetmanagement_water.compwmtr(compkey, unitid, addrkey, position, lowreg, highreg) VALUES (1, 'M100', 1, 1, 2, 3)");
			// Only address 1 has a meter, so address 2's meter and register cells are empty.
			Sql("INSERT INTO metermanagement_water.rtaddr(routekey, addrkey, position, indexno, seqno, fieldcode) VALUES (1, 1, 1, 1, 10, 'F1'), (1, 2, 1, 2, 20, NULL)");
			Run("open WaterMeterBillingMainApplet");
		}

		[Fact]
		public void Job2_RootNodeListsAllRoutesByRouteIdAndDeletesTheOnesRemovedFromTheGrid()
		{
			Run("expand Cycle_C1", "node Root");
			// Listed by route id, not by key.
			Assert.Equal(new[] { "R1", "R2", "R3" }, Column("grWaterMeterRoutes", "gcRouteId"));

			// Row arguments are route keys: 1 is R2 and 3 is R3.
			Run("delete grWaterMeterRoutes 1 3", "expand Cycle_C1");

			Assert.Equal("R1", Scalar("SELECT string_agg(routeid, ',') FROM metermanagement_water.route"));
			// R2's two positions go with it, leaving no position rows. COUNT comes back as a long.
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM metermanagement_water.rtaddr"));
			Assert.Equal(new[] { "R1" }, Column("grWaterMeterRoutes", "gcRouteId"));
			Assert.Equal(new[] { "R1" }, Tree.Find("Cycle_C1").Children.Select(n => n.Text));
			// Deleting R3 leaves C2 without routes.
			Assert.False(Tree.Find("Cycle_C2").MightHaveChildren);
		}

		[Fact]
		public void Job3_RouteNodeShowsItsFieldsScheduledFlagAveragesInTheCycleUnitAndMeterPositions()
		{
			Run("expand Cycle_C1", "node Route_1");

			// The date is shown with a time of 00:00.
			Assert.Equal(new[] { "R2", "Second", "C1", "1", "08:00", "2024-05-01 00:00" }, new[] { "ebRouteId", "ebDescription", "ebCycle", "ebInterval", "ebRouteTime", "ebNextScheduledDate" }.Select(Text));
			Assert.Equal("M", ((DropDownBox)Control("ddUnit")).SelectedValue);
			Assert.True(Checked("cbIsScheduled"));
			// C1 stores 100 and R2 stores 50. Both are shown in the cycle's Gallons, scaled by the
			// same 7.4805 and rounded to two places, so 374.025 shows as 374.03.
			Assert.Equal(new[] { "748.05", "Gallons", "374.03", "Gallons" }, new[] { "cycleAverage", "UOMCycleAverage", "routeAverage", "routeAverageUOM" }.Select(Text));
			Assert.Equal(new[] { "12 Main St", "7 Oak Ave" }, Column("gridMeterPositions", "colAddress"));
			Assert.Equal(new[] { "M100", "" }, Column("gridMeterPositions", "colMeter"));
			Assert.Equal(new[] { "LR1", "" }, Column("gridMeterPositions", "colLowRegister"));
			Assert.Equal(new[] { "HR1", "" }, Column("gridMeterPositions", "colHighRegister"));
			Assert.NotNull(Control("ttModifySeqNum"));
		}

		[Fact]
		public void Job6_CreateReadingRouteSavesTheRouteOnTheCycleAndTheTreeShowsItAfterClose()
		{
			// The route is created from C2's context menu.
			Run("menu Cycle_C2 Create a Reading Route", "set ebRouteId R9", "set ebDescription Ninth", "set ebInterval 3", "set ddUnit W",
				"set ebRouteTime 07:30", "set ebNextScheduledDate 2024-07-01", "click nbSave");

			Assert.Equal("C2|Ninth|3|W|07:30|2024-07-01", Scalar("SELECT concat_ws('|', cyclecode, description, interval, timeunit, routetime, nextscheddate::date) FROM metermanagement_water.route WHERE routeid = 'R9'"));
			// Save turns off after a successful save until something changes.
			Assert.False(Enabled("nbSave"));

			Run("click nbClose", "expand Cycle_C2");

			Assert.Single(WebHost.Windows);
			// The new route appears under C2 only after the window closes and the cycle is
			// expanded again.
			Assert.Equal(new[] { "R3", "R9" }, Tree.Find("Cycle_C2").Children.Select(n => n.Text));
		}

		[Fact]
		public void Job7_ModifyRouteOnTheMainScreenSavesItAndTheNodeTakesTheNewRouteId()
		{
			// Route_2 is route key 2, R1.
			Run("expand Cycle_C1", "node Route_2");
			Assert.False(Enabled("nbSave"));

			Run("set ebRouteId R7", "set ebInterval 5", "set ddUnit D");
			// Any edit enables Save.
			Assert.True(Enabled("nbSave"));
			Run("click nbSave");

			Assert.Equal("R7|5|D", Scalar("SELECT concat_ws('|', routeid, interval, timeunit) FROM metermanagement_water.route WHERE routekey = 2"));
			// The node keeps its key-based id but shows the new route id.
			Assert.Equal("R7", Tree.Find("Route_2").Text);
			Assert.False(Enabled("nbSave"));
			Assert.Empty(Messages());
		}

		[Fact]
		public void Job8_RouteIdClickOpensTheBillingRouteScreenWithItsMeterPositionsAndSavesChanges()
		{
			// Row key 1 in the routes grid is R2.
			Run("node Root", "cell grWaterMeterRoutes 1 gcRouteId");

			Assert.Equal("Billing Route", WebHost.ActiveWindow.Title);
			Assert.Equal(new[] { "R2", "748.05", "374.03", "Gallons" }, new[] { "ebRouteId", "cycleAverage", "routeAverage", "routeAverageUOM" }.Select(Text));
			Assert.Equal(new[] { "12 Main St", "7 Oak Ave" }, Column("gridMeterPositions", "colAddress"));
			Assert.Equal(new[] { "M100", "" }, Column("gridMeterPositions", "colMeter"));
			Assert.False(Enabled("nbSave"));

			Run("set ebRouteId R5", "set ebDescription Fifth", "click nbSave");

			Assert.Equal("R5|Fifth", Scalar("SELECT concat_ws('|', routeid, description) FROM metermanagement_water.route WHERE routekey = 1"));
			Assert.False(Enabled("nbSave"));
			Run("click nbClose");
			Assert.Single(WebHost.Windows);
		}

		[Fact]
		public void DuplicateRouteIdIsRefusedOnCreateAndOnModifyButARouteMayKeepItsOwnId()
		{
			// R1 already exists on C1, and the refused create leaves three routes.
			Run("menu Cycle_C1 Create a Reading Route", "set ebRouteId R1", "click nbSave");
			Assert.Equal(new[] { Duplicate }, Messages());
			Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM metermanagement_water.route"));
			// Route key 2 (R1) may not take R2's id.
			Run("click nbClose", "expand Cycle_C1", "node Route_2", "set ebRouteId R2", "click nbSave");
			Assert.Equal(2, Messages().Count(m => m == Duplicate));
			// Row key 2 opens R1 on the Billing Route screen, where R3 is refused too.
			Run("node Root", "cell grWaterMeterRoutes 2 gcRouteId", "set ebRouteId R3", "click nbSave");
			Assert.Equal(3, Messages().Count(m => m == Duplicate));
			Assert.Equal("R1", Scalar("SELECT routeid FROM metermanagement_water.route WHERE routekey = 2"));

			// Saving a route's own id is not a duplicate: no new message appears and the
			// description is saved.
			Run("set ebRouteId R1", "set ebDescription Kept", "click nbSave");

			Assert.Equal(3, Messages().Length);
			Assert.Equal("R1|Kept", Scalar("SELECT concat_ws('|', routeid, description) FROM metermanagement_water.route WHERE routekey = 2"));
		}

		[Fact]
		public void SavingARouteScheduledForExportAsksFirstNoKeepsItAndYesSavesItUnscheduled()
		{
			// Route key 1 is scheduled, so saving asks first.
			Run("expand Cycle_C1", "node Route_1", "set ebDescription Changed", "click nbSave");
			Assert.Equal(new[] { "This route is scheduled for export. Saving your changes will overwrite the scheduled export. Do you want to continue?" }, Messages());
			Assert.True(WebHost.Messages[0].IsQuestion);
			Run("answer No");
			// PostgreSQL renders booleans in concat_ws as t or f.
			Assert.Equal("Second|t", Scalar("SELECT concat_ws('|', description, scheduled) FROM metermanagement_water.route WHERE routekey = 1"));
			Assert.True(Checked("cbIsScheduled"));

			// The question is asked again on each save, hence two messages in all.
			Run("set ebDescription Changed", "click nbSave", "answer Yes");

			Assert.Equal("Changed|f", Scalar("SELECT concat_ws('|', description, scheduled) FROM metermanagement_water.route WHERE routekey = 1"));
			Assert.False(Checked("cbIsScheduled"));
			Assert.Equal(2, Messages().Length);
		}

		[Fact]
		public void ARouteScheduledForExportAndOutForActivityAsksTheOutstandingQuestion()
		{
			Sql("UPDATE metermanagement_water.route SET outforactivity = true WHERE routekey = 1");
			// Setting outforactivity on a scheduled route changes the question text. Yes saves the
			// change and clears scheduled.
			Run("expand Cycle_C1", "node Route_1", "set ebRouteTime 10:00", "click nbSave", "answer Yes");

			Assert.Equal(new[] { "This route is scheduled for export and some of its meters are out for activity. Saving your changes will overwrite the scheduled export. Do you want to continue?" }, Messages());
			Assert.Equal("10:00|f", Scalar("SELECT concat_ws('|', routetime, scheduled) FROM metermanagement_water.route WHERE routekey = 1"));
		}

		[Fact]
		public void TheRouteScreenNeedsAccess29254AndSavingNeedsAccess47365()
		{
			// With only 47365 the Billing Route screen does not open, leaving just the main
			// window.
			WithAccess("47365", () => Run("node Root", "cell grWaterMeterRoutes 1 gcRouteId"));
			Assert.Single(WebHost.Windows);

			// With only 29254 the screen opens, but Save stays disabled after an edit.
			WithAccess("29254", () => Run("cell grWaterMeterRoutes 1 gcRouteId", "set ebDescription X"));
			Assert.Equal("Billing Route", WebHost.ActiveWindow.Title);
			Assert.False(Enabled("nbSave"));

			// The route panel on the main screen also keeps Save disabled under 29254 alone.
			WithAccess("29254", () => Run("click nbClose", "expand Cycle_C1", "node Route_2", "set ebDescription X"));
			Assert.False(Enabled("nbSave"));
		}

		[Fact]
		public void AveragesAreConvertedFromTheRecordedUnitToTheCycleUnitOrCubicFeet()
		{
			// C1 now reports in Cubic Meters with an average of 10, and every route stores 2.
			Sql("UPDATE metermanagement_water.readingcycle SET unitofmeasure = 'Cubic Meters', avgconsumption = 10 WHERE code = 'C1'");
			Sql("UPDATE metermanagement_water.route SET avgconsumption = 2");
			Environment.SetEnvironmentVariable("WELRIRIX_CONSUMPTION_UNIT", "CCF");
			try
			{
				Run("expand Cycle_C1", "node Route_2");
				// Route_2 is R1 on C1. With the unit set to CCF, 10 and 2 show as 28.32 and 5.66.
				Assert.Equal(new[] { "28.32", "Cubic Meters", "5.66", "Cubic Meters" }, new[] { "cycleAverage", "UOMCycleAverage", "routeAverage", "routeAverageUOM" }.Select(Text));

				// Row key 3 is R3 on C2, which has no unit, so its 40 and 2 show as 4000 and 200
				// Cubic Feet.
				Run("node Root", "cell grWaterMeterRoutes 3 gcRouteId");
				Assert.Equal(new[] { "4000", "Cubic Feet", "200", "Cubic Feet" }, new[] { "cycleAverage", "UOMCycleAverage", "routeAverage", "routeAverageUOM" }.Select(Text));
			}
			finally
			{
				// Cleared in finally so the unit setting cannot leak into later tests.
				Environment.SetEnvironmentVariable("WELRIRIX_CONSUMPTION_UNIT", null);
			}
		}

		private static Tree Tree { get { return (Tree)Control("trCycle"); } }

		private static string Text(string id)
		{
			System.Web.UI.Control control = Control(id);
			// Edit boxes and labels both expose Text. Any other control type fails the cast with
			// an InvalidCastException.
			return control is EditBox ? ((EditBox)control).Text : ((System.Web.UI.WebControls.Label)control).Text;
		}

		private static bool Checked(string id) { return ((CheckBox)Control(id)).Checked; }

		private static bool Enabled(string id) { return ((System.Web.UI.WebControls.WebControl)Control(id)).Enabled; }

		private static string[] Column(string gridId, string column)
		{
			// Values come in the grid's data order, each passed through Converter.CastToString.
			return ((Grid)Control(gridId)).State.Data.Cast<DataRowView>().Select(r => Converter.CastToString(r[column])).ToArray();
		}

		private static void WithAccess(string ids, Action action)
		{
			// Only the listed access id is set for the action, and the variable is cleared even if
			// the action throws.
			Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", ids);
			try { action(); }
			finally { Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", null); }
		}
	}
}
