// Stand-in for the Welririx ERP host framework (Welririx.Core.Data): database access on PostgreSQL, the data dictionary, operatives, schemas, DataSource and SqlBuilder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Data
{
	public class DataProvider
	{
		public string ConnectionString;
	}

	/// <summary>One shared connection; every command joins the open named transaction.</summary>
	public static class Db
	{
		public const long DatabaseErrorCode = 6000;
		public const long UnknownCommonIDCode = 6001;
		public const long DuplicateKeyCode = 6011;
		private const string m_DefaultConnection = "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=welririx";
		private static DataProvider m_Provider;
		private static NpgsqlConnection m_Connection;
		private static NpgsqlTransaction m_Transaction;
		private static List<string> m_TransactionNames = new List<string>();

		public static DataProvider Provider
		{
			get
			{
				if (m_Provider == null)
				{
					m_Provider = new DataProvider();
					m_Provider.ConnectionString = ConnectionFromEnvironment();
				}
				return m_Provider;
			}
		}

		/// <summary>Closes the shared connection (open transactions are dropped) and re-reads WELRIRIX_CONNECTION.</summary>
		public static void Reset()
		{
			if (m_Connection != null)
				m_Connection.Dispose();
			m_Connection = null;
			m_Transaction = null;
			m_TransactionNames.Clear();
			Provider.ConnectionString = ConnectionFromEnvironment();
		}

		private static string ConnectionFromEnvironment()
		{
			string text = Environment.GetEnvironmentVariable("WELRIRIX_CONNECTION");
			return string.IsNullOrEmpty(text) ? m_DefaultConnection : text;
		}

		private static NpgsqlConnection Connection
		{
			get
			{
				if (m_Connection == null)
				{
					NpgsqlConnection connection = new NpgsqlConnection(Provider.ConnectionString);
					connection.Open();
					m_Connection = connection;
				}
				return m_Connection;
			}
		}

		private static NpgsqlCommand Command(string sql, object[] args)
		{
			NpgsqlCommand command = new NpgsqlCommand(sql, Connection, m_Transaction);
			for (int i = 0; args != null && i < args.Length; i++)
			{
				NpgsqlParameter parameter = new NpgsqlParameter("p" + i, args[i] ?? DBNull.Value);
				if (args[i] is string)
					parameter.NpgsqlDbType = NpgsqlDbType.Unknown; // let PostgreSQL take the column's type
				command.Parameters.Add(parameter);
			}
			return command;
		}

		/// <summary>Adds a value to a command's arguments and returns its parameter name.</summary>
		internal static string Param(List<object> args, object value)
		{
			args.Add(value is Enum ? value.ToString() : value);
			return "@p" + (args.Count - 1);
		}

		private static Result Failure(Exception e)
		{
			PostgresException error = e as PostgresException;
			long code = error != null && error.SqlState == "23505" ? DuplicateKeyCode : DatabaseErrorCode;
			return new Result(null, code, ResultSeverity.Error, e.Message);
		}

		public static Result Query(string sql, object[] args, ref DataTable table)
		{
			try
			{
				using (NpgsqlCommand command = Command(sql, args))
				using (NpgsqlDataReader reader = command.ExecuteReader())
				{
					DataTable result = new DataTable();
					for (int i = 0; i < reader.FieldCount; i++)
					{
						string name = reader.GetName(i);
						while (result.Columns.Contains(name))
							name += "_" + i;
						result.Columns.Add(name, reader.GetFieldType(i));
					}
					object[] values = new object[reader.FieldCount];
					while (reader.Read())
					{
						reader.GetValues(values);
						result.Rows.Add(values);
					}
					result.AcceptChanges();
					table = result;
				}
				return Result.Success;
			}
			catch (Exception e)
			{
				return Failure(e);
			}
		}

		public static Result Execute(string sql, object[] args, ref int rowCount)
		{
			try
			{
				using (NpgsqlCommand command = Command(sql, args))
					rowCount = command.ExecuteNonQuery();
				return Result.Success;
			}
			catch (Exception e)
			{
				return Failure(e);
			}
		}

		public static Result Scalar(string sql, object[] args, ref object value)
		{
			try
			{
				using (NpgsqlCommand command = Command(sql, args))
					value = command.ExecuteScalar();
				return Result.Success;
			}
			catch (Exception e)
			{
				return Failure(e);
			}
		}

		/// <summary>The first name opens the transaction; nested names are savepoints.</summary>
		public static Result BeginTransaction(string name)
		{
			try
			{
				if (m_Transaction == null)
					m_Transaction = Connection.BeginTransaction();
				else
					m_Transaction.Save("sp" + m_TransactionNames.Count);
				m_TransactionNames.Add(name);
				return Result.Success;
			}
			catch (Exception e)
			{
				return Failure(e);
			}
		}

		public static Result CommitTransaction(string name)
		{
			return EndTransaction(name, true);
		}

		public static Result RollBackTransaction(string name)
		{
			return EndTransaction(name, false);
		}

		private static Result EndTransaction(string name, bool commit)
		{
			int index = m_TransactionNames.LastIndexOf(name);
			if (index < 0)
				return new Result(null, DatabaseErrorCode, ResultSeverity.Error, "No open transaction named " + name);
			try
			{
				m_TransactionNames.RemoveRange(index, m_TransactionNames.Count - index);
				if (index > 0)
				{
					if (commit)
						m_Transaction.Release("sp" + index);
					else
						m_Transaction.Rollback("sp" + index);
					return Result.Success;
				}
				NpgsqlTransaction transaction = m_Transaction;
				m_Transaction = null;
				if (commit)
					transaction.Commit();
				else
					transaction.Rollback();
				transaction.Dispose();
				return Result.Success;
			}
			catch (Exception e)
			{
				return Failure(e);
			}
		}
	}

	/// <summary>A line of a .dictionary file: ProductFamily|CommonID|table|column|join|flags.</summary>
	public class DataDictionaryEntry
	{
		public string ProductFamily;
		public string CommonID;
		public string Table;
		public string Column;
		public string Join;
		public string Flags;

		public bool IsEntity { get { return CommonID.IndexOf('.') < 0; } }

		public bool HasFlag(string flag)
		{
			return Flags.Split(',').Any(f => f.Trim().Equals(flag, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>CommonIDs of every *.dictionary file under the application's folder.</summary>
	public static class DataDictionary
	{
		private static List<DataDictionaryEntry> m_Entries;

		internal static List<DataDictionaryEntry> Entries
		{
			get
			{
				if (m_Entries == null)
				{
					List<DataDictionaryEntry> entries = new List<DataDictionaryEntry>();
					foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dictionary", SearchOption.AllDirectories))
					{
						foreach (string line in File.ReadAllLines(file))
						{
							if (line.Trim().Length == 0 || line.Trim().StartsWith("#"))
								continue;
							string[] f = (line + "|||||").Split('|').Select(s => s.Trim()).ToArray();
							if (f[4].Length == 0 && f[5].Contains("="))
							{
								f[4] = f[5]; // a join written one field late (table|||condition)
								f[5] = "";
							}
							entries.Add(new DataDictionaryEntry { ProductFamily = f[0], CommonID = f[1], Table = f[2], Column = f[3], Join = f[4], Flags = f[5] });
						}
					}
					m_Entries = entries;
				}
				return m_Entries;
			}
		}

		public static DataDictionaryEntry Find(string productFamily, string commonId)
		{
			return Entries.FirstOrDefault(e => e.ProductFamily.Equals(productFamily, StringComparison.OrdinalIgnoreCase)
				&& e.CommonID.Equals(commonId, StringComparison.OrdinalIgnoreCase));
		}

		internal static Result Lookup(object source, string productFamily, string commonId, ref DataDictionaryEntry entry)
		{
			entry = Find(productFamily, commonId);
			if (entry == null)
				return new Result(source, Db.UnknownCommonIDCode, ResultSeverity.Error, "Unknown CommonID " + productFamily + "|" + commonId);
			return Result.Success;
		}

		/// <summary>table.column of a CommonID (an entity gives its key column).</summary>
		internal static string Column(string productFamily, string commonId)
		{
			DataDictionaryEntry entry = Find(productFamily, commonId);
			if (entry == null || entry.Column.Length == 0)
				throw new InvalidOperationException("No column for CommonID " + productFamily + "|" + commonId);
			return entry.Table + "." + entry.Column;
		}

		internal static string FamilyOf(string entityName)
		{
			DataDictionaryEntry entry = Entries.FirstOrDefault(e => e.CommonID.Equals(entityName, StringComparison.OrdinalIgnoreCase));
			if (entry == null)
				throw new InvalidOperationException("No entity " + entityName + " in the data dictionary");
			return entry.ProductFamily;
		}
	}

	public enum ComparisonOperator { Equal, Like }

	public enum OrderByDirection { Ascending, Descending }

	/// <summary>An item of a DBOperativeCollection.</summary>
	public abstract class DBOperative
	{
		internal abstract string WhereSql(List<object> args);
	}

	public class IDOperativeByCommonID : DBOperative
	{
		public string ProductFamily { get; private set; }
		public string CommonID { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }
		public OrderByDirection Direction { get; private set; }

		public IDOperativeByCommonID(string productFamily, string commonId)
		{
			ProductFamily = productFamily;
			CommonID = commonId;
		}

		public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op, object value) : this(productFamily, commonId)
		{
			Operator = op;
			Value = value;
		}

		public IDOperativeByCommonID(string productFamily, string commonId, OrderByDirection direction) : this(productFamily, commonId)
		{
			Direction = direction;
		}

		internal string ColumnSql()
		{
			return DataDictionary.Column(ProductFamily, CommonID);
		}

		/// <summary>LIKE patterns come in SQL Server style ("%[0,2,4]"): SIMILAR TO keeps % and _ and takes [..] classes.</summary>
		internal override string WhereSql(List<object> args)
		{
			if (Value == null || Value is DBNull)
				return ColumnSql() + " IS NULL";
			if (Operator == ComparisonOperator.Like)
				return ColumnSql() + " SIMILAR TO " + Db.Param(args, Regex.Replace(Value.ToString(), @"\[[^\]]*\]", m => m.Value.Replace(",", "")));
			return ColumnSql() + " = " + Db.Param(args, Value);
		}
	}

	/// <summary>A filter written as an expression on a component interface, e.g. x => x.ExpireDate == null || x.ExpireDate > now.</summary>
	internal class ExpressionOperative : DBOperative
	{
		private static readonly Dictionary<ExpressionType, string> m_Operators = new Dictionary<ExpressionType, string>
		{
			{ ExpressionType.Equal, "=" }, { ExpressionType.NotEqual, "<>" }, { ExpressionType.LessThan, "<" },
			{ ExpressionType.LessThanOrEqual, "<=" }, { ExpressionType.GreaterThan, ">" }, { ExpressionType.GreaterThanOrEqual, ">=" }
		};
		private LambdaExpression m_Predicate;
		private string m_Entity;
		private string m_Family;

		public ExpressionOperative(Type type, LambdaExpression predicate)
		{
			m_Predicate = predicate;
			m_Entity = type.IsInterface && type.Name.StartsWith("I") ? type.Name.Substring(1) : type.Name;
			m_Family = DataDictionary.FamilyOf(m_Entity);
		}

		internal override string WhereSql(List<object> args)
		{
			return Translate(m_Predicate.Body, args);
		}

		private string Translate(Expression e, List<object> args)
		{
			if (e.NodeType == ExpressionType.AndAlso || e.NodeType == ExpressionType.OrElse)
			{
				BinaryExpression both = (BinaryExpression)e;
				return "(" + Translate(both.Left, args) + (e.NodeType == ExpressionType.AndAlso ? " AND " : " OR ") + Translate(both.Right, args) + ")";
			}
			if (e.NodeType == ExpressionType.Not)
				return "NOT (" + Translate(((UnaryExpression)e).Operand, args) + ")";
			BinaryExpression binary = (BinaryExpression)e;
			string left = Operand(binary.Left, args);
			string right = Operand(binary.Right, args);
			if (left == null || right == null)
				return (left ?? right) + (e.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL");
			return left + " " + m_Operators[e.NodeType] + " " + right;
		}

		/// <summary>A member path on the parameter becomes its column; anything else is evaluated into a parameter (null stays null).</summary>
		private string Operand(Expression e, List<object> args)
		{
			string path = Path(e);
			if (path != null)
				return DataDictionary.Column(m_Family, m_Entity + "." + path);
			object value = Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile()();
			return value == null ? null : Db.Param(args, value);
		}

		private static string Path(Expression e)
		{
			while (e.NodeType == ExpressionType.Convert)
				e = ((UnaryExpression)e).Operand;
			MemberExpression member = e as MemberExpression;
			if (member == null || member.Expression == null)
				return null;
			if (member.Expression is ParameterExpression)
				return member.Member.Name;
			string parent = Path(member.Expression);
			return parent == null ? null : parent + "." + member.Member.Name;
		}
	}

	public class DBOperativeCollection : ArrayList
	{
		public int Add(IDOperativeByCommonID op)
		{
			return base.Add(op);
		}

		public int Add<T>(Expression<Func<T, bool>> predicate)
		{
			return base.Add(new ExpressionOperative(typeof(T), predicate));
		}

		internal string SelectSql()
		{
			return string.Join(", ", this.Cast<IDOperativeByCommonID>().Select(op => op.ColumnSql() + " AS \"" + op.CommonID.Split('.').Last() + "\""));
		}

		internal string WhereSql(List<object> args)
		{
			List<string> parts = this.Cast<DBOperative>().Select(op => op.WhereSql(args)).ToList();
			return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
		}

		internal string OrderBySql()
		{
			return Count == 0 ? "" : " ORDER BY " + string.Join(", ", this.Cast<IDOperativeByCommonID>().Select(op => op.ColumnSql() + (op.Direction == OrderByDirection.Descending ? " DESC" : " ASC")));
		}
	}

	/// <summary>The tables of a query: the first one, then each with its LEFT JOIN condition.</summary>
	public class CDBSchema
	{
		private List<string> m_Tables = new List<string>();
		private List<string> m_Joins = new List<string>();

		internal bool Contains(string table)
		{
			return m_Tables.Contains(table, StringComparer.OrdinalIgnoreCase);
		}

		internal void AddTable(string table, string join)
		{
			if (Contains(table))
				return;
			m_Tables.Add(table);
			m_Joins.Add(join);
		}

		internal Result Select(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection sort, ref DataTable table)
		{
			List<object> args = new List<object>();
			string sql = "SELECT " + (select != null && select.Count > 0 ? select.SelectSql() : m_Tables[0] + ".*") + " FROM " + m_Tables[0];
			for (int i = 1; i < m_Tables.Count; i++)
				sql += string.IsNullOrEmpty(m_Joins[i]) ? ", " + m_Tables[i] : " LEFT JOIN " + m_Tables[i] + " ON " + m_Joins[i];
			sql += (where != null ? where.WhereSql(args) : "") + (sort != null ? sort.OrderBySql() : "");
			return Db.Query(sql, args.ToArray(), ref table);
		}
	}

	public class SchemaLoader
	{
		public SchemaLoader(DataProvider provider)
		{
		}

		/// <summary>A new schema holding the entity's table.</summary>
		public Result GenerateSchemaByCommonID(string productFamily, string commonId, ref CDBSchema schema)
		{
			DataDictionaryEntry entry = null;
			Result result = DataDictionary.Lookup(this, productFamily, commonId, ref entry);
			if (result.IsSuccess)
			{
				schema = new CDBSchema();
				schema.AddTable(entry.Table, "");
			}
			return result;
		}

		/// <summary>Adds a reference's table with its join (nothing when the table is already there).</summary>
		public Result AddToSchemaByCommonID(string productFamily, string commonId, ref CDBSchema schema)
		{
			DataDictionaryEntry entry = null;
			Result result = DataDictionary.Lookup(this, productFamily, commonId, ref entry);
			if (result.IsSuccess)
			{
				if (schema == null)
					schema = new CDBSchema();
				schema.AddTable(entry.Table, entry.Join);
			}
			return result;
		}
	}

	public class DataSource
	{
		private CDBSchema m_Schema;

		public Result Init(CDBSchema schema, DataProvider provider)
		{
			m_Schema = schema;
			return Result.Success;
		}

		public Result Select(DBOperativeCollection select, DBOperativeCollection where, ref DataSet ds)
		{
			return Select(select, where, null, ref ds);
		}

		/// <summary>One table whose columns are named by the last segment of the select CommonIDs.</summary>
		public Result Select(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection sort, ref DataSet ds)
		{
			DataTable table = null;
			Result result = m_Schema.Select(select, where, sort, ref table);
			if (result.IsSuccess)
			{
				ds = new DataSet();
				ds.Tables.Add(table);
			}
			return result;
		}
	}

	public class SqlBuilder
	{
		private CDBSchema m_Schema;
		private DBOperativeCollection m_Select;
		private DBOperativeCollection m_Where;

		public SqlBuilder(DataProvider provider)
		{
			InitializeQuery();
		}

		public Result InitializeQuery()
		{
			m_Schema = new CDBSchema();
			m_Select = new DBOperativeCollection();
			m_Where = new DBOperativeCollection();
			return Result.Success;
		}

		/// <summary>An entity or a reference adds its table; an attribute whose table is already in the query changes nothing.</summary>
		public Result AddTableToQuery(string productFamily, string commonId)
		{
			DataDictionaryEntry entry = null;
			Result result = DataDictionary.Lookup(this, productFamily, commonId, ref entry);
			if (result.IsSuccess && !m_Schema.Contains(entry.Table))
			{
				if (!entry.IsEntity && entry.Column.Length > 0)
					result += new Result(this, Db.UnknownCommonIDCode, ResultSeverity.Error, "The table of " + commonId + " is not in the query");
				else
					m_Schema.AddTable(entry.Table, entry.Join);
			}
			return result;
		}

		public Result SetAllSelectColumns(DBOperativeCollection select)
		{
			m_Select = select;
			return Result.Success;
		}

		public Result SetAllWhereOperatives(DBOperativeCollection where)
		{
			m_Where = where;
			return Result.Success;
		}

		public Result ExecuteSql(ref DataSetPager pager)
		{
			DataTable table = null;
			Result result = m_Schema.Select(m_Select, m_Where, null, ref table);
			if (result.IsSuccess)
			{
				pager = new DataSetPager();
				pager.Tables.Add(new DataTablePager(table));
			}
			return result;
		}
	}
}
