// Stand-in for the Welririx ERP host framework (Welririx.Core.Data.Paging): pagers holding query results (here one page = all rows).
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Welririx.Core.Data.Paging
{
	public class PagerEventArgs : EventArgs
	{
	}

	public class DataTablePager
	{
		protected DataTable m_DataTable;

		public DataTablePager(DataTable table)
		{
			m_DataTable = table;
		}

		public DataTable DataTable { get { return m_DataTable; } }

		public DataRowCollection Rows { get { return m_DataTable.Rows; } }

		public Result SetClean()
		{
			m_DataTable.AcceptChanges();
			return Result.Success;
		}
	}

	/// <summary>Runs the caller's own SQL text.</summary>
	public class FreeFormPager : DataTablePager
	{
		private string m_Select;
		private string m_Sql;
		private bool m_Executed;

		public event EventHandler<PagerEventArgs> AfterPage;

		public FreeFormPager(string select, string from, string where, string orderBy, DataProvider provider) : base(new DataTable())
		{
			m_Select = select;
			if (!string.IsNullOrEmpty(where))
				from += (Regex.IsMatch(from, @"\bWHERE\b", RegexOptions.IgnoreCase) ? " AND " : " WHERE ") + where;
			m_Sql = select + " " + from + " " + orderBy;
		}

		/// <summary>Columns added before Execute are kept; result columns of the same name fill them.</summary>
		public DataColumnCollection Columns { get { return m_DataTable.Columns; } }

		public Result Execute()
		{
			DataTable table = null;
			Result result = Db.Query(m_Sql, null, ref table);
			if (!result.IsSuccess)
				return result;
			// PostgreSQL lowercases unquoted aliases: give them back the casing written in the select text
			Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match match in Regex.Matches(m_Select, @"\bAS\s+([A-Za-z_]\w*)", RegexOptions.IgnoreCase))
				aliases[match.Groups[1].Value] = match.Groups[1].Value;
			foreach (DataColumn column in table.Columns)
			{
				string alias;
				if (aliases.TryGetValue(column.ColumnName, out alias))
					column.ColumnName = alias;
				if (!m_DataTable.Columns.Contains(column.ColumnName))
					m_DataTable.Columns.Add(column.ColumnName, column.DataType);
			}
			m_DataTable.Rows.Clear();
			foreach (DataRow source in table.Rows)
			{
				DataRow row = m_DataTable.NewRow();
				foreach (DataColumn column in table.Columns)
					row[column.ColumnName] = source[column];
				m_DataTable.Rows.Add(row);
			}
			m_DataTable.AcceptChanges();
			m_Executed = true;
			if (AfterPage != null)
				AfterPage(this, new PagerEventArgs());
			return result;
		}

		public bool TryGetTotalCount(bool exact, ref int count)
		{
			if (!m_Executed && !Execute().IsSuccess)
				return false;
			count = m_DataTable.Rows.Count;
			return true;
		}
	}

	public class DataSetPager
	{
		private List<DataTablePager> m_Tables = new List<DataTablePager>();

		public List<DataTablePager> Tables { get { return m_Tables; } }
	}
}
