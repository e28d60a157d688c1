/*
 * Seeds two cycles and two routes of C1, then drives the main applet through HostTest's Run
 * script. It then checks the cycle tree's nodes, their ids and the menu that each kind of node
 * offers.
 */
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Tests
{
	public class BrowseTests : HostTest
	{
		[Fact]
		public void Job1_TreeShowsCyclesWithMenusAndACyclesRoutesSortedByRouteId()
		{
			Sql("INSERT INTO metermanagement_water.readingcycle(code) VALUES ('C1'), ('C2')");
			Sql("INSERT INTO metermanagement_water.route(routeid, cyclecode) VALUES ('R2', 'C1'), ('R1', 'C1')");

			Run("open WaterMeterBillingMainApplet", "expand Cycle_C1");

			Tree tree = (Tree)Control("trCycle");
			Assert.Equal(new[] { "C1", "C2" }, tree.Root.Children.Select(n => n.Text));
			Assert.True(tree.Root.Children[0].MightHaveChildren);
			Assert.False(tree.Root.Children[1].MightHaveChildren);
			Assert.Equal(new[] { "R1", "R2" }, tree.Find("Cycle_C1").Children.Select(n => n.Text));
			Assert.Equal(new[] { "Route_2", "Route_1" }, tree.Find("Cycle_C1").Children.Select(n => n.NodeId));
			Assert.Equal(new[] { "Create a Reading Cycle" }, Menu(tree, "Root"));
			Assert.Equal(new[] { "Create a Reading Cycle", "Modify Reading Cycle", "Create a Reading Route", "Estimate Cycle", "Set Next Scheduled Date" }, Menu(tree, "Cycle_C2"));
			Assert.Equal(new[] { "Estimate Route" }, Menu(tree, "Route_1"));

			// Each of the five commands is given without the words it needs and must report that
			// on Screen, leaving the main window the only one open.
			Run("open", "answer", "call", "expand", "cell trCycle 1");
			Assert.Equal(5, Screen.ToString().Split('\n').Count(l => l.Contains(" needs more words")));
			Assert.Single(WebHost.Windows);
		}

		/// <summary>
		/// Returns the texts of a node's menu commands, in menu order.
		/// </summary>
		private static string[] Menu(Tree tree, string nodeId)
		{
			return ((MenuCommandCollection)tree.Menus[nodeId]).Cast<MenuCommand>().Select(c => c.Text).ToArray();
		}
	}
}
