/*
 * Integration tests for transferring meter positions between billing routes, from the main and
 * route screens and through the Route ID search popup. Each test drives the UI with Run commands
 * against seed data from the constructor, then checks the open windows, the messages, the grid
 * keys and the rows of each route. Positions renders a route's rows as one string, so a single
 * assertion covers order, numbering and the fields that are carried over.
 */
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Tests
{
	/// <summary>Job 17: transfer meter positions to another route, with the route ID search popup.</summary>
	public class TransferTests : HostTest
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts from this seed. R1 and
		/// R2 get route keys 1 and 2, and X9 gets 3, which is why Positions(2) reads R2 and
		/// Positions(3) reads X9.
		/// </summary>
		public TransferTests()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1')");
			Sql("INSERT INTO metermanagement_water.route(routeid, description, cyclecode) VALUES ('R1', 'One', 'C1'), ('R2', 'Two', 'C1'), ('X9', 'Other', 'C1')");
			Sql("INSERT INTO property.address(hsno, stname, sttype) VALUES ('10', 'MAIN', 'ST'), ('12', 'MAIN', 'ST'), ('14', 'MAIN', 'ST'), ('5', 'OAK', 'AVE')");
			// Route 1 holds addresses 1 to 3 with index 1 to 3 and sequence 10 to 30. Route 2
			// holds address 4 at index 5 and sequence 7, so appended positions have existing
			// maxima to follow.
			Sql("INSERT INTO metermanagement_water.rtaddr(routekey, addrkey, position, indexno, seqno, fieldcode, comments) VALUES "
				+ "(1, 1, 1, 1, 10, 'F1', 'gate'), (1, 2, 1, 2, 20, NULL, NULL), (1, 3, 1, 3, 30, NULL, NULL), (2, 4, 1, 5, 7, NULL, NULL)");
			Sql("INSERT INTO assetmanagement.comp(unitid) VALUES ('M1'), ('M2'), ('M3')");
			// the meter at 14 MAIN ST (route address 3) is out for activity
			Sql("INSERT INTO assetmanagement_water.compwmtr(compkey, unitid, addrkey, position, outforactivity) VALUES "
				+ "(1, 'M1', 1, 1, false), (2, 'M2', 2, 1, false), (3, 'M3', 3, 1, true)");
		}

		[Fact]
		public void Job17_MainScreen_TransfersSelectedPositionsToTheRoutePickedInThePopup()
		{
			Run("open WaterMeterBillingMainApplet", "expand Cycle_C1", "node Route_1", "select gridMeterPositions 1 2",
				"click ttTransferSelected", "set ebRouteId R%", "click btnRouteIdSearch", "select gridRoute 2", "click nbOK");
			// Picking a row in the popup and pressing OK only fills the Route ID box; the transfer
			// itself waits for the second OK.
			Assert.Equal("R2", ((EditBox)Control("ebRouteId")).Text);

			Run("click nbOK");

			Assert.Single(WebHost.Windows);
			Assert.Equal(new[] { "3" }, Keys("gridMeterPositions"));
			// Moved rows go after route 2's highest index (5) and highest sequence (7), giving 6
			// and 7 and then 8 and 9. The F1 field code and the gate comment move along with
			// address 1.
			Assert.Equal("4,5,7,,|1,6,8,F1,gate|2,7,9,,", Positions(2));
			// The row left on route 1 keeps index 3 and sequence 30; nothing is renumbered.
			Assert.Equal("3,3,30,,", Positions(1));
			Assert.Empty(WebHost.Errors);
		}

		[Fact]
		public void Job17_RouteScreen_TransfersToTheTypedRouteWithoutTheOutForActivityCheck()
		{
			Run("open WaterMeterBillingRouteApplet 1", "select gridMeterPositions 3", "click ttTransferMeterPositions",
				"set ebRouteId X9", "click nbOK");

			Assert.Equal("Billing Route", WebHost.ActiveWindow.Title);
			Assert.Equal(new[] { "1", "2" }, Keys("gridMeterPositions"));
			// On the empty X9 route, numbering starts at index 1 and sequence 1. Address 3's meter
			// is out for activity, and this screen still moves it.
			Assert.Equal("3,1,1,,", Positions(3));
			Assert.Empty(Messages());
		}

		[Fact]
		public void TransferNeedsSelectedPositionsAndAnotherExistingRoute()
		{
			Run("open WaterMeterBillingMainApplet", "expand Cycle_C1", "node Route_1", "click ttTransferSelected");
			Assert.Equal(new[] { "Select the meter positions to transfer." }, Messages());
			Assert.Single(WebHost.Windows);

			Run("select gridMeterPositions 1", "click ttTransferSelected", "set ebRouteId NOPE", "click nbOK");
			Assert.Equal("The Route ID is not valid. Enter the Route ID of an existing route.", Messages().Last());
			Assert.Equal("Transfer Meter Positions", WebHost.ActiveWindow.Title);

			// the same route: its message, and the window closes with nothing moved
			Run("set ebRouteId R1", "click nbOK");
			Assert.Equal("The selected meter positions are already on this route. Enter a different Route ID.", Messages().Last());
			// Exactly three messages in total: each failed step added one.
			Assert.Equal(3, Messages().Length);
			Assert.Equal("1,1,10,F1,gate|2,2,20,,|3,3,30,,", Positions(1));
			Assert.Equal(new[] { "1", "2", "3" }, Keys("gridMeterPositions"));
		}

		[Fact]
		public void MainScreenLeavesPositionsWithMetersOutForActivity()
		{
			Run("open WaterMeterBillingMainApplet", "expand Cycle_C1", "node Route_1", "select gridMeterPositions 3", "click ttTransferSelected");
			Assert.Equal(new[] { "The selected meter positions have meters out for activity and cannot be transferred." }, Messages());
			Assert.Single(WebHost.Windows);

			// With a mix of free and out-for-activity positions, a question is asked instead of an
			// error. Answering No opens no window.
			Run("select gridMeterPositions 2 3", "click ttTransferSelected", "answer No");
			Assert.True(WebHost.Messages.Last().IsQuestion);
			Assert.Single(WebHost.Windows);

			Run("click ttTransferSelected", "answer Yes", "set ebRouteId R2", "click nbOK");
			// After answering Yes, only address 2 moves, taking index 6 and sequence 8 on route 2;
			// address 3 stays on route 1.
			Assert.Equal("4,5,7,,|2,6,8,,", Positions(2));
			Assert.Equal("1,1,10,F1,gate|3,3,30,,", Positions(1));
			Assert.Equal(new[] { "1", "3" }, Keys("gridMeterPositions"));
		}

		[Fact]
		public void RouteIdPopupSearchesAtOnceWithAValueAndByItsFieldsWithout()
		{
			Run("open WaterMeterBillingRouteApplet 1", "select gridMeterPositions 1", "click ttTransferSelected",
				"set ebRouteId R%", "click btnRouteIdSearch");
			// A typed value searches at once as a pattern, so R% matches R1 and R2 but not X9.
			Assert.Equal(new[] { "R1", "R2" }, Keys("gridRoute", "gcRouteId"));

			Run("click nbCancel", "set ebRouteId", "click btnRouteIdSearch");
			// With an empty box the popup opens without running a search, so the grid has no data
			// yet.
			Assert.Null(((Grid)Control("gridRoute")).State.Data);

			Run("set ebDescription Oth", "click btnSearch");
			Assert.Equal(new[] { "X9" }, Keys("gridRoute", "gcRouteId"));

			Run("select gridRoute 3", "click nbOK");
			Assert.Equal("X9", ((EditBox)Control("ebRouteId")).Text);
		}

		/// <summary>The values of a column (the key column by default) of a grid of the active window.</summary>
		private static string[] Keys(string gridId, string column = null)
		{
			GridState state = ((Grid)Control(gridId)).State;
			// With no column given, each row's grid key is used; otherwise that column's value.
			// Both are turned to strings for comparison.
			return state.Rows.Cast<GridState.GridRow>().Select(r => (column == null ? state.KeyOf(r.Row) : r.Row[column]).ToString()).ToArray();
		}

		/// <summary>A route's positions as address,index,sequence,field code,comments in index order.</summary>
		private static string Positions(int routeKey)
		{
			// COALESCE turns NULL fields into empty text, because concat_ws skips NULL arguments
			// and would otherwise shift the fields. A route with no rows gives null.
			return (string)Scalar("SELECT string_agg(concat_ws(',', addrkey, indexno, seqno, COALESCE(fieldcode, ''), COALESCE(comments, '')), '|' ORDER BY indexno) "
				+ "FROM metermanagement_water.rtaddr WHERE routekey = @p0", routeKey);
		}
	}
}
