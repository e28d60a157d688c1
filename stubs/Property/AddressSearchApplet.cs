// Stand-in for the Property module: the address search control that pages host. Its own search fields
// (street number ebStNum, street name ebStName) become where operatives, and it names the result columns.
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Property
{
	public class AddressSearchApplet : ChildVisualApplet
	{
		protected override string PageUrl
		{
			get { return "Property/AddressSearch.ascx"; }
		}

		/// <summary>The result columns, the address key third (US layout).</summary>
		protected virtual string[] ResultColumns
		{
			get { return new[] { "Address.StreetNumber", "Address.StreetName", "Address.AddressKey" }; }
		}

		/// <summary>Fills the select columns and, with criteria, the where operatives of the search fields.</summary>
		public Result GetSearchParams(DBOperativeCollection select, DBOperativeCollection where, bool withCriteria)
		{
			foreach (string column in ResultColumns)
				select.Add(new IDOperativeByCommonID("Property", column));
			if (withCriteria)
			{
				string streetNumber = Converter.CastToString(GetControlValue("ebStNum")).Trim();
				string streetName = Converter.CastToString(GetControlValue("ebStName")).Trim();
				if (streetNumber.Length > 0)
					where.Add(new IDOperativeByCommonID("Property", "Address.StreetNumber", ComparisonOperator.Equal, streetNumber));
				if (streetName.Length > 0)
					where.Add(new IDOperativeByCommonID("Property", "Address.StreetName", ComparisonOperator.Like, streetName + "%"));
			}
			return Result.Success;
		}
	}

	/// <summary>The UK address search control: the address key first.</summary>
	public class GBAddressSearchApplet : AddressSearchApplet
	{
		protected override string[] ResultColumns
		{
			get { return new[] { "Address.AddressKey", "Address.StreetNumber", "Address.StreetName" }; }
		}
	}
}
