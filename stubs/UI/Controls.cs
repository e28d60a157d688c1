// Stand-in for the Welririx ERP host framework (Welririx.UI.Web.Controls): the server controls that the views
// declare, built on System.Web's own controls, with the values the applets read and write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data.Paging;

namespace Welririx.UI.Web.Controls
{
	/// <summary>A page of the ERP; HeaderTitle is the window title.</summary>
	public class Page : System.Web.UI.Page
	{
		public string HeaderTitle { get; set; }
	}

	/// <summary>A control bound to a component attribute: "CompListId.Property.Path".</summary>
	public interface IBindable
	{
		string Bind { get; set; }
	}

	public class EditBox : System.Web.UI.WebControls.TextBox, IBindable
	{
		public string Bind { get; set; }
		/// <summary>String, Integer, Double or Date.</summary>
		public string DataType { get; set; }
		public bool Required { get; set; }
		/// <summary>Applet method called when the user changes the value.</summary>
		public string OnChange { get; set; }

		public object Value
		{
			get
			{
				string text = (Text ?? "").Trim();
				switch (DataType)
				{
					case "Integer": int i; return int.TryParse(text, out i) ? i : 0;
					case "Double": double d; return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0.0;
					case "Date": DateTime t; return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : DateTime.MinValue;
					default: return Text ?? "";
				}
			}
			set
			{
				if (value is DateTime) Text = (DateTime)value == DateTime.MinValue ? "" : ((DateTime)value).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
				else if (value is double) Text = ((double)value).ToString("0.##", CultureInfo.InvariantCulture);
				else Text = Converter.CastToString(value);
			}
		}
	}

	public class Label : System.Web.UI.WebControls.Label, IBindable
	{
		public string Bind { get; set; }
	}

	/// <summary>A text link that calls the applet method named by Command.</summary>
	public class TextTemplate : System.Web.UI.WebControls.Label
	{
		public string Command { get; set; }
	}

	public class Button : System.Web.UI.WebControls.Button
	{
		public string Command { get; set; }
	}

	public class CheckBox : System.Web.UI.WebControls.CheckBox, IBindable
	{
		public string Bind { get; set; }
		public string OnChange { get; set; }
	}

	public class RadioButton : System.Web.UI.WebControls.RadioButton, IBindable
	{
		public string Bind { get; set; }
		public string OnChange { get; set; }
	}

	public class DropDownItem : System.Web.UI.Control
	{
		public string Text { get; set; }
		public string Value { get; set; }
		public string ImageUrl { get; set; }

		public DropDownItem() { }

		public DropDownItem(string text, string value, string imageUrl)
		{
			Text = text; Value = value; ImageUrl = imageUrl;
		}
	}

	public class DropDownBox : System.Web.UI.WebControls.WebControl, IBindable
	{
		private readonly List<DropDownItem> m_Items = new List<DropDownItem>();
		public string Bind { get; set; }
		public string OnChange { get; set; }
		public List<DropDownItem> Items { get { return m_Items; } }
		public string SelectedValue { get; set; }
	}

	public class GroupArea : System.Web.UI.WebControls.Panel { public string Title { get; set; } }
	public class GroupBox : System.Web.UI.WebControls.Panel { public string Title { get; set; } }
	public class Splitter : System.Web.UI.WebControls.Panel { }
	public class SearchGridLayout : System.Web.UI.WebControls.Panel { }

	/// <summary>Holds a swapped-in user control, or the view of the applet named by Applet.</summary>
	public class UserControlContainer : System.Web.UI.WebControls.Panel
	{
		public string Applet { get; set; }
	}

	/// <summary>A bar of buttons (child Buttons); each calls its Command.</summary>
	public class NavigationBar : System.Web.UI.WebControls.Panel
	{
		public void SetButtonDisabled(string buttonId, bool disabled)
		{
			System.Web.UI.WebControls.WebControl button = Controls.OfType<System.Web.UI.WebControls.WebControl>().FirstOrDefault(b => b.ID == buttonId);
			if (button != null) button.Enabled = !disabled;
		}
	}

	public class MenuCommand : System.Web.UI.Control
	{
		public string Text { get; set; }
		public string Handler { get; set; }
		public int ViewAccessId { get; set; }

		public MenuCommand() { }

