using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Property;

namespace Welririx.MeterManagement.Water
{
	/// <summary>A meter position (an address and its meter position) on a route, with its index and sequence numbers.</summary>
	public class RouteAddresses : Component, IRouteAddresses
	{
		private const string m_sTransferTransaction = "TransferMeterPosition";
		private readonly Route m_Route = new Route();
		private readonly IAddress m_Address = ServerApplication.NewComponent<IAddress>();
		private readonly FieldCode m_FieldCode = new FieldCode();
		private readonly RereadRequest m_RereadRequest = new RereadRequest();

		public RouteAddresses() : base("MeterManagement.Water", "RouteAddresses") { }

		public int RouteAddressesKey { get; set; }
		public IRoute Route { get { return m_Route; } }
		public IAddress Address { get { return m_Address; } }
		public int Position { get; set; }
		public int IndexNumber { get; set; }
		public int SequenceNumber { get; set; }
		public FieldCode FieldCode { get { return m_FieldCode; } }
		public string Comments { get; set; }
		public RereadRequest RereadRequest { get { return m_RereadRequest; } }
		public bool ManualReviewFlag { get; set; }

		public Result AddRouteAddress()
		{
			return Insert();
		}

		public Result UpdateRouteAddress()
		{
			return Update();
		}

		public Result DeleteRouteAddress()
		{
			return Delete();
		}

		/// <summary>In one transaction this position leaves its route and the target (on its new route) is added.</summary>
		public Result TransferMeterPosition(IRouteAddresses target)
		{
			Result result = BeginTransaction(m_sTransferTransaction);
			if (result.IsSuccess)
			{
				result += Delete();
				if (result.IsSuccess)
					result += ((RouteAddresses)target).Insert();
				result += result.IsSuccess ? CommitTransaction(m_sTransferTransaction) : RollBackTransaction(m_sTransferTransaction);
			}
			return result;
		}

		public Result GetMaxIndexNo(ref int maxIndex)
		{
			return RouteValue("MAX(indexno)", ref maxIndex);
		}

		public Result GetMinIndexNo(ref int minIndex)
		{
			return RouteValue("MIN(indexno)", ref minIndex);
		}

		public Result GetMaxSequenceNumber(ref int maxSequence)
		{
			return RouteValue("MAX(seqno)", ref maxSequence);
		}

		/// <summary>An aggregate over the positions of the route in Route.RouteKey; 0 when it has none.</summary>
		private Result RouteValue(string aggregate, ref int value)
		{
			object oValue = null;
			Result result = Db.Scalar("SELECT COALESCE(" + aggregate + ", 0) FROM metermanagement_water.rtaddr WHERE routekey = @p0",
				new object[] { m_Route.RouteKey }, ref oValue);
			if (result.IsSuccess)
				value = Converter.CastToInt(oValue);
			return result;
		}

		/// <summary>Renumbers the sequence numbers of the route in Route.RouteKey 1, 2, 3... in index order (callers pass NullDefault.IntDefault).</summary>
		public Result ResequenceRoute(int p_iNotUsed)
		{
			int iRows = 0;
			return Db.Execute("UPDATE metermanagement_water.rtaddr r SET seqno = s.rn FROM (SELECT rtaddrkey, ROW_NUMBER() OVER (ORDER BY indexno, rtaddrkey) AS rn "
				+ "FROM metermanagement_water.rtaddr WHERE routekey = @p0) s WHERE r.rtaddrkey = s.rtaddrkey", new object[] { m_Route.RouteKey }, ref iRows);
		}
	}

	/// <summary>Meter positions of a route, in the order of the sort operatives they are loaded with.</summary>
	public class RouteAddressesCollection : ComponentCollection<RouteAddresses>, IRouteAddressesCollection
	{
		private const string m_sIndexTransaction = "UpdateRouteIndexes";
		private int m_iRouteKey;

		/// <summary>The key of the route whose sequence numbers change.</summary>
		public int Route { set { m_iRouteKey = value; } }

