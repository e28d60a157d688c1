// Stand-in for the Property module (Welririx.Property): addresses on property.address through the Property data dictionary.
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Property
{
	public class AddressCode
	{
		public string Code { get; set; }

		/// <summary>The code (a grid cell holding the object shows it).</summary>
		public override string ToString()
		{
			return Code;
		}
	}

	public interface IAddress
	{
		int AddressKey { get; set; }
		Result LoadByKey();
		Result Clear();
		Result AsString(ref string text);
		bool AutoLoad { set; }
		string[] GetAddressFieldNames();
		Result SetDataValue(string fieldName, object value);
		AddressCode Area { get; }
		AddressCode SubDivisionCode { get; }
		DateTime? ExpireDate { get; }
	}

	public class Address : Component, IAddress
	{
		private static readonly string[] m_FieldNames = { "hsno", "stno", "predir", "stname", "sttype", "suffix" };
		private AddressCode m_Area = new AddressCode();
		private AddressCode m_SubDivisionCode = new AddressCode();

		public Address() : base("Property", "Address")
		{
		}

		public int AddressKey { get; set; }
		public string HouseNumber { get; set; }
		public string StreetNumber { get; set; }
		public string PreDirection { get; set; }
		public string StreetName { get; set; }
		public string StreetType { get; set; }
		public string Suffix { get; set; }
		public AddressCode Area { get { return m_Area; } }
		public AddressCode SubDivisionCode { get { return m_SubDivisionCode; } }
		public DateTime? ExpireDate { get; set; }
		public bool AutoLoad { get; set; }

		/// <summary>The display columns of property.address.</summary>
		public string[] GetAddressFieldNames()
		{
			return (string[])m_FieldNames.Clone();
		}

		public Result SetDataValue(string fieldName, object value)
		{
			return SetColumnValue(fieldName, value);
		}

		/// <summary>The number first: the house number, else the street number.</summary>
		protected virtual string[] Parts()
		{
			return new[] { string.IsNullOrEmpty(HouseNumber) ? StreetNumber : HouseNumber, PreDirection, StreetName, StreetType, Suffix };
		}

		/// <summary>E.g. "12 N Main St Apt".</summary>
		public Result AsString(ref string text)
		{
			List<string> parts = new List<string>();
			foreach (string part in Parts())
			{
				if (!string.IsNullOrEmpty(part) && part.Trim().Length > 0)
					parts.Add(part.Trim());
			}
			text = string.Join(" ", parts);
			return Result.Success;
		}
	}

	/// <summary>A UK-style address on the same table: the street number comes first.</summary>
	public class GBAddress : Address
	{
		protected override string[] Parts()
		{
			return new[] { string.IsNullOrEmpty(StreetNumber) ? HouseNumber : StreetNumber, PreDirection, StreetName, StreetType, Suffix };
		}
	}
}
