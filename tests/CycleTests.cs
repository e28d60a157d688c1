/*
 * Drives the reading-cycle dialogs of the main applet through HostTest's Run script after seeding
 * the cycle and route tables with Sql. It then checks the active window's title and controls, the
 * rows read back by Scalar, the message boxes and WebHost.Errors. Most tests end by asserting that
 * only one window is left open.
 */
using System;
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Tests
{
	public class CycleTests : HostTest
	{
		/// <summary>
		/// Casts the control found by ID to ITextControl, so an ID of a control without a Text
		/// property throws InvalidCastException.
		/// </summary>
		private static string Text(string id)
		{
			return ((System.Web.UI.ITextControl)Control(id)).Text;
		}

		/// <summary>
		/// Returns the title of the window last added to WebHost.Windows, which is the dialog just
		/// opened; it throws NullReferenceException when no window is open.
		/// </summary>
		private static string Title()
		{
			return WebHost.ActiveWindow.Title;
		}

		[Fact]
		public void Job4_CreateTwoCyclesFromTheRootAndCycleMenusAndTheTreeShowsThem()
		{
			Run("open WaterMeterBillingMainApplet", "menu Root Create a Reading Cycle");
			Assert.Equal("Reading Cycle", Title());
			Assert.Equal(new[] { "Cubic Feet", "Gallons", "Cubic Meters", "CCF" }, ((DropDownBox)Control("ddUnitOfMeasure")).Items.Select(i => i.Value));
			// C2 is created from the C1 node's menu instead of the root, and sets only its code
			// and unit.
			Run("set ebCode C1", "set ebDescription North", "set ebEffectiveDate 2024-01-01", "set ebExpireDate 2025-12-31",
				"set ddUnitOfMeasure Gallons", "click nbSave",
				"menu Cycle_C1 Create a Reading Cycle", "set ebCode C2", "set ddUnitOfMeasure CCF", "click nbSave");

			Assert.Single(WebHost.Windows);
			// Dates are cast to date so the comparison ignores any time part.
			Assert.Equal("C1|North|2024-01-01|2025-12-31|Gallons", Scalar("SELECT code || '|' || description || '|' || effectivedate::date || '|' || expiredate::date || '|' || unitofmeasure FROM metermanagement_water.readingcycle WHERE code = 'C1'"));
			Assert.Equal("CCF", Scalar("SELECT unitofmeasure FROM metermanagement_water.readingcycle WHERE code = 'C2'"));
			Assert.Equal(new[] { "C1", "C2" }, ((Tree)Control("trCycle")).Root.Children.Select(n => n.Text));
		}

		[Fact]
		public void Job5_ModifyLoadsTheCycleLocksItsCodeAndSavesDescriptionAndUnit()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code, description, unitofmeasure) VALUES ('C1', 'Old', 'Gallons')");

			Run("open WaterMeterBillingMainApplet", "menu Cycle_C1 Modify Reading Cycle");
			Assert.Equal("Old", Text("ebDescription"));
			Assert.Equal("Gallons", ((DropDownBox)Control("ddUnitOfMeasure")).SelectedValue);
			Assert.False(((EditBox)Control("ebCode")).Enabled);
			Run("set ebDescription New", "set ddUnitOfMeasure Cubic Meters", "click nbSave");

			Assert.Single(WebHost.Windows);
			// string_agg over the whole table gives one entry only if saving updated the C1 row
			// instead of adding a second one.
			Assert.Equal("C1|New|Cubic Meters", Scalar("SELECT string_agg(code || '|' || description || '|' || unitofmeasure, ',') FROM metermanagement_water.readingcycle"));
		}

		[Fact]
		public void Job9_SetNextScheduledDateUpdatesEveryRouteOfTheCycleOnly()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1'), ('C2')");
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode, nextscheddate) VALUES ('R1', 'C1', '2024-02-01'), ('R2', 'C1', '2024-03-01'), ('R3', 'C2', '2024-04-01')");

			Run("open WaterMeterBillingMainApplet", "menu Cycle_C1 Set Next Scheduled Date");
			Assert.Equal("Set Next Scheduled Date", Title());
			Run("set ebNextScheduledDate 2024-06-15", "click nbOK");

			Assert.Single(WebHost.Windows);
			Assert.Empty(WebHost.Errors);
			// Ordered by routeid: R1 and R2 of C1 take the new date, while R3 of C2 keeps
			// 2024-04-01.
			Assert.Equal("R1 2024-06-15,R2 2024-06-15,R3 2024-04-01", Scalar("SELECT string_agg(routeid || ' ' || nextscheddate::date, ',' ORDER BY routeid) FROM metermanagement_water.route"));
		}

		[Fact]
		public void Job10_EstimateRouteAndCycleShowAveragesInTheCyclesUnitAndOnlyARouteOfThatCycle()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code, unitofmeasure, avgconsumption) VALUES ('C1', 'Cubic Meters', 2000), ('C2', 'CCF', 500)");
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode, avgconsumption) VALUES ('R1', 'C1', 1000), ('R2', 'C1', 500)");

			Run("open WaterMeterBillingMainApplet", "expand Cycle_C1", "menu Route_2 Estimate Route");
			Assert.Equal("Usage Estimate", Title());
			// The expected figures fit averages held in cubic feet: 2000 × 0.0283168 ≈ 56.63 cubic
			// meters for C1. The 14.16 comes from 500, so Route_2 is R2; R1's 1000 would give
			// 28.32.
			Assert.Equal(new[] { "56.63", "14.16", "Cubic Meters" }, new[] { Text("lblCycleEstimate"), Text("lblRouteEstimate"), Text("lblUnit") });
			Run("click nbClose");
			Assert.Single(WebHost.Windows);

			// "Estimate Cycle" passes route key 1, which is a route of C1, not of C2
			Run("menu Cycle_C2 Estimate Cycle");
			// C2's unit is CCF, a hundred cubic feet, so its average of 500 shows as 5, and the
			// route label stays empty.
			Assert.Equal(new[] { "5", "", "CCF" }, new[] { Text("lblCycleEstimate"), Text("lblRouteEstimate"), Text("lblUnit") });
		}

		[Fact]
		public void CreatingAnExistingCodeShowsDuplicateCycleCodeAndKeepsTheWindowOpen()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code, description) VALUES ('C1', 'Kept')");

			Run("open WaterMeterBillingMainApplet", "menu Root Create a Reading Cycle", "set ebCode C1", "set ebDescription Other", "click nbSave");

			// The duplicate is reported by a message box, not a failed result, so Errors stays
			// empty while the dialog stays open and the row keeps Kept.
			Assert.Equal(new[] { "A reading cycle with this code already exists." }, Messages());
			Assert.Equal("Reading Cycle", Title());
			Assert.Empty(WebHost.Errors);
			Assert.Equal("Kept", Scalar("SELECT string_agg(description, ',') FROM metermanagement_water.readingcycle"));
		}

		[Fact]
		public void ClosingTheCycleAndScheduleWindowsWithoutSavingChangesNothing()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1')");
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode, nextscheddate) VALUES ('R1', 'C1', '2024-02-01')");

			Run("open WaterMeterBillingMainApplet", "menu Root Create a Reading Cycle", "set ebCode C9", "close",
				"menu Cycle_C1 Set Next Scheduled Date", "set ebNextScheduledDate 2024-06-15", "close");

			Assert.Single(WebHost.Windows);
			Assert.Empty(WebHost.Errors);
			Assert.Equal(new[] { "C1" }, ((Tree)Control("trCycle")).Root.Children.Select(n => n.Text));
			// The subquery must yield exactly one row, which holds while only R1 exists. The
			// result joins the cycle codes with that route's id and date.
			Assert.Equal("C1 R1 2024-02-01", Scalar("SELECT string_agg(code, ',') || ' ' || (SELECT routeid || ' ' || nextscheddate::date FROM metermanagement_water.route) FROM metermanagement_water.readingcycle"));
		}

		[Fact]
		public void SetNextScheduledDateRefusesACycleWithoutRoutesAnUnknownCycleAndNoCycle()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1'), ('C2')");
			Run("open WaterMeterBillingMainApplet");
			// C2 is deleted after the tree was loaded, so its node still exists but names a cycle
			// no longer in the table.
			Sql("DELETE FROM metermanagement_water.readingcycle WHERE code = 'C2'");

			// The third command opens the schedule applet directly with an empty cycle code.
			Run("menu Cycle_C1 Set Next Scheduled Date", "menu Cycle_C2 Set Next Scheduled Date", "open BulkUpdateCycleScheduleApplet \"\"");

			Assert.Equal(new[] { "No route is found in the selected cycle", "Invalid Reading Cycle", "Cycle is not selected" }, Messages());
			Assert.Single(WebHost.Windows);
		}
	}
}