		public Result Add(IRouteAddresses item)
		{
			return base.Add((RouteAddresses)item);
		}

		/// <summary>Saves the index numbers of the items added.</summary>
		public Result UpdateRouteIndexes()
		{
			Result result = Db.BeginTransaction(m_sIndexTransaction);
			foreach (RouteAddresses item in this)
			{
				if (!result.IsSuccess) break;
				int iRows = 0;
				result += Db.Execute("UPDATE metermanagement_water.rtaddr SET indexno = @p0 WHERE rtaddrkey = @p1",
					new object[] { item.IndexNumber, item.RouteAddressesKey }, ref iRows);
			}
			result += result.IsSuccess ? Db.CommitTransaction(m_sIndexTransaction) : Db.RollBackTransaction(m_sIndexTransaction);
			return result;
		}

		public Result LoadRouteAddressAbove(int refIndex, int routeKey, DBOperativeCollection sort, List<int> excludedKeys)
		{
			return LoadRoute(routeKey, sort, r => r.IndexNumber < refIndex && !excludedKeys.Contains(r.RouteAddressesKey));
		}

		public Result LoadRouteAddressBelow(int refIndex, int routeKey, DBOperativeCollection sort, List<int> excludedKeys)
		{
			return LoadRoute(routeKey, sort, r => r.IndexNumber > refIndex && !excludedKeys.Contains(r.RouteAddressesKey));
		}

		public Result LoadRouteAddress(List<int> keys, int routeKey, DBOperativeCollection sort)
		{
			return LoadRoute(routeKey, sort, r => keys.Contains(r.RouteAddressesKey));
		}

		/// <summary>Loads the route's positions in the sort's order and keeps those that match.</summary>
		private Result LoadRoute(int routeKey, DBOperativeCollection sort, System.Func<RouteAddresses, bool> match)
		{
			Where.Clear();
			Where.Add(new IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Route.RouteKey", ComparisonOperator.Equal, routeKey));
			foreach (IDOperativeByCommonID op in sort)
				SetOrderBy(op.CommonID.Substring(op.CommonID.IndexOf('.') + 1), op.Direction);
			Result result = Load();
			List<RouteAddresses> kept = this.Cast<RouteAddresses>().Where(match).ToList();
			result += Clear();
			foreach (RouteAddresses item in kept)
				result += base.Add(item);
			return result;
		}

		public Result SetSeqNoEqualToIndexNo(int startIndex, int endIndex)
		{
			return UpdateRange("seqno = indexno", startIndex, endIndex);
		}

		public Result IncrementSeqNo(int startIndex, int endIndex, int increment)
		{
			return UpdateRange("seqno = COALESCE(seqno, 0) + " + increment, startIndex, endIndex);
		}

		/// <summary>Numbers the positions of the range in index order: startSeqAt, startSeqAt + incrementBy, ...</summary>
		public Result Resequence(int startIndex, int endIndex, int startSeqAt, int incrementBy)
		{
			int iRows = 0;
			return Db.Execute("UPDATE metermanagement_water.rtaddr r SET seqno = @p3 + (s.rn - 1) * @p4 FROM (SELECT rtaddrkey, ROW_NUMBER() OVER (ORDER BY indexno, rtaddrkey) AS rn "
				+ "FROM metermanagement_water.rtaddr WHERE routekey = @p0 AND indexno BETWEEN @p1 AND @p2) s WHERE r.rtaddrkey = s.rtaddrkey",
				new object[] { m_iRouteKey, startIndex, endIndex, startSeqAt, incrementBy }, ref iRows);
		}

		/// <summary>Sets the sequence numbers of the route's positions whose index lies from start to end.</summary>
		private Result UpdateRange(string assignment, int startIndex, int endIndex)
		{
			int iRows = 0;
			return Db.Execute("UPDATE metermanagement_water.rtaddr SET " + assignment + " WHERE routekey = @p0 AND indexno BETWEEN @p1 AND @p2",
				new object[] { m_iRouteKey, startIndex, endIndex }, ref iRows);
		}
	}
}
