/*
 * Drives the meter-position windows through the scripted browser: address searches and their
 * filters, appending chosen addresses to a route, the prompt for a position already on another
 * route, and editing and deleting positions. The constructor seeds cycles, routes, addresses,
 * asset locations and two route positions. Because identity counters restart, route keys 1 to 3
 * are R1 to R3, and address keys 1 to 5 follow insertion order. Each test replays a script of
 * actions, then checks the database through Positions and the screen through Keys.
 */
using System;
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Tests
{
	/// <summary>Jobs 11, 12 and 13: add meter positions through the address search, modify and delete them.</summary>
	public class MeterPositionTests : HostTest
	{
		/// <summary>
		/// Split on '|' into separate actions. Both screens end on route key 1, R1.
		/// </summary>
		private const string MainScreen = "open WaterMeterBillingMainApplet|expand Cycle_C1|node Route_1";
		private const string RouteScreen = "open WaterMeterBillingRouteApplet 1";

		/// <summary>R1 (key 1, cycle C1) holds address 5 at index 3, sequence 30; address 2 position 1 is on R2 (cycle C2); R3 is empty.
		/// Address 1 has two meter positions, address 4 has expired, address 5 expires in the future.</summary>
		public MeterPositionTests()
		{
			// Address keys by order: 1 is 10 N Main St, 2 is 11 Main St, 3 is 12 Main St (South),
			// 4 is 13 Main St (expired) and 5 is 20 Oak Ave. Position key 1 is the R2 row and key
			// 2 the R1 row.
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1'), ('C2')");
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode) VALUES ('R1', 'C1'), ('R2', 'C2'), ('R3', 'C1')");
			Sql("INSERT INTO property.address(stno, predir, stname, sttype, area, subdivcode, expiredate) VALUES "
				+ "('10', 'N', 'Main', 'St', 'North', 'SD1', NULL), ('11', NULL, 'Main', 'St', 'North', 'SD2', NULL), "
				+ "('12', NULL, 'Main', 'St', 'South', 'SD1', NULL), ('13', NULL, 'Main', 'St', 'North', 'SD1', '2000-01-01'), "
				+ "('20', NULL, 'Oak', 'Ave', 'North', 'SD1', '2999-01-01')");
			// Every expected search result lists 3-1 but never 3-5, the row with asset type 7.
			Sql("INSERT INTO assetmanagement.assetlocation(addrkey, position, assettype) VALUES (1, 1, 42), (1, 2, 42), (3, 1, 42), (3, 5, 7)");
			Sql("INSERT INTO metermanagement_water.rtaddr(routekey, addrkey, position, indexno, seqno, fieldcode, comments, rereadrequest) "
				+ "VALUES (2, 2, 1, 1, 10, 'F2', 'old route', 77), (1, 5, 1, 3, 30, 'FX', 'first', NULL)");
		}

		[Fact]
		public void Job11_MainScreen_AppendsANewPositionAndTransfersOneFromAnotherRoute()
		{
			Run(MainScreen.Split('|'));
			Run("click ttAddMeterPositions");
			Assert.Equal("Insert Meter Positions to R1", WebHost.ActiveWindow.Title);
			Assert.Contains(WebHost.Commands.OfType<CmdSetFocus>(), c => c.ControlId == "ebStNum");
			Run("set ebStName Main", "click btnSearch");
			// Keys read address-position. Address 4 is absent because it expired.
			Assert.Equal(new[] { "1-2", "1-1", "2-1", "3-1" }, Keys("gridAddr"));
			Run("click ttSelectAll");
			Assert.Equal(4, Grid("gridAddr").State.SelectedRows.Count);
			// 1-2 is appended first. 2-1 is on R2, so the problem window opens for it.
			Run("click ttClearAll", "select gridAddr 1-2 2-1", "click btnAppendToRoute");

			Assert.Equal("Problem Inserting Meter Position", WebHost.ActiveWindow.Title);
			Assert.Equal("Meter position 1 at <font color=\"red\"><b>11 Main St</b></font> is currently a member of R2 associated to C2 billing cycle.",
				((Label)Control("lblMeterExists")).Text);
			Assert.Equal("Transfer this meter position from R2 to R1.", ((Label)Control("lblTransferMeter")).Text);
			// Button1 transfers, after which only the main window remains.
			Run("click Button1");

			Assert.Single(WebHost.Windows);
			// R1 already had index 3 and sequence 30. The new 1-2 therefore gets index 4 and
			// sequence 31, and the transferred 2-1 gets index 5 and sequence 32, keeping F2, its
			// comments and reread request 77. Empty trailing fields come from NULLs.
			Assert.Equal("1,2,4,31,,,|2,1,5,32,F2,old route,77|5,1,3,30,FX,first,", Positions(1));
			Assert.Equal("", Positions(2));
			// Sorted because only the set of indexes is checked, not the grid's row order.
			Assert.Equal(new[] { "3", "4", "5" }, Keys("gridMeterPositions", "colIndexNum").OrderBy(k => k));
		}

		[Theory]
		[InlineData("Button2", "1,2,4,31|3,1,5,32|5,1,3,30")]
		[InlineData("Button3", "1,2,4,31|5,1,3,30")]
		public void Job11_RouteScreen_SkipLeavesThePositionOnItsRouteAndStopAddsNoMore(string button, string expected)
		{
			// For 1-2, 2-1 and 3-1 the prompt appears at 2-1. Button2 skips it, and 3-1 still
			// follows at index 5, sequence 32. Button3 stops, so 3-1 is never added, while the
			// earlier 1-2 stays.
			Run(RouteScreen, "click button1", "set ebStName Main", "click btnSearch", "select gridAddr 1-2 2-1 3-1", "click btnAppendToRoute", "click " + button);

			Assert.Equal("Billing Route", WebHost.ActiveWindow.Title);
			Assert.Equal(expected, Positions(1, 4));
			// Either way, R2's position keeps index 1 and sequence 10.
			Assert.Equal("2,1,1,10", Positions(2, 4));
			Assert.Equal(expected.Split('|').Length, Grid("gridMeterPositions").State.Rows.Count);
		}

		[Fact]
		public void Job11_GBSearchByName_NumbersAnEmptyRouteFromOne()
		{
			// The arguments are the route id and key of the empty R3. North matches addresses 1, 2
			// and 5. Address 4 is North too but expired in 2000, while 5 expires in 2999 and
			// stays.
			Run("open WaterMeterBillingMeterPositionGBSearchApplet R3 3", "set ebArea North", "click btnSearch");
			Assert.Equal(new[] { "1-2", "1-1", "2-1", "5-1" }, Keys("gridAddr"));
			Assert.Equal(new[] { "10 N Main St", "10 N Main St", "11 Main St", "20 Oak Ave" }, Keys("gridAddr", "gcAddress"));

			Run("select gridAddr 1-1 1-2", "click btnAppendToRoute");

			// With no existing positions, numbering starts at index 1 and sequence 1, then steps
			// by one.
			Assert.Equal("1,1,1,1|1,2,2,2", Positions(3, 4));
		}

		/// <summary>
		/// Even street numbers 10, 12 and 20 give addresses 1, 3 and 5. Odd 11 gives 2, while 13 is
		/// odd but expired, which is also why searching street number 13 finds nothing. An empty
		/// choice applies no street-number filter.
		/// </summary>
		[Theory]
		[InlineData("ddLoadStreetNo", "Even", "1-2 1-1 3-1 5-1")]
		[InlineData("ddLoadStreetNo", "Odd", "2-1")]
		[InlineData("ebArea", "South", "3-1")]
		[InlineData("ebSubDivisionCode", "SD2", "2-1")]
		[InlineData("ebStNum", "13", "")]
		[InlineData("ddLoadStreetNo", "", "1-2 1-1 2-1 3-1 5-1")]
		public void Job11_SearchFiltersStreetNumbersAreaSubdivisionAndLeavesExpiredAddressesOut(string control, string value, string expected)
		{
			Run(RouteScreen, "click ttAddMeterPositions", "set " + control + " " + value, "click btnSearch");

			Assert.Equal(expected, string.Join(" ", Keys("gridAddr")));
		}

		[Fact]
		public void Job11_EvenFilterUnderAnAustralianCultureReadsTheHouseNumber()
		{
			// Address 1 gets a house number of 7 beside its street number 10.
			Sql("UPDATE property.address SET hsno = '7' WHERE addrkey = 1");
			// Cleared in finally so the override cannot leak into later tests, which share the
			// process.
			Environment.SetEnvironmentVariable("WELRIRIX_CULTURE", "en-AU");
			try
			{
				Run("open WaterMeterBillingMeterPositionUSSearchApplet R1 1", "set ddLoadStreetNo Odd", "click btnSearch");
			}
			finally
			{
				Environment.SetEnvironmentVariable("WELRIRIX_CULTURE", null);
			}
			// Under en-AU the odd filter and the address text use the house number. Address 1's 7
			// passes, while address 2, with street number 11 but no house number, does not.
			Assert.Equal(new[] { "7 N Main St", "7 N Main St" }, Keys("gridAddr", "gcAddress"));
		}

		[Fact]
		public void Job11_TransferThatCannotAddTheNewPositionLeavesTheOldOneOnItsRoute()
		{
			Run(RouteScreen, "click ttAddMeterPositions", "set ebStName Main", "click btnSearch", "select gridAddr 2-1", "click btnAppendToRoute");
			// Deleting R1 once the prompt is open makes adding the new position fail.
			Sql("DELETE FROM metermanagement_water.route WHERE routekey = 1");
			Run("click Button1");

			Assert.NotEmpty(WebHost.Errors);
			// The R2 row is untouched, so the old position is not removed when the new one cannot
			// be added.
			Assert.Equal("2,1,1,10,F2,old route,77", Positions(2));
		}

		[Theory]
		[InlineData(MainScreen)]
		[InlineData(RouteScreen)]
		public void Job12_ModifyMeterPositionSavesSequenceFieldCodeReviewAndComments(string screen)
		{
			Run(screen.Split('|'));
			// The row argument is the grid key, position key 2, which is R1's only position.
			Run("cell gridMeterPositions 2 colIndexNum");
			Assert.Equal("Meter Position Information", WebHost.ActiveWindow.Title);
			Assert.Equal("30", ((EditBox)Control("ebSequenceNumber")).Text);
			Run("set ebSequenceNumber 7", "set ebFieldCode NEW", "set chkManualReviewFlag true", "set ebComments checked", "click nbSave");

			Assert.Single(WebHost.Windows);
			// Manual review is not one of the Positions fields, so it is read separately below.
			Assert.Equal("5,1,3,7,NEW,checked,", Positions(1));
			Assert.Equal(true, Scalar("SELECT manualreview FROM metermanagement_water.rtaddr WHERE rtaddrkey = 2"));
			Assert.Equal(new[] { "7" }, Keys("gridMeterPositions", "colSeqNumber"));
		}

		[Fact]
		public void Job12_ModifyWithoutSequenceNumberKeepsTheWindowAndSavesNothing()
		{
			// The sequence field is emptied while another field changes.
			Run(RouteScreen, "cell gridMeterPositions 2 colIndexNum", "set ebSequenceNumber \"\"", "set ebFieldCode NEW", "click nbSave");

			Assert.Equal("Meter Position Information", WebHost.ActiveWindow.Title);
			Assert.Contains(WebHost.Commands.OfType<CmdSetValidationMsg>(), c => c.ControlId == "ebSequenceNumber");
			Assert.Equal("5,1,3,30,FX,first,", Positions(1));
		}

		[Theory]
		[InlineData(MainScreen)]
		[InlineData(RouteScreen)]
		public void Job13_DeletedRowsLeaveTheDatabaseAndTheGrid(string screen)
		{
			// Gets position key 3, since the constructor used keys 1 and 2.
			Sql("INSERT INTO metermanagement_water.rtaddr(routekey, addrkey, position, indexno, seqno) VALUES (1, 3, 1, 4, 40)");
			Run(screen.Split('|'));
			Run("delete gridMeterPositions 2");

			// Four columns only, and only the added row survives.
			Assert.Equal("3,1,4,40", Positions(1, 4));
			Assert.Equal(new[] { "3" }, Keys("gridMeterPositions"));
			Assert.Empty(WebHost.Errors);
		}

		private static Grid Grid(string id)
		{
			return (Grid)Control(id);
		}

		/// <summary>The grid's keys, or a column's values, in the grid's order.</summary>
		private static string[] Keys(string gridId, string column = null)
		{
			GridState state = Grid(gridId).State;
			// A null column means the grid key. Convert.ToString turns a null value into an empty
			// string.
			return state.Rows.Cast<GridState.GridRow>().Select(r => Convert.ToString(column == null ? state.KeyOf(r.Row) : r.Row[column])).ToArray();
		}

		/// <summary>A route's positions by address and position: address, position, index, sequence, field code, comments, reread request.</summary>
		private static string Positions(int routeKey, int columns = 7)
		{
			// Take keeps the first columns fields, so Positions(1, 4) compares only address,
			// position, index and sequence. The inner COALESCE calls turn NULLs into empty fields.
			string fields = string.Join(" || ',' || ", new[] { "addrkey::text", "position::text", "indexno::text", "seqno::text", "COALESCE(fieldcode, '')", "COALESCE(comments, '')", "COALESCE(rereadrequest::text, '')" }.Take(columns));
			// string_agg yields NULL for a route with no rows, which the outer COALESCE turns into
			// an empty string. Rows are ordered by address, then position, not by index.
			return Convert.ToString(Scalar("SELECT COALESCE(string_agg(" + fields + ", '|' ORDER BY addrkey, position), '') FROM metermanagement_water.rtaddr WHERE routekey = @p0", routeKey));
		}
	}
}
