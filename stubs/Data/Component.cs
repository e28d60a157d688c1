// Stand-in for the Welririx ERP host framework (Welririx.Core.Business): component and collection base classes that load and save through the data dictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
	/// <summary>
	/// A row of the entity's table. Each dictionary attribute of the entity on its own table maps to the property path
	/// after the entity name (RouteAddresses.Route.RouteKey -> this.Route.RouteKey; the subclass creates Route).
	/// </summary>
	public abstract class Component : IComponent, IReadOnlyComponent
	{
		private string m_EntityName;
		private DataDictionaryEntry m_Entity;
		private List<DataDictionaryEntry> m_Mappings;

		protected Component(string productFamily, string entityName)
		{
			TablesProductFamily = productFamily;
			m_EntityName = entityName;
		}

		public string TablesProductFamily { get; private set; }

		internal string EntityName { get { return m_EntityName; } }

		internal string Table
		{
			get
			{
				if (m_Entity == null)
					m_Entity = DataDictionary.Find(TablesProductFamily, m_EntityName);
				if (m_Entity == null)
					throw new InvalidOperationException("No entity " + TablesProductFamily + "|" + m_EntityName + " in the data dictionary");
				return m_Entity.Table;
			}
		}

		/// <summary>The attributes on the entity's table that end at a scalar property, one per column.</summary>
		private List<DataDictionaryEntry> Mappings
		{
			get
			{
				if (m_Mappings == null)
				{
					List<DataDictionaryEntry> mappings = new List<DataDictionaryEntry>();
					foreach (DataDictionaryEntry entry in DataDictionary.Entries)
					{
						if (entry.ProductFamily.Equals(TablesProductFamily, StringComparison.OrdinalIgnoreCase)
							&& entry.CommonID.StartsWith(m_EntityName + ".", StringComparison.OrdinalIgnoreCase)
							&& entry.Column.Length > 0 && entry.Table.Equals(Table, StringComparison.OrdinalIgnoreCase)
							&& !mappings.Any(m => m.Column.Equals(entry.Column, StringComparison.OrdinalIgnoreCase)))
						{
							object target;
							PropertyInfo property = Resolve(entry, out target);
							if (IsScalar(property.PropertyType))
								mappings.Add(entry);
						}
					}
					m_Mappings = mappings;
				}
				return m_Mappings;
			}
		}

		private DataDictionaryEntry Key
		{
			get
			{
				return Mappings.FirstOrDefault(m => m.HasFlag("key"))
					?? Mappings.First(m => m.Column.Equals(DataDictionary.Find(TablesProductFamily, m_EntityName).Column, StringComparison.OrdinalIgnoreCase));
			}
		}

		private DataDictionaryEntry ID { get { return Mappings.FirstOrDefault(m => m.HasFlag("id")) ?? Key; } }

		internal object KeyValue
		{
			get { return GetValue(Key); }
			set { SetValue(Key, value); }
		}

		private static bool IsScalar(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsEnum || type == typeof(string) || type == typeof(int) || type == typeof(double) || type == typeof(bool) || type == typeof(DateTime);
		}

		private PropertyInfo Resolve(DataDictionaryEntry entry, out object target)
		{
			string[] path = entry.CommonID.Substring(m_EntityName.Length + 1).Split('.');
			target = this;
			for (int i = 0; ; i++)
			{
				PropertyInfo property = null;
				for (Type type = target.GetType(); type != null && property == null; type = type.BaseType)
					property = type.GetProperty(path[i], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property == null)
					throw new InvalidOperationException(target.GetType().Name + " has no property " + path[i] + " for " + entry.CommonID);
				if (i == path.Length - 1)
					return property;
				target = property.GetValue(target, null);
				if (target == null)
					throw new InvalidOperationException(GetType().Name + ": the object of " + path[i] + " for " + entry.CommonID + " is null");
			}
		}

		private object GetValue(DataDictionaryEntry entry)
		{
			object target;
			PropertyInfo property = Resolve(entry, out target);
			object value = property.GetValue(target, null);
			if (value == null || value is bool)
				return value ?? DBNull.Value;
			if (value is Enum)
				return Enum.IsDefined(value.GetType(), value) ? value.ToString() : (object)DBNull.Value;
			if (value.Equals(NullDefault.StringDefault) || value.Equals(NullDefault.IntDefault) || value.Equals(NullDefault.DoubleDefault) || value.Equals(DateTime.MinValue))
				return DBNull.Value;
			return value;
		}

		private void SetValue(DataDictionaryEntry entry, object value)
		{
			object target;
			PropertyInfo property = Resolve(entry, out target);
			if (!property.CanWrite)
				return;
			Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
			if (value == null || value is DBNull)
				value = type == typeof(string) ? NullDefault.StringDefault : type != property.PropertyType || !type.IsValueType ? null : Activator.CreateInstance(type);
			else if (type.IsEnum)
				value = Enum.Parse(type, value.ToString().Trim(), true);
			else
				value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			property.SetValue(target, value, null);
		}

		/// <summary>Sets the property mapped to a column from a database value.</summary>
		protected Result SetColumnValue(string column, object value)
		{
			DataDictionaryEntry entry = Mappings.FirstOrDefault(m => m.Column.Equals(column, StringComparison.OrdinalIgnoreCase));
			if (entry != null)
				SetValue(entry, value);
			return Result.Success;
		}

		internal string SelectSql()
		{
			return "SELECT " + string.Join(", ", Mappings.Select(m => m.Table + "." + m.Column)) + " FROM " + Table;
		}

		internal string KeyColumn { get { return Key.Column; } }

		protected internal Result FillFrom(DataRow row)
		{
			foreach (DataDictionaryEntry entry in Mappings)
			{
				if (row.Table.Columns.Contains(entry.Column))
					SetValue(entry, row[entry.Column]);
			}
			return Result.Success;
		}

		private Result LoadFirst(string where, object[] args)
		{
			DataTable table = null;
			Result result = Db.Query(SelectSql() + where + " LIMIT 1", args, ref table);
			if (result.IsSuccess)
				result += table.Rows.Count == 0 ? Result.NoDataFound(this) : FillFrom(table.Rows[0]);
			return result;
		}

		public virtual Result LoadByKey()
		{
			return LoadFirst(" WHERE " + Key.Column + " = @p0", new object[] { GetValue(Key) });
		}

		public virtual Result LoadByID()
		{
			return LoadFirst(" WHERE " + ID.Column + " = @p0", new object[] { GetValue(ID) });
		}

		public virtual Result Load()
		{
			return LoadByKey();
		}

		/// <summary>The first row of the entity's table matching where (select is not needed: every mapped column is read).</summary>
		public virtual Result Load(DBOperativeCollection select, DBOperativeCollection where)
		{
			List<object> args = new List<object>();
			string sql = where != null ? where.WhereSql(args) : "";
			return LoadFirst(sql, args.ToArray());
		}

		public virtual Result Clear()
		{
			foreach (DataDictionaryEntry entry in Mappings)
				SetValue(entry, null);
			return Result.Success;
		}

		/// <summary>Inserts the row; a serial key is read back into the key property.</summary>
		protected internal virtual Result Insert()
		{
			bool serial = Key.HasFlag("serial");
			List<DataDictionaryEntry> columns = Mappings.Where(m => !serial || m != Key).ToList();
			string sql = "INSERT INTO " + Table + " (" + string.Join(", ", columns.Select(m => m.Column)) + ") VALUES ("
				+ string.Join(", ", columns.Select((m, i) => "@p" + i)) + ") RETURNING " + Key.Column;
			object value = null;
			Result result = Db.Scalar(sql, columns.Select(m => GetValue(m)).ToArray(), ref value);
			if (result.IsSuccess)
				SetValue(Key, value);
			return result;
		}

		protected internal virtual Result Update()
		{
			List<DataDictionaryEntry> columns = Mappings.Where(m => m != Key).ToList();
			string sql = "UPDATE " + Table + " SET " + string.Join(", ", columns.Select((m, i) => m.Column + " = @p" + i))
				+ " WHERE " + Key.Column + " = @p" + columns.Count;
			List<object> args = columns.Select(m => GetValue(m)).ToList();
			args.Add(GetValue(Key));
			int count = 0;
			Result result = Db.Execute(sql, args.ToArray(), ref count);
			if (result.IsSuccess && count == 0)
				result += Result.NoDataFound(this);
			return result;
		}

		protected internal virtual Result Delete()
		{
			int count = 0;
			Result result = Db.Execute("DELETE FROM " + Table + " WHERE " + Key.Column + " = @p0", new object[] { GetValue(Key) }, ref count);
			if (result.IsSuccess && count == 0)
				result += Result.NoDataFound(this);
			return result;
		}

		public Result BeginTransaction(string name)
		{
			return Db.BeginTransaction(name);
		}

		public Result CommitTransaction(string name)
		{
			return Db.CommitTransaction(name);
		}

		public Result RollBackTransaction(string name)
		{
			return Db.RollBackTransaction(name);
		}
	}

	/// <summary>Rows of T's table matching Where (filters a subclass adds), in the order set by SetOrderBy.</summary>
	public abstract class ComponentCollection<T> : IReadOnlyComponent, IEnumerable where T : Component, new()
	{
		private List<T> m_Items = new List<T>();
		private DBOperativeCollection m_Where = new DBOperativeCollection();
		private DBOperativeCollection m_OrderBy = new DBOperativeCollection();
		private T m_Prototype = new T();

		/// <summary>0 = no limit.</summary>
		public int MaxCollectionRecords { get; set; }

		protected DBOperativeCollection Where { get { return m_Where; } }

		public Result SetOrderBy(string propertyName, OrderByDirection direction)
		{
			string commonId = m_Prototype.EntityName + "." + propertyName;
			foreach (IDOperativeByCommonID op in m_OrderBy.Cast<IDOperativeByCommonID>().Where(o => o.CommonID == commonId).ToList())
				m_OrderBy.Remove(op);
			m_OrderBy.Add(new IDOperativeByCommonID(m_Prototype.TablesProductFamily, commonId, direction));
			return Result.Success;
		}

		public virtual Result Load()
		{
			m_Items.Clear();
			List<object> args = new List<object>();
			string sql = m_Prototype.SelectSql() + m_Where.WhereSql(args)
				+ (m_OrderBy.Count > 0 ? m_OrderBy.OrderBySql() : " ORDER BY " + m_Prototype.KeyColumn)
				+ (MaxCollectionRecords > 0 ? " LIMIT " + MaxCollectionRecords : "");
			DataTable table = null;
			Result result = Db.Query(sql, args.ToArray(), ref table);
			if (!result.IsSuccess)
				return result;
			foreach (DataRow row in table.Rows)
			{
				T item = new T();
				result += item.FillFrom(row);
				m_Items.Add(item);
			}
			if (m_Items.Count == 0)
				result += Result.NoDataFound(this);
			return result;
		}

		public virtual Result Clear()
		{
			m_Items.Clear();
			return Result.Success;
		}

		public Result Add(T item)
		{
			m_Items.Add(item);
			return Result.Success;
		}

		public int Count { get { return m_Items.Count; } }

		public T this[int index] { get { return m_Items[index]; } }

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		/// <summary>Deletes the items with these keys from the database and the list (a key not loaded is deleted by key).</summary>
		public virtual Result DeleteByKeys(IEnumerable keys)
		{
			Result result = Result.Success;
			foreach (object key in keys)
			{
				T item = m_Items.FirstOrDefault(i => Converter.CastToString(i.KeyValue) == Converter.CastToString(key));
				if (item == null)
				{
					item = new T();
					item.KeyValue = key;
				}
				result += item.Delete();
				if (!result.IsSuccess)
					break;
				m_Items.Remove(item);
			}
			return result;
		}
	}
}
