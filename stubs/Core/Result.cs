// Stand-in for the Welririx ERP host framework (Welririx.Core): results, conversions, null defaults.
using System;

namespace Welririx.Core
{
	public enum ResultSeverity { None = 0, Information = 1, Warning = 2, Error = 3, Severe = 4, Critical = 5 }

	/// <summary>Outcome of an operation; results add up to the worst one.</summary>
	public class Result
	{
		public enum CollectionCodes : long { CollectionChangedSinceLoad = 2018 }

		/// <summary>Code of a load that found no row.</summary>
		public const long NoDataFoundCode = 1403;

		public object Source { get; private set; }
		public long Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Message { get; private set; }
		public bool IsNoDataFound { get; private set; }

		public Result(object source, long code, ResultSeverity severity, string message)
		{
			Source = source; Code = code; Severity = severity; Message = message;
		}

		public Result(long code, ResultSeverity severity, string message) : this(null, code, severity, message) { }

		public static Result Success { get { return new Result(0L, ResultSeverity.None, ""); } }

		public static Result NoDataFound(object source)
		{
			Result result = new Result(source, NoDataFoundCode, ResultSeverity.Information, "No data found");
			result.IsNoDataFound = true;
			return result;
		}

		public bool IsSuccess { get { return Severity < ResultSeverity.Error; } }

		public static Result operator +(Result left, Result right)
		{
			if (left == null) return right ?? Success;
			if (right == null) return left;
			Result worst = right.Severity >= left.Severity ? right : left;
			Result sum = new Result(worst.Source, worst.Code, worst.Severity, worst.Message);
			sum.IsNoDataFound = right.IsNoDataFound;
			return sum;
		}

		public override string ToString()
		{
			return Severity + " " + Code + ": " + Message;
		}
	}

	public static class Converter
	{
		public static int CastToInt(object value)
		{
			if (value == null || value is DBNull) return Welririx.Core.Business.NullDefault.IntDefault;
			if (value is int) return (int)value;
			int i;
			if (int.TryParse(value.ToString().Trim(), out i)) return i;
			double d;
			if (double.TryParse(value.ToString().Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d)) return (int)d;
			return Welririx.Core.Business.NullDefault.IntDefault;
		}

		public static string CastToString(object value)
		{
			if (value == null || value is DBNull) return Welririx.Core.Business.NullDefault.StringDefault;
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}

namespace Welririx.Core.Business
{
	/// <summary>Values that stand for "no value" in components.</summary>
	public static class NullDefault
	{
		public static string StringDefault { get { return ""; } }
		public static int IntDefault { get { return 0; } }
		public static double DoubleDefault { get { return 0.0; } }
		public static bool BoolDefault { get { return false; } }
	}

	public interface IReadOnlyComponent
	{
		Result Clear();
		Result Load();
	}

	public interface IComponent
	{
		Result LoadByKey();
		Result LoadByID();
	}
}
