/*
 * Checks the three ways of ordering a route's meter positions: rearranging grid rows, moving a
 * selection above or below a reference index, and the sequence operations (index link, increment,
 * resequence) with their validation. Seed builds route R1 with positions whose rtaddrkey is their
 * one-based seed order. Open reaches the route from the main tree or the route screen. Assertions
 * compare Rows, the database in index order, with Grid, what the screen shows. Grid actions name
 * rows by rtaddrkey.
 */
using System.Data;
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Tests
{
	/// <summary>Jobs 14, 15, 16: ordering the meter positions of a route (index and sequence numbers).</summary>
	public class OrderingTests : HostTest
	{
		[Theory, InlineData("Main"), InlineData("Route")]
		public void Job14_RearrangingTheGridSavesIndexesRenumbersSequencesAndReloads(string screen)
		{
			Seed(1, 2, 3, 4, 5);
			Open(screen);
			// Keys in their new order. Index and sequence are both renumbered 1 to 5 along it.
			Run("rearrange gridMeterPositions 3 1 2 5 4");

			Assert.Empty(WebHost.Errors);
			Assert.Equal("3,1,2,5,4", Rows("rtaddrkey"));
			Assert.Equal("1,2,3,4,5", Rows("indexno"));
			Assert.Equal("1,2,3,4,5", Rows("seqno"));
			Assert.Equal("3,1,2,5,4", Grid("colRouteAddressesKey"));
			Assert.Equal("1,2,3,4,5", Grid("colSeqNumber"));
		}

		[Theory, InlineData("Main"), InlineData("Route")]
		public void Job15_MovingSelectedPositionsAboveThenBelowAnIndex(string screen)
		{
			Seed(1, 2, 3, 4, 5);
			Open(screen);
			// Keys 4 and 5 are selected.
			Run("select gridMeterPositions 4 5", "click ttMoveMeterPositions");
			Assert.Equal("Move Meter Positions", WebHost.ActiveWindow.Title);
			Assert.Empty(WebHost.Errors);

			Run("set refIndexNumber 2", "click nbOK");
			// Keys 4 and 5 now sit above key 2, which had index 2, and all indexes and sequences
			// are renumbered.
			Assert.Equal("1,4,5,2,3", Rows("rtaddrkey"));
			Assert.Equal("1,2,3,4,5", Rows("indexno"));
			Assert.Equal("1,2,3,4,5", Rows("seqno"));
			Assert.Equal("1,4,5,2,3", Grid("colRouteAddressesKey"));

			// Keys 1 and 4 now hold indexes 1 and 2. Index 4 is key 2, so the remaining 5,2,3 get
			// keys 1 and 4 placed after key 2.
			Run("select gridMeterPositions 1 4", "click ttMoveMeterPositions", "set rbBelow true", "set refIndexNumber 4", "click nbOK");
			Assert.Empty(WebHost.Errors);
			Assert.Equal("5,2,1,4,3", Rows("rtaddrkey"));
			Assert.Equal("5,2,1,4,3", Grid("colRouteAddressesKey"));
			Assert.Equal("1,2,3,4,5", Grid("colSeqNumber"));
		}

		[Theory, InlineData("Main"), InlineData("Route")]
		public void Job16_AllFillsTheRoutesIndexRangeAndIndexSetsSequenceEqualToIndex(string screen)
		{
			// Indexes 2 to 10 in steps of 2, with sequences 10 to 50, so setting sequence to index
			// changes every value.
			Seed(2, 4, 6, 8, 10);
			Open(screen);
			Run("click ttModifySeqNum");
			Assert.Equal("Modify Sequence Numbers", WebHost.ActiveWindow.Title);

			// Each All button fills its From and To fields with the route's lowest and highest
			// index.
			Run("click btnIndexAll", "click btnIncrementAll", "click btnResequenceAll");
			Assert.Equal(new[] { "2", "10", "2", "10", "2", "10" }, new[] { "ebFromIndexNumIndex", "ebToIndexNumIndex", "ebFromIndexNumIncrement",
				"ebToIndexNumIncrement", "ebFromIndexNumResequence", "ebToIndexNumResequence" }.Select(id => ((EditBox)Control(id)).Text));

			Run("click ttIndexLink");
			Assert.Empty(WebHost.Errors);
			Assert.Equal("2,4,6,8,10", Rows("seqno"));
			Assert.Equal("2,4,6,8,10", Grid("colSeqNumber"));
		}

		[Fact]
		public void MovingAboveTheFirstAndBelowTheLastIndex_PutsTheSelectionAtTheEdgesInIndexOrder()
		{
			Seed(1, 2, 3, 4, 5);
			Open("Main");
			// Selected as 5 then 3 but placed as 3,5, their index order, above index 1.
			Run("select gridMeterPositions 5 3", "click ttMoveMeterPositions", "set refIndexNumber 1", "click nbOK");
			Assert.Equal("3,5,1,2,4", Rows("rtaddrkey"));

			// Starting from 3,5,1,2,4, key 5 (index 2) and key 1 (index 3) go after key 4 at index
			// 5, giving 3,2,4,5,1.
			Run("select gridMeterPositions 1 5", "click ttMoveMeterPositions", "set rbBelow true", "set refIndexNumber 5", "click nbOK");
			Assert.Equal("3,2,4,5,1", Rows("rtaddrkey"));
			Assert.Equal("1,2,3,4,5", Rows("indexno"));
		}

		[Fact]
		public void MoveIsRefusedWithoutSelectedRowsAndWhenTheRouteHasDuplicateIndexes()
		{
			// Keys 2 and 3 share index 2.
			Seed(1, 2, 2, 3, 4);
			Open("Route");
			int windows = WebHost.Windows.Count;
			Run("click ttMoveMeterPositions");
			// With no selection only a message appears and no window opens.
			Assert.Equal(new[] { "Select grid rows to arrange." }, Messages());
			Assert.Equal(windows, WebHost.Windows.Count);

			Run("select gridMeterPositions 5", "click ttMoveMeterPositions", "set refIndexNumber 2", "click nbOK");
			// The duplicate check runs on OK, so the Move window stays open until cancelled.
			Assert.Equal("More than one duplicate Index value found: 2. Rows cannot be rearranged.", Messages().Last());
			Assert.Equal("Move Meter Positions", WebHost.ActiveWindow.Title);
			Run("click nbCancel");
			Assert.Equal(windows, WebHost.Windows.Count);
			Assert.Equal("1,2,2,3,4", Rows("indexno"));
			Assert.Equal("10,20,30,40,50", Rows("seqno"));
		}

		[Fact]
		public void SequenceOperationsChangeOnlyTheRoutesPositionsInTheirIndexRange()
		{
			// Keys 1 to 5 get indexes 1,2,4,3,5, so in index order their sequences read
			// 10,20,40,30,50.
			Seed(1, 2, 4, 3, 5);
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode) VALUES ('R2', 'C1')");
			// A second route's position at index 3 shows the operations stay within route 1.
			Sql("INSERT INTO metermanagement_water.rtaddr(routekey, addrkey, position, indexno, seqno) VALUES (2, 1, 2, 3, 99)");
			Open("Main");

			Run("click ttModifySeqNum", "set ebFromIndexNumIndex 2", "set ebToIndexNumIndex 3", "click ttIndexLink");
			// Index link sets sequence equal to index for indexes 2 and 3, so 20 becomes 2 and 40
			// becomes 3.
			Assert.Equal("10,2,3,30,50", Rows("seqno"));
			Run("click ttModifySeqNum", "set ebFromIndexNumIncrement 3", "set ebToIndexNumIncrement 4", "set ebIncrementSeqBy 5", "click ttIncrement");
			// Indexes 3 and 4 gain 5: 3 becomes 8 and 30 becomes 35.
			Assert.Equal("10,2,8,35,50", Rows("seqno"));
			Run("click ttModifySeqNum", "set ebFromIndexNumResequence 2", "set ebToIndexNumResequence 4", "set ebStartSeqAt 100",
				"set ebIncrementReSeqBy 7", "click ttResequence");
			// Indexes 2 to 4 are renumbered from 100 in steps of 7.
			Assert.Equal("10,100,107,114,50", Rows("seqno"));
			Assert.Equal("10,100,107,114,50", Grid("colSeqNumber"));
			Assert.Equal(99, Scalar("SELECT seqno FROM metermanagement_water.rtaddr WHERE routekey = 2"));
		}

		[Fact]
		public void ZeroMissingOrReversedValuesShowTheirMessageOnTheFieldAndChangeNothing()
		{
			Seed(1, 2, 3);
			Open("Main");
			// With nothing entered, the starting index is refused and its field shows 0.
			Run("click ttModifySeqNum", "click ttIndexLink");
			Refused("ebFromIndexNumIndex", "0", "The starting index number must be greater than zero.");
			Run("set ebFromIndexNumIndex 3", "click ttIndexLink");
			Refused("ebToIndexNumIndex", "0", "The ending index number must be greater than zero.");
			Run("set ebToIndexNumIndex 2", "click ttIndexLink");
			Refused("ebFromIndexNumIndex", "3", "The starting index number cannot be greater than the ending index number.");
			Run("set ebFromIndexNumIncrement 1", "set ebToIndexNumIncrement 3", "click ttIncrement");
			Refused("ebIncrementSeqBy", "0", "The increment must be greater than zero.");
			// The -2 typed here is refused, and the check below expects the field to show 0.
			Run("set ebFromIndexNumResequence 1", "set ebToIndexNumResequence 3", "set ebStartSeqAt -2", "click ttResequence");
			Refused("ebStartSeqAt", "0", "The starting sequence number must be greater than zero.");
			Run("set ebStartSeqAt 1", "click ttResequence");
			Refused("ebIncrementReSeqBy", "0", "The sequence interval must be greater than zero.");

			// One validation message per refusal, six in all, and no sequence changed.
			Assert.Equal(6, WebHost.Commands.OfType<CmdSetValidationMsg>().Count());
			Assert.Equal("Modify Sequence Numbers", WebHost.ActiveWindow.Title);
			Assert.Equal("10,20,30", Rows("seqno"));
		}

		/// <summary>Route R1 (key 1) of cycle C1 with a position (key i + 1, sequence (i + 1) * 10) at each of these indexes.</summary>
		private static void Seed(params int[] indexes)
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1')");
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode) VALUES ('R1', 'C1')");
			// Each pass adds address i + 1 and a position on it at position 1, so the address key,
			// rtaddrkey and one-based seed order coincide.
			for (int i = 0; i < indexes.Length; i++)
			{
				Sql("INSERT INTO property.address(hsno, stname) VALUES (@p0, 'Main')", (101 + i).ToString());
				Sql("INSERT INTO metermanagement_water.rtaddr(routekey, addrkey, position, indexno, seqno) VALUES (1, @p0, 1, @p1, @p2)", i + 1, indexes[i], (i + 1) * 10);
			}
		}

		private void Open(string screen)
		{
			Run("open WaterMeterBillingMainApplet");
			// Both paths start from the main applet. The route path then opens the route screen
			// for key 1.
			Run(screen == "Main" ? new[] { "expand Cycle_C1", "node Route_1" } : new[] { "open WaterMeterBillingRouteApplet 1" });
		}

		/// <summary>A column of route 1's positions in index order.</summary>
		private static string Rows(string column)
		{
			// Ties on index, as in a seed with duplicate indexes, are broken by key so the string
			// is stable.
			return (string)Scalar("SELECT string_agg(" + column + "::text, ',' ORDER BY indexno, rtaddrkey) FROM metermanagement_water.rtaddr WHERE routekey = 1");
		}

		/// <summary>A column of the meter positions grid as the screen shows it.</summary>
		private static string Grid(string column)
		{
			// Reads the grid's bound data in its own row order, so a grid that did not reload
			// fails the comparison with Rows.
			return string.Join(",", ((Grid)Control("gridMeterPositions")).State.Data.Cast<DataRowView>().Select(v => v[column]));
		}

		private static void Refused(string control, string text, string message)
		{
			CmdSetValidationMsg last = WebHost.Commands.OfType<CmdSetValidationMsg>().Last();
			// Id and message are compared as one string so a failure shows both.
			Assert.Equal(control + ": " + message, last.ControlId + ": " + last.Message);
			Assert.Equal(text, ((EditBox)Control(control)).Text);
		}
	}
}
