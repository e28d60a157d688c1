/*
 * Gives each test class a fresh host, truncated tables and a browser that replays scripted user
 * actions, plus helpers that run SQL, read a scalar and inspect the active window and its
 * messages. Test parallelization is off for the whole assembly because every test shares the
 * database, the static WebHost state and process environment variables.
 */
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Example;
using Welririx.UI.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Tests
{
	/// <summary>Each test starts on empty tables with a new browser session; Run plays the user's actions.</summary>
	public abstract class HostTest
	{
		protected readonly StringWriter Screen = new StringWriter();
		protected readonly Browser Browser;

		/// <summary>
		/// Runs before each derived constructor, so subclass seed rows land in the tables truncated
		/// here. RESTART IDENTITY makes their serial keys start again at 1, which the tests'
		/// hard-coded keys rely on.
		/// </summary>
		protected HostTest()
		{
			WebHost.Reset();
			Sql("TRUNCATE metermanagement_water.rtaddr, metermanagement_water.route, metermanagement_water.readingcycle, "
				+ "property.address, assetmanagement_water.compwmtr, assetmanagement.comp, assetmanagement.assetlocation RESTART IDENTITY CASCADE");
			Browser = new Browser(Screen);
		}

		protected void Run(params string[] lines)
		{
			foreach (string line in lines) Browser.Run(line);
		}

		protected static void Sql(string sql, params object[] args)
		{
			int rows = 0;
			// The affected-row count is not checked, only success, and the result text becomes the
			// failure message.
			Result result = Db.Execute(sql, args, ref rows);
			Assert.True(result.IsSuccess, result.ToString());
		}

		protected static object Scalar(string sql, params object[] args)
		{
			object value = null;
			Result result = Db.Scalar(sql, args, ref value);
			Assert.True(result.IsSuccess, result.ToString());
			return value;
		}

		/// <summary>A control of the active window by ID.</summary>
		protected static System.Web.UI.Control Control(string id)
		{
			// Searches only the active window's view, so ids on windows underneath it are not
			// found.
			return Welririx.Example.Browser.Find(WebHost.ActiveWindow.View, id);
		}

		protected static string[] Messages()
		{
			// Tests count these texts or take the last one as the newest.
			return WebHost.Messages.Select(m => m.Text).ToArray();
		}
	}
}
