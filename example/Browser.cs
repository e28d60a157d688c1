using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Example
{
	/// <summary>
	/// Plays the browser for the host stand-in: takes the user's actions, one a line, and shows what the page
	/// would show after each (windows, the active view's controls, grids, tree, message boxes, commands).
	/// </summary>
	public class Browser
	{
		private readonly TextWriter m_Out;
		/// <summary>
		/// These three counts say how many WebHost.Messages, Commands and Errors Show has already
		/// printed; Show skips that many and then sets each count to the list's current size, so
		/// each entry prints once.
		/// </summary>
		private int m_MessagesShown;
		private int m_CommandsShown;
		private int m_ErrorsShown;

		public Browser(TextWriter output) { m_Out = output; }

		public const string Help =
			"open <Applet> [args]      open an applet (short name in Welririx.MeterManagement.Water or full name)\n" +
			"set <control> <value>     type a value (then its OnChange event)\n" +
			"node <nodeId> | expand <nodeId>   pick or expand a tree node\n" +
			"menu <nodeId> <text>      pick a context menu command of a tree node\n" +
			"click <control>           press a button, link or navigation bar button\n" +
			"select <grid> <key>...    select grid rows by key (none: clear the selection)\n" +
			"delete <grid> <key>...    delete grid rows by key\n" +
			"cell <grid> <key> <col>   click a grid cell\n" +
			"rearrange <grid> <key>... drag the rows into this order\n" +
			"call <method> [args]      call a method of the active applet\n" +
			"answer Yes|No             answer the open question\n" +
			"close                     close the top window (its close box)\n" +
			"show | help | quit";

		/// <summary>Runs one action line; false on quit.</summary>
		public bool Run(string line)
		{
			// Quoted text stays one word with its quotes removed, e.g. set Street "Main St" gives
			// set, Street, Main St.
			string[] words = Split(line);
			if (words.Length == 0) return true;
			string verb = words[0].ToLower();
			string[] rest = words.Skip(1).ToArray();
			// Minimum words after the verb: cell needs grid, key and column (3); open, answer,
			// call, node, expand and menu need one; the rest need none, and Act reports what is
			// missing.
			int needed = verb == "cell" ? 3 : new[] { "open", "answer", "call", "node", "expand", "menu" }.Contains(verb) ? 1 : 0;
			if (rest.Length < needed) { m_Out.WriteLine(verb + " needs more words (help lists them)"); return true; }
			// Read before the switch, but only the default branch needs a window; open, answer and
			// call act through WebHost even when none is open.
			Window window = WebHost.ActiveWindow;
			switch (verb)
			{
				case "quit": return false;
				case "help": m_Out.WriteLine(Help); return true;
				case "show": break;
				case "open":
					// A name without a dot gets the namespace prefix, e.g. open RouteApplet opens
					// Welririx.MeterManagement.Water.RouteApplet; later words become ints when
					// they parse.
					string name = rest[0].Contains(".") ? rest[0] : "Welririx.MeterManagement.Water." + rest[0];
					WebHost.Open(name, rest.Skip(1).Select(Parse).ToArray());
					break;
				case "answer": WebHost.Answer(rest[0]); break;
				case "call": WebHost.Event(rest[0], rest.Skip(1).Select(Parse).ToArray()); break;
				default:
					// Any verb not handled above, including an unknown one, reaches Act, which
					// finds no case for an unknown verb; Show still runs afterwards.
					if (window == null) { m_Out.WriteLine("No window is open."); return true; }
					Act(window, verb, rest);
					break;
			}
			Show();
			return true;
		}

		private void Act(Window window, string verb, string[] rest)
		{
			// The first word after the verb names the control, looked up depth-first in the active
			// view; close and the tree verbs ignore it.
			Control control = Find(window.View, rest.Length > 0 ? rest[0] : "");
			// Tree verbs act on the first tree of the view, whatever their first word is.
			Tree tree = Descendants(window.View).OfType<Tree>().FirstOrDefault();
			Grid grid = control as Grid;
			if (verb == "close") { WebHost.Event("DefaultCloseRule"); return; }
			// Tree verbs need only a tree, the grid verbs need the named control to be a Grid, and
			// every other verb needs the named control to exist.
			if (verb == "menu" || verb == "node" || verb == "expand") { if (tree == null) { m_Out.WriteLine("This window has no tree"); return; } }
			else if (control == null) { m_Out.WriteLine("No control " + (rest.Length > 0 ? rest[0] : "")); return; }
			else if (grid == null && (verb == "select" || verb == "delete" || verb == "cell" || verb == "rearrange")) { m_Out.WriteLine(control.ID + " is not a grid"); return; }
			switch (verb)
			{
				case "set":
					// All remaining words, joined by single spaces, form the value, so multiword
					// values work without quotes.
					string value = string.Join(" ", rest.Skip(1));
					string onChange = null;
					bool isChecked = false;
					// System.Web's RadioButton derives from its CheckBox, so radio buttons also
					// take only true or false; isChecked is used by both the check box and radio
					// branches below.
					if (control is System.Web.UI.WebControls.CheckBox && !bool.TryParse(value, out isChecked)) { m_Out.WriteLine(control.ID + " takes true or false"); break; }
					if (control is DropDownBox && !((DropDownBox)control).Items.Any(i => i.Value == value)) { m_Out.WriteLine(control.ID + " has no item " + value); break; }
					if (control is EditBox) { ((EditBox)control).Text = value; onChange = ((EditBox)control).OnChange; }
					else if (control is Welririx.UI.Web.Controls.CheckBox) { ((Welririx.UI.Web.Controls.CheckBox)control).Checked = isChecked; onChange = ((Welririx.UI.Web.Controls.CheckBox)control).OnChange; }
					else if (control is Welririx.UI.Web.Controls.RadioButton) { Check((Welririx.UI.Web.Controls.RadioButton)control, window.View, isChecked); onChange = ((Welririx.UI.Web.Controls.RadioButton)control).OnChange; }
					else if (control is DropDownBox) { ((DropDownBox)control).SelectedValue = value; onChange = ((DropDownBox)control).OnChange; }
					// The OnChange handler runs after the value is stored, as on a postback;
					// controls without one raise no event.
					if (!string.IsNullOrEmpty(onChange)) WebHost.Event(onChange);
					break;
				case "node":
				case "expand":
					// The node id goes into Selection before the event so the handler can read
					// which node was acted on.
					tree.Selection = new TreeSelectionState { ActionNodeId = rest[0] };
					WebHost.Event(verb == "node" ? tree.OnNodeClick : tree.OnExpand);
					break;
				case "menu":
					// A node without menus yields an empty collection, so an unknown node or text
					// ends as "No such menu command".
					MenuCommand command = ((MenuCommandCollection)tree.Menus[rest[0]] ?? new MenuCommandCollection()).Cast<MenuCommand>()
						.FirstOrDefault(c => c.Text == string.Join(" ", rest.Skip(1)));
					if (command == null) { m_Out.WriteLine("No such menu command"); break; }
					// A ViewAccessId of 0 means no check; PrintNode lists commands with the same
					// filter.
					if (command.ViewAccessId != 0 && !WebHost.CurrentUser.HasAccess(command.ViewAccessId)) { m_Out.WriteLine("Access denied"); break; }
					tree.Selection = new TreeSelectionState { ActionNodeId = rest[0] };
					WebHost.Event(command.Handler);
					break;
				case "click":
					// Only buttons and text templates carry a command; other controls end as "does
					// nothing".
					string handler = control is Welririx.UI.Web.Controls.Button ? ((Welririx.UI.Web.Controls.Button)control).Command
						: control is TextTemplate ? ((TextTemplate)control).Command : null;
					if (control is System.Web.UI.WebControls.WebControl && !((System.Web.UI.WebControls.WebControl)control).Enabled) { m_Out.WriteLine(control.ID + " is disabled"); break; }
					if (string.IsNullOrEmpty(handler)) { m_Out.WriteLine(control.ID + " does nothing"); break; }
					Result clicked = WebHost.Invoke(window.Applet, handler);
					// The handler is tried with no arguments first; a "No method <handler> "
					// failure retries it with the control's ID as the argument.
					if (!clicked.IsSuccess && clicked.Message.StartsWith("No method " + handler + " ")) clicked = WebHost.Invoke(window.Applet, handler, control.ID);
					// Failures go to WebHost.Errors, so the next Show prints them as ERROR lines.
					if (!clicked.IsSuccess) WebHost.Errors.Add(clicked);
					break;
				case "select":
					// Select replaces the selection; with no keys it only clears it.
					grid.State.ClearSelections();
					foreach (string key in rest.Skip(1)) grid.State.SelectRowByKey(key, true);
					break;
				case "delete":
					grid.State.DeleteRowsByKey(rest.Skip(1).ToArray());
					if (!string.IsNullOrEmpty(grid.OnRowsDeleted)) WebHost.Event(grid.OnRowsDeleted);
					break;
				case "cell":
					GridColumn column = grid.Columns.FirstOrDefault(c => c.ID == rest[2]);
					if (column == null) { m_Out.WriteLine(grid.ID + " has no column " + rest[2]); break; }
					// The column's OnClick gets one argument, an array holding the parsed key,
					// e.g. cell Routes 12 Name passes an array containing int 12.
					WebHost.Event(column.OnClick, new object[] { new object[] { Parse(rest[1]) } });
					break;
				case "rearrange":
					if (grid.State.Data == null) { m_Out.WriteLine(grid.ID + " has no rows"); break; }
					DataTable table = grid.State.Data.Table;
					string[] keys = rest.Skip(1).ToArray();
					// Writes each row's 1-based place in the key list to the table's second
					// column; unlisted rows get 0. Keys B A over rows A, B, C give A=2, B=1, C=0.
					foreach (DataRow row in table.Rows)
						row[1] = Array.IndexOf(keys, Converter.CastToString(grid.State.KeyOf(row))) + 1;
					WebHost.Event(grid.OnRearrange);
					break;
			}
		}

		/// <summary>
		/// Imitates a radio group: checking clears every button in the view with the same
		/// GroupName; unchecking changes only this button.
		/// </summary>
		private static void Check(Welririx.UI.Web.Controls.RadioButton button, Control view, bool value)
		{
			if (value)
				foreach (Welririx.UI.Web.Controls.RadioButton other in Descendants(view).OfType<Welririx.UI.Web.Controls.RadioButton>().Where(r => r.GroupName == button.GroupName))
					other.Checked = false;
			button.Checked = value;
		}

		/// <summary>Prints what the browser shows now.</summary>
		public void Show()
		{
			// Window chain from first to last, each shown by its title or, without one, its URL.
			m_Out.WriteLine("== windows: " + string.Join(" > ", WebHost.Windows.Select(w => "[" + (w.Title ?? w.Url) + "]")));
			foreach (MessageBox box in WebHost.Messages.Skip(m_MessagesShown))
				m_Out.WriteLine("MESSAGE " + (box.Title != null ? "(" + box.Title + ") " : "") + box.Text + (box.IsQuestion ? "  [Yes/No]" : ""));
			m_MessagesShown = WebHost.Messages.Count;
			// Only validation commands are printed, but the count below moves past every command.
			foreach (object command in WebHost.Commands.Cast<object>().Skip(m_CommandsShown).Where(c => c is CmdSetValidationMsg))
				m_Out.WriteLine("VALIDATION " + command);
			m_CommandsShown = WebHost.Commands.Count;
			foreach (Result error in WebHost.Errors.Cast<Result>().Skip(m_ErrorsShown))
				m_Out.WriteLine("ERROR " + error);
			m_ErrorsShown = WebHost.Errors.Count;
			Window window = WebHost.ActiveWindow;
			if (window == null) return;
			// Only controls with an ID are printed; the parts that Visible excludes are shown by
			// their parent.
			foreach (Control control in Descendants(window.View).Where(c => c.ID != null && Visible(c)))
				Print(control);
		}

		private static bool Visible(Control control)
		{
			// Grid columns, drop-down items and menu commands appear in their grid header,
			// drop-down line or tree line.
			return !(control is GridColumn) && !(control is DropDownItem) && !(control is MenuCommand);
		}

		private void Print(Control control)
		{
			if (control is Tree)
			{
				Tree tree = (Tree)control;
				PrintNode(tree, tree.Root, 0);
				return;
			}
			if (control is Grid)
			{
				Grid grid = (Grid)control;
				GridState state = grid.State;
				m_Out.WriteLine("  grid " + grid.ID + ":");
				if (state.Data == null) return;
				// Hides a table column only when a grid column with the same ID is marked Hidden;
				// table columns without a grid column still show.
				DataColumn[] columns = state.Data.Table.Columns.Cast<DataColumn>().Where(c => !grid.Columns.Any(g => g.ID == c.ColumnName && g.Hidden)).ToArray();
				m_Out.WriteLine("    " + string.Join(" | ", columns.Select(c => c.ColumnName)));
				// Selection is matched by DataRow reference; selected rows print with a star.
				List<object> selected = state.SelectedRows.Cast<GridState.GridRow>().Select(r => (object)r.Row).ToList();
				// Rows come through the DataView, so its row order and filter apply.
				foreach (DataRowView view in state.Data)
					m_Out.WriteLine((selected.Contains(view.Row) ? "  * " : "    ") + string.Join(" | ", columns.Select(c => Text(view.Row[c]))));
				return;
			}
			string value = control is EditBox ? ((EditBox)control).Text
				: control is System.Web.UI.WebControls.CheckBox ? (((System.Web.UI.WebControls.CheckBox)control).Checked ? "[x]" : "[ ]")
				: control is DropDownBox ? ((DropDownBox)control).SelectedValue + "  (" + string.Join(", ", ((DropDownBox)control).Items.Select(i => i.Value)) + ")"
				: control is System.Web.UI.WebControls.Label ? ((System.Web.UI.WebControls.Label)control).Text
				: control is System.Web.UI.WebControls.Button ? ((System.Web.UI.WebControls.Button)control).Text
				: null;
			// Navigation bars never print; a control without a value prints only when it is
			// disabled.
			if (control is NavigationBar || value == null && !(control is System.Web.UI.WebControls.WebControl && !((System.Web.UI.WebControls.WebControl)control).Enabled)) return;
			bool disabled = control is System.Web.UI.WebControls.WebControl && !((System.Web.UI.WebControls.WebControl)control).Enabled;
			m_Out.WriteLine("  " + control.ID + " = " + value + (disabled ? "  (disabled)" : ""));
		}

		private void PrintNode(Tree tree, TreeNodeWeb node, int depth)
		{
			MenuCommandCollection menu = tree.Menus[node.NodeId] as MenuCommandCollection;
			// Children indent two spaces per level; + marks a node that may have children, - one
			// that cannot.
			m_Out.WriteLine("  " + new string(' ', depth * 2) + (node.MightHaveChildren ? "+ " : "- ") + node.Text + " (" + node.NodeId + ")"
				+ (menu != null ? "  menu: " + string.Join(", ", menu.Cast<MenuCommand>().Where(c => c.ViewAccessId == 0 || WebHost.CurrentUser.HasAccess(c.ViewAccessId)).Select(c => c.Text)) : ""));
			foreach (TreeNodeWeb child in node.Children) PrintNode(tree, child, depth + 1);
		}

		private static string Text(object value)
		{
			// DateTime.MinValue prints as empty; other dates print as yyyy-MM-dd.
			if (value is DateTime && (DateTime)value == DateTime.MinValue) return "";
			if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			// Up to two decimals, trailing zeros dropped: 3.14159 prints 3.14 and 2.0 prints 2.
			if (value is double) return ((double)value).ToString("0.##", CultureInfo.InvariantCulture);
			return Converter.CastToString(value);
		}

		public static Control Find(Control view, string id)
		{
			// First match in pre-order, or null.
			return Descendants(view).FirstOrDefault(c => c.ID == id);
		}

		/// <summary>
		/// Lazy pre-order walk of all nested controls, not including the control itself.
		/// </summary>
		public static IEnumerable<Control> Descendants(Control control)
		{
			foreach (Control child in control.Controls)
			{
				yield return child;
				foreach (Control grandChild in Descendants(child)) yield return grandChild;
			}
		}

		private static object Parse(string word)
		{
			int i;
			// "42" becomes int 42; "4.5" and other words stay strings.
			return int.TryParse(word, out i) ? (object)i : word;
		}

		private static string[] Split(string line)
		{
			// A null line gives no words; "" yields an empty word.
			return System.Text.RegularExpressions.Regex.Matches(line ?? "", "\"([^\"]*)\"|(\\S+)").Cast<System.Text.RegularExpressions.Match>()
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Browser browser = new Browser(Console.Out);
			Console.WriteLine("Water meter billing routes. Type help for the actions.");
			// The main applet opens before any input is read.
			browser.Run("open WaterMeterBillingMainApplet");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				// Lines starting with # are skipped without echo, so input files can hold notes.
				if (line.StartsWith("#")) continue;
				// Echoes the input so the transcript shows each action above its result.
				Console.WriteLine("> " + line);
				// The loop ends on quit or at end of input; the exit code is 0 either way.
				if (!browser.Run(line)) break;
			}
			return 0;
		}
	}
}
