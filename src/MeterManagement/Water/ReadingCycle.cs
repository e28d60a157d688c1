using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// A reading cycle: its code is its key and its ID. Average consumption is recorded in the unit of the setting
	/// WELRIRIX_CONSUMPTION_UNIT (Cubic Feet by default), one of the volume units.
	/// </summary>
	public class ReadingCycle : Component, IReadingCycle
	{
		private const string m_sRecordedUnit = "Cubic Feet";
		private bool m_bHasRouteChildren;

		public ReadingCycle() : base("MeterManagement.Water", "ReadingCycle") { }

		public string Code { get; set; }
		public string Description { get; set; }
		public DateTime EffectiveDate { get; set; }
		public DateTime ExpireDate { get; set; }
		public string UnitOfMeasure { get; set; }
		public double AverageConsumption { get; set; }
		public bool ProcessCollectionsRecursively { get; set; }

		/// <summary>Whether routes of this cycle exist (read when the cycle loads).</summary>
		public bool HasRouteChildren { get { return m_bHasRouteChildren; } }

		public override Result LoadByKey()
		{
			Result result = base.LoadByKey();
			if (result.IsSuccess && !result.IsNoDataFound)
				result += LoadRouteChildren();
			return result;
		}

		public override Result LoadByID()
		{
			return LoadByKey();
		}

		private Result LoadRouteChildren()
		{
			object oCount = null;
			Result result = Db.Scalar("SELECT COUNT(*) FROM metermanagement_water.route WHERE cyclecode = @p0", new object[] { Code }, ref oCount);
			m_bHasRouteChildren = result.IsSuccess && Converter.CastToInt(oCount) > 0;
			return result;
		}

		/// <summary>Inserts the cycle; a code that exists gives Code 6011.</summary>
		public Result CreateCycle()
		{
			return Insert();
		}

		public Result ModifyCycle()
		{
			return Update();
		}

		/// <summary>Cubic feet in one unit of the recorded average consumption.</summary>
		public Result GetConversionFactor(ref double factor)
		{
			return GetUnitConversionFactor(ServerApplication.Setting("WELRIRIX_CONSUMPTION_UNIT", m_sRecordedUnit), ref factor);
		}

		/// <summary>Cubic feet in one unit of the volume unit.</summary>
		public Result GetUnitConversionFactor(string unit, ref double factor)
		{
			IDictionary units = ServerApplication.UnitsOfMeasureConfig.GetUnits("volume");
			if (!units.Contains(unit))
				return new Result(this, 1, ResultSeverity.Error, "Unknown unit of measure " + unit);
			factor = (double)units[unit];
			return Result.Success;
		}
	}

	public class ReadingCycleCollection : ComponentCollection<ReadingCycle>, IReadingCycleCollection
	{
		public ReadingCycleCollection()
		{
			SetOrderBy("Code", OrderByDirection.Ascending);
		}
	}
}
