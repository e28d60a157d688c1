// Stand-in for the Welririx ERP web host: control values, and the binding of controls to component attributes
// ("CompListId.Property.Path") and of grids to component collections.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	internal static class ControlValues
	{
		public static object Get(Control control)
		{
			if (control is EditBox) return ((EditBox)control).Value;
			if (control is System.Web.UI.WebControls.CheckBox) return ((System.Web.UI.WebControls.CheckBox)control).Checked;
			if (control is DropDownBox) return ((DropDownBox)control).SelectedValue;
			if (control is Grid) return ((Grid)control).State;
			if (control is Tree) return ((Tree)control).Selection;
			if (control is System.Web.UI.WebControls.Label) return ((System.Web.UI.WebControls.Label)control).Text;
			return null;
		}

		public static Result Set(Control control, object value)
		{
			if (control == null) return new Result(null, 2, ResultSeverity.Error, "No control to set");
			if (control is EditBox) ((EditBox)control).Value = value;
			else if (control is System.Web.UI.WebControls.CheckBox) ((System.Web.UI.WebControls.CheckBox)control).Checked = value is bool && (bool)value;
			else if (control is DropDownBox) ((DropDownBox)control).SelectedValue = Converter.CastToString(value);
			else if (control is System.Web.UI.WebControls.Label)
				((System.Web.UI.WebControls.Label)control).Text = value is double ? ((double)value).ToString("0.##", CultureInfo.InvariantCulture) : Converter.CastToString(value);
			return Result.Success;
		}

		public static Result SetAttribute(Control control, string attribute, object value)
		{
			if (control == null) return new Result(null, 2, ResultSeverity.Error, "No control for " + attribute);
			if (attribute.ToLower() == "checked" || attribute == "Text") return Set(control, value);
			System.Web.UI.WebControls.WebControl web = control as System.Web.UI.WebControls.WebControl;
			if (web != null) web.Attributes[attribute] = Converter.CastToString(value);
			return Result.Success;
		}
	}

	internal static class Binder
	{
		/// <summary>Copies each bound control's value into its component attribute (before a user event).</summary>
		public static void ToComponents(Control view, VisualApplet applet)
		{
			foreach (IBindable control in WebHost.Descendants(view).OfType<IBindable>().Where(c => !string.IsNullOrEmpty(c.Bind) && !(c is Grid)))
			{
				object target;
				PropertyInfo property = Resolve(applet, control.Bind, out target);
				if (property == null || !property.CanWrite) continue;
				property.SetValue(target, Convert(ControlValues.Get((Control)control), property.PropertyType), null);
			}
		}

		/// <summary>Copies component attributes into the bound controls, and collections into bound grids.</summary>
		public static void FromComponents(Control view, VisualApplet applet)
		{
			foreach (IBindable control in WebHost.Descendants(view).OfType<IBindable>().Where(c => !string.IsNullOrEmpty(c.Bind)))
			{
				if (control is Grid)
				{
					FillGrid((Grid)control, Component(applet, control.Bind) as IEnumerable);
					continue;
				}
				object target;
				PropertyInfo property = Resolve(applet, control.Bind, out target);
				if (property != null) ControlValues.Set((Control)control, property.GetValue(target, null));
			}
		}

		private static object Component(VisualApplet applet, string compListId)
		{
			PropertyInfo compList = typeof(VisualApplet).GetProperty("CompList", BindingFlags.NonPublic | BindingFlags.Instance);
			return ((ComponentList)compList.GetValue(applet, null)).GetByID(compListId);
		}

		private static PropertyInfo Resolve(VisualApplet applet, string bind, out object target)
		{
			string[] path = bind.Split('.');
			target = Component(applet, path[0]);
			return Resolve(ref target, path.Skip(1).ToArray());
		}

		private static PropertyInfo Resolve(ref object target, string[] path)
		{
			PropertyInfo property = null;
			for (int i = 0; i < path.Length && target != null; i++)
			{
				property = target.GetType().GetProperty(path[i]);
				if (property == null) return null;
				if (i < path.Length - 1) target = property.GetValue(target, null);
			}
			return target == null ? null : property;
		}

		private static object Convert(object value, Type type)
		{
			Type inner = Nullable.GetUnderlyingType(type);
			if (inner != null)
				return value == null || (value is DateTime && (DateTime)value == DateTime.MinValue) || (value as string) == "" ? null : Convert(value, inner);
			if (type.IsEnum) return string.IsNullOrEmpty(value as string) ? Activator.CreateInstance(type) : Enum.Parse(type, (string)value);
			if (type == typeof(DateTime) && value is string)
			{
				DateTime date;
				return DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
			}
			if (type == typeof(int)) return Converter.CastToInt(value);
			if (type == typeof(string)) return Converter.CastToString(value);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>One row per item of the collection, one column per grid column (DataField = property path).</summary>
		private static void FillGrid(Grid grid, IEnumerable collection)
		{
			if (collection == null) return;
			DataTable table = new DataTable();
			GridColumn[] columns = grid.Columns.ToArray();
			foreach (GridColumn column in columns) table.Columns.Add(column.ID, typeof(object));
			foreach (object item in collection)
			{
				DataRow row = table.NewRow();
				foreach (GridColumn column in columns)
				{
					object target = item;
					PropertyInfo property = Resolve(ref target, (column.DataField ?? column.ID).Split('.'));
					row[column.ID] = property == null ? DBNull.Value : property.GetValue(target, null) ?? DBNull.Value;
				}
				table.Rows.Add(row);
			}
			grid.State.ClearData();
			grid.State.AddData(table, true);
		}
	}
}