		public MenuCommand(string text, string handler) { Text = text; Handler = handler; }
	}

	public class MenuCommandCollection : ArrayList
	{
	}

	public class TreeNodeWeb
	{
		private readonly List<TreeNodeWeb> m_Children = new List<TreeNodeWeb>();
		public string NodeId { get; private set; }
		public string Text { get; set; }
		public string IconUrl { get; set; }
		public bool MightHaveChildren { get; set; }
		public List<TreeNodeWeb> Children { get { return m_Children; } }

		public TreeNodeWeb(string nodeId, string text) { NodeId = nodeId; Text = text; }
	}

	public class TreeSelectionState
	{
		public string ActionNodeId { get; set; }
	}

	/// <summary>A tree; OnNodeClick and OnExpand name the applet methods called when a node is picked or expanded.</summary>
	public class Tree : System.Web.UI.WebControls.WebControl
	{
		private TreeNodeWeb m_Root;
		private readonly Hashtable m_Menus = new Hashtable();
		public string RootText { get; set; }
		public string OnNodeClick { get; set; }
		public string OnExpand { get; set; }
		public TreeSelectionState Selection { get; set; }
		public Hashtable Menus { get { return m_Menus; } }

		public TreeNodeWeb Root { get { return m_Root ?? (m_Root = new TreeNodeWeb("Root", RootText ?? "Root")); } }

		public TreeNodeWeb Find(string nodeId)
		{
			return Find(Root, nodeId);
		}

		private static TreeNodeWeb Find(TreeNodeWeb node, string nodeId)
		{
			if (node.NodeId == nodeId) return node;
			return node.Children.Select(c => Find(c, nodeId)).FirstOrDefault(n => n != null);
		}

		public void RemoveChildren(string nodeId)
		{
			TreeNodeWeb node = Find(nodeId);
			if (node != null) node.Children.Clear();
		}

		public void AddNode(string parentId, TreeNodeWeb node)
		{
			TreeNodeWeb parent = Find(parentId);
			if (parent != null) parent.Children.Add(node);
		}
	}

	/// <summary>A grid column; DataField is its column in the data (its ID when empty), InternalID its name for callers.</summary>
	public class GridColumn : System.Web.UI.Control
	{
		public string Header { get; set; }
		public string DataField { get; set; }
		public string InternalID { get; set; }
		/// <summary>Applet method called with the row's key when the cell is clicked.</summary>
		public string OnClick { get; set; }
		public bool Hidden { get; set; }
	}

	/// <summary>A grid; KeyColumn names the key of its rows, Bind a CompList collection shown in it.</summary>
	public class Grid : System.Web.UI.WebControls.WebControl, IBindable
	{
		private GridState m_State;
		public string Bind { get; set; }
		public string KeyColumn { get; set; }
		public string OnRowsDeleted { get; set; }
		public string OnRearrange { get; set; }

		public GridState State { get { return m_State ?? (m_State = new GridState(this)); } }

		public IEnumerable<GridColumn> Columns { get { return Descendants(this).OfType<GridColumn>(); } }

		private static IEnumerable<System.Web.UI.Control> Descendants(System.Web.UI.Control control)
		{
			foreach (System.Web.UI.Control child in control.Controls)
			{
				yield return child;
				foreach (System.Web.UI.Control grandChild in Descendants(child)) yield return grandChild;
			}
		}

		public Result AddData(FreeFormPager pager)
		{
			return State.AddData(pager);
		}
	}

	/// <summary>What the grid holds on the server: its rows, the selected rows and the keys of deleted rows.</summary>
	public class GridState
	{
		private readonly Grid m_Grid;
		private DataView m_Data;
		private readonly List<DataRow> m_Selected = new List<DataRow>();
		private readonly ArrayList m_DeletedKeys = new ArrayList();

		public GridState(Grid grid) { m_Grid = grid; }

		public DataView Data { get { return m_Data; } }
		public ArrayList DeletedKeys { get { return m_DeletedKeys; } }
		public GridRowCollection SelectedRows { get { return new GridRowCollection(this, m_Selected); } }
		public GridRowCollection Rows { get { return new GridRowCollection(this, m_Data == null ? new List<DataRow>() : m_Data.Cast<DataRowView>().Select(v => v.Row).ToList()); } }

