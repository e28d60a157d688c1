using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
	/// <summary>A meter-reading route of a reading cycle; the database assigns its key, its Route ID is unique.</summary>
	public class Route : Component, IRoute
	{
		private readonly ReadingCycle m_ReadingCycle = new ReadingCycle();

		/// <summary>A new route and its cycle hold the null defaults (a cycle code alone leaves the cycle's unit at "").</summary>
		public Route() : base("MeterManagement.Water", "Route")
		{
			Clear();
		}

		public int RouteKey { get; set; }
		public string RouteId { get; set; }
		public string Description { get; set; }
		public IReadingCycle ReadingCycle { get { return m_ReadingCycle; } }
		public int Interval { get; set; }
		public TimeUnit TimeIntervalUnit { get; set; }
		public string RouteTime { get; set; }
		public DateTime NextScheduledDateTime { get; set; }
		public DateTime LastCompleted { get; set; }
		public bool IsOutForActivity { get; set; }
		public bool IsScheduledForExport { get; set; }
		public double AverageConsumption { get; set; }

		public override Result LoadByKey()
		{
			return LoadReadingCycle(base.LoadByKey());
		}

		public override Result LoadByID()
		{
			return LoadReadingCycle(base.LoadByID());
		}

		public override Result Load(DBOperativeCollection select, DBOperativeCollection where)
		{
			return LoadReadingCycle(base.Load(select, where));
		}

		/// <summary>Loads the cycle of the route that was just loaded.</summary>
		private Result LoadReadingCycle(Result result)
		{
			if (result.IsSuccess && !result.IsNoDataFound && m_ReadingCycle.Code != NullDefault.StringDefault)
			{
				Result cycleResult = m_ReadingCycle.LoadByKey();
				if (!cycleResult.IsSuccess)
					result += cycleResult;
			}
			return result;
		}

		public override Result Clear()
		{
			Result result = base.Clear();
			result += m_ReadingCycle.Clear();
			return result;
		}

		/// <summary>Inserts the route; a Route ID that exists gives Code 6011.</summary>
		public Result CreateRoute()
		{
			return Insert();
		}

		public Result ModifyRoute()
		{
			return Update();
		}

		public Result UpdateScheduledRoute(bool scheduled)
		{
			IsScheduledForExport = scheduled;
			return Update();
		}

		Result IRoute.Update()
		{
			return Update();
		}
	}

	public class RouteCollection : ComponentCollection<Route>, IRouteCollection
	{
		/// <summary>The code of the cycle whose routes load; unset, all routes load.</summary>
		public string ReadingCycle
		{
			set
			{
				Where.Clear();
				Where.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route.ReadingCycle.Code", ComparisonOperator.Equal, value));
			}
		}
	}
}
