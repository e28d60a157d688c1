/*
 * Contracts for water meter reading: a reading cycle groups routes, and a route holds meter
 * positions ordered by index and sequence numbers, with collections that load filtered sets of
 * them. Each operation reports through a Result, and values such as conversion factors or the
 * largest index come back through ref parameters. In the implementations shown, those ref values
 * are set only when the call succeeds. Set-only members such as a collection's ReadingCycle or
 * Route must be set before the load or renumbering call that reads them.
 */
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
	/// <summary>Units of a route's reading interval.</summary>
	public enum TimeUnit { D = 1, W, M, Y }

	/// <summary>View access ids of the water meter billing screens.</summary>
	public enum WaterMeterBillingViews { ModifyAccess = 47365 }

	public interface IReadingCycle
	{
		string Code { get; set; }
		string Description { get; set; }
		string UnitOfMeasure { get; set; }
		double AverageConsumption { get; }
		bool HasRouteChildren { get; }
		bool ProcessCollectionsRecursively { set; }
		Result LoadByID();
		Result LoadByKey();
		Result Load();
		Result CreateCycle();
		Result ModifyCycle();
		Result BeginTransaction(string name);
		Result CommitTransaction(string name);
		Result RollBackTransaction(string name);
		/// <summary>
		/// Gives the cubic feet in one unit of the configured consumption unit. Divide it by
		/// GetUnitConversionFactor of a display unit to express a recorded average in that unit.
		/// </summary>
		Result GetConversionFactor(ref double factor);
		Result GetUnitConversionFactor(string unit, ref double factor);
	}

	public interface IReadingCycleCollection : System.Collections.IEnumerable
	{
		int MaxCollectionRecords { set; }
		Result Load();
	}

	public interface IRoute
	{
		int RouteKey { get; set; }
		string RouteId { get; set; }
		IReadingCycle ReadingCycle { get; }
		double AverageConsumption { get; }
		bool IsScheduledForExport { get; }
		bool IsOutForActivity { get; }
		string TablesProductFamily { get; }
		TimeUnit TimeIntervalUnit { set; }
		DateTime NextScheduledDateTime { get; set; }
		Result LoadByKey();
		Result LoadByID();
		Result Load(DBOperativeCollection select, DBOperativeCollection where);
		Result Clear();
		Result ModifyRoute();
		Result CreateRoute();
		Result UpdateScheduledRoute(bool scheduled);
		Result Update();
	}

	public interface IRouteCollection : System.Collections.IEnumerable
	{
		/// <summary>
		/// Replaces any earlier filter with one on this cycle code, so setting it twice keeps only
		/// the last code.
		/// </summary>
		string ReadingCycle { set; }
		int MaxCollectionRecords { set; }
		Result Load();
		Result SetOrderBy(string propertyName, OrderByDirection direction);
	}

	public interface IRouteAddresses
	{
		int RouteAddressesKey { get; set; }
		int IndexNumber { get; set; }
		int SequenceNumber { get; set; }
		int Position { get; set; }
		string Comments { get; set; }
		Welririx.Property.IAddress Address { get; }
		IRoute Route { get; }
		FieldCode FieldCode { get; }
		RereadRequest RereadRequest { get; }
		Result LoadByKey();
		Result Clear();
		Result UpdateRouteAddress();
		Result AddRouteAddress();
		Result DeleteRouteAddress();
		/// <summary>
		/// The target is cast to the concrete class. A failed delete or insert rolls back both
		/// steps.
		/// </summary>
		Result TransferMeterPosition(IRouteAddresses target);
		Result GetMaxIndexNo(ref int maxIndex);
		Result GetMinIndexNo(ref int minIndex);
		Result GetMaxSequenceNumber(ref int maxSequence);
		Result ResequenceRoute(int startAt);
	}

	public interface IRouteAddressesCollection : System.Collections.IEnumerable
	{
		/// <summary>
		/// The renumbering methods read this route key. The Load methods take their own routeKey
		/// instead.
		/// </summary>
		int Route { set; }
		Result Add(IRouteAddresses item);
		Result UpdateRouteIndexes();
		Result SetSeqNoEqualToIndexNo(int startIndex, int endIndex);
		Result IncrementSeqNo(int startIndex, int endIndex, int increment);
		/// <summary>
		/// The index range is inclusive. For example, startSeqAt 10 and incrementBy 5 number three
		/// positions 10, 15, 20 in index order, with ties broken by key.
		/// </summary>
		Result Resequence(int startIndex, int endIndex, int startSeqAt, int incrementBy);
		/// <summary>
		/// Loads every position of routeKey in the sort's order, then keeps those with a lower
		/// index that are not in excludedKeys, which must not be null.
		/// </summary>
		Result LoadRouteAddressAbove(int refIndex, int routeKey, DBOperativeCollection sort, List<int> excludedKeys);
		Result LoadRouteAddressBelow(int refIndex, int routeKey, DBOperativeCollection sort, List<int> excludedKeys);
		Result LoadRouteAddress(List<int> keys, int routeKey, DBOperativeCollection sort);
	}

	/// <summary>The field code of a meter position.</summary>
	public class FieldCode
	{
		public string Code { get; set; }
	}

	/// <summary>The service request that asks a meter position to be read again.</summary>
	public class RereadRequest
	{
		public int ServiceRequestNumber { get; set; }
	}
}
