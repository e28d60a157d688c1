// Stand-in for the Welririx ERP host framework (Welririx.Search): a search applet runs the search of the
// component in its CompList with the given criteria and its view's own search fields, and shows the rows in
// its grid; OK closes it with the grid's state.
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
	public class SearchApplet : ChildVisualApplet
	{
		private const string m_STATE_Criteria = "SearchCriteria";
		private const string m_STATE_RunAtOnce = "SearchRunAtOnce";

		public Result InitView(bool modal, bool runAtOnce, string url)
		{
			return InitView(modal, runAtOnce, url, new DBOperativeCollection());
		}

		public Result InitView(bool modal, bool runAtOnce, string url, DBOperativeCollection criteria)
		{
			SaveStateValue(m_STATE_Criteria, criteria);
			SaveStateValue(m_STATE_RunAtOnce, runAtOnce);
			return modal ? OpenModalWindow(url, 600, 400, "Search") : SetViewPage(url);
		}

		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			if (result.IsSuccess && (bool)GetStateValue(m_STATE_RunAtOnce))
				result += OnSearch();
			return result;
		}

		/// <summary>Runs the search: the criteria, and each filled search field (bound to a CommonID of the component) LIKE its text.</summary>
		public Result OnSearch()
		{
			Grid grid = FindGrid();
			Component component = (Component)CompList.GetByID(grid.Bind);
			string family = component.TablesProductFamily;
			DBOperativeCollection select = new DBOperativeCollection();
			DBOperativeCollection where = new DBOperativeCollection();
			GridColumn[] columns = grid.Columns.ToArray();
			foreach (GridColumn column in columns) select.Add(new IDOperativeByCommonID(family, column.DataField));
			foreach (IDOperativeByCommonID criterion in (DBOperativeCollection)GetStateValue(m_STATE_Criteria)) where.Add(criterion);
			foreach (EditBox box in WebHost.Descendants(WebHost.Windows.Last(w => w.Applet == this).View).OfType<EditBox>()
				.Where(b => !string.IsNullOrEmpty(b.Bind) && !string.IsNullOrEmpty(b.Text)))
			{
				where.Add(new IDOperativeByCommonID(family, box.Bind, ComparisonOperator.Like, box.Text + "%"));
			}
			CDBSchema schema = null;
			DataSource source = new DataSource();
			DataSet found = null;
			Result result = new SchemaLoader(CurrentUser.GetProvider()).GenerateSchemaByCommonID(family, grid.Bind, ref schema);
			if (result.IsSuccess) result += source.Init(schema, CurrentUser.GetProvider());
			if (result.IsSuccess) result += source.Select(select, where, ref found);
			if (result.IsSuccess)
			{
				DataTable table = found.Tables[0];
				for (int i = 0; i < columns.Length; i++) table.Columns[i].ColumnName = columns[i].ID;
				result += grid.State.AddData(table, true);
				foreach (object key in GetStateValue("SelectedKeys") as ArrayList ?? new ArrayList()) grid.State.SelectRowByKey(key, true);
			}
			return result;
		}

		/// <summary>Closes the search with the grid's state (its selected rows).</summary>
		public override Result DefaultOKRule()
		{
			return CloseModalView(true, FindGrid().State);
		}

		private Grid FindGrid()
		{
			return WebHost.Descendants(WebHost.Windows.Last(w => w.Applet == this).View).OfType<Grid>().FirstOrDefault();
		}
	}
}
