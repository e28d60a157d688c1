// Stand-in for the AssetManagement module (Welririx.AssetManagement.Water): water meters of a meter position, from assetmanagement_water.compwmtr.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.AssetManagement.Water
{
	public interface IWaterMeter
	{
		bool IsOutForActivity { get; }
	}

	public interface IWaterMeterCollection : IEnumerable
	{
		Result Clear();
		Result LoadWaterMeters(int addressKey, int position);
		int Count { get; }
	}

	public class WaterMeter : IWaterMeter
	{
		public bool IsOutForActivity { get; set; }
	}

	public class WaterMeterCollection : IWaterMeterCollection
	{
		private List<WaterMeter> m_Items = new List<WaterMeter>();

		public Result Clear()
		{
			m_Items.Clear();
			return Result.Success;
		}

		/// <summary>The meters installed at an address's meter position.</summary>
		public Result LoadWaterMeters(int addressKey, int position)
		{
			m_Items.Clear();
			DataTable table = null;
			Result result = Db.Query("SELECT outforactivity FROM assetmanagement_water.compwmtr WHERE addrkey = @p0 AND position = @p1 ORDER BY compkey",
				new object[] { addressKey, position }, ref table);
			if (result.IsSuccess)
			{
				foreach (DataRow row in table.Rows)
					m_Items.Add(new WaterMeter { IsOutForActivity = (bool)row[0] });
			}
			return result;
		}

		public int Count { get { return m_Items.Count; } }

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}
}