		public Result ClearData()
		{
			m_Data = null;
			m_Selected.Clear();
			m_DeletedKeys.Clear();
			return Result.Success;
		}

		public Result AddData(FreeFormPager pager)
		{
			Result result = pager.Execute();
			if (result.IsSuccess) result += AddData(pager.DataTable, true);
			return result;
		}

		public Result AddData(DataTable table, bool clear)
		{
			if (clear || m_Data == null) { m_Data = new DataView(table); m_Selected.Clear(); }
			else m_Data.Table.Merge(table);
			return Result.Success;
		}

		public object KeyOf(DataRow row)
		{
			string key = m_Grid.KeyColumn;
			return string.IsNullOrEmpty(key) || !row.Table.Columns.Contains(key) ? row[0] : row[key];
		}

		private DataRow RowByKey(object key)
		{
			return m_Data == null ? null : m_Data.Cast<DataRowView>().Select(v => v.Row)
				.FirstOrDefault(r => Converter.CastToString(KeyOf(r)) == Converter.CastToString(key));
		}

		public Result SelectRowByKey(object key, bool selected)
		{
			DataRow row = RowByKey(key);
			if (row == null) return new Result(this, 1, ResultSeverity.Error, "No row " + key);
			m_Selected.Remove(row);
			if (selected) m_Selected.Add(row);
			return Result.Success;
		}

		public Result ClearSelections()
		{
			m_Selected.Clear();
			return Result.Success;
		}

		/// <summary>Removes the rows of these keys and reports them in DeletedKeys.</summary>
		public Result DeleteRowsByKey(IEnumerable keys)
		{
			Result result = Result.Success;
			foreach (object key in keys)
			{
				DataRow row = RowByKey(key);
				if (row == null) { result += new Result(this, 1, ResultSeverity.Error, "No row " + key); continue; }
				m_DeletedKeys.Add(KeyOf(row));
				m_Selected.Remove(row);
				row.Table.Rows.Remove(row);
			}
			return result;
		}

		internal GridColumn ColumnOf(DataColumn column)
		{
			return m_Grid.Columns.FirstOrDefault(c => string.Equals(c.ID, column.ColumnName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(c.DataField, column.ColumnName, StringComparison.OrdinalIgnoreCase))
				?? new GridColumn { ID = column.ColumnName, DataField = column.ColumnName };
		}

		public class GridRowCollection : IEnumerable
		{
			private readonly GridState m_State;
			private readonly List<DataRow> m_Rows;

			internal GridRowCollection(GridState state, List<DataRow> rows) { m_State = state; m_Rows = rows.ToList(); }

			public int Count { get { return m_Rows.Count; } }
			public GridRow this[int index] { get { return new GridRow(m_State, m_Rows[index]); } }

			public IEnumerator GetEnumerator()
			{
				return m_Rows.Select(r => new GridRow(m_State, r)).GetEnumerator();
			}
		}

		public class GridRow
		{
			private readonly List<GridCell> m_Cells;

			internal GridRow(GridState state, DataRow row)
			{
				Row = row;
				m_Cells = row.Table.Columns.Cast<DataColumn>().Select(c => new GridCell(state.ColumnOf(c), row[c])).ToList();
			}

			public DataRow Row { get; private set; }
			public GridCellCollection Cells { get { return new GridCellCollection(m_Cells); } }
		}

		public class GridCellCollection : IEnumerable
		{
			private readonly List<GridCell> m_Cells;

			internal GridCellCollection(List<GridCell> cells) { m_Cells = cells; }

			public GridCell this[string columnId]
			{
				get { return m_Cells.FirstOrDefault(c => string.Equals(c.Column.ID, columnId, StringComparison.OrdinalIgnoreCase)); }
			}

			public GridCell GetByInternalColumnID(string internalId)
			{
				return m_Cells.FirstOrDefault(c => c.Column.InternalID == internalId);
			}

			public IEnumerator GetEnumerator() { return m_Cells.GetEnumerator(); }
		}

		public class GridCell
		{
			internal GridCell(GridColumn column, object value) { Column = column; Value = value is DBNull ? null : value; }
			public GridColumn Column { get; private set; }
			public object Value { get; private set; }
		}
	}
}
