// Stand-in for the Welririx ERP host framework (Welririx.UI.Web): the applet base classes that the host
// drives (component list, state, views, child applets, message boxes, client commands).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
	public enum PageValidationMode { None, SupportFocusError, ExcludeButtonsAndNonCausingTextBoxValidators }

	/// <summary>The signed-in user; granted access ids are the setting WELRIRIX_ACCESS (comma separated).</summary>
	public class User
	{
		public bool HasAccess(int viewAccessId)
		{
			return ServerApplication.Setting("WELRIRIX_ACCESS", "29254,33301,33302,47365").Split(',')
				.Select(s => s.Trim()).Contains(viewAccessId.ToString());
		}

		public DataProvider GetProvider()
		{
			return Db.Provider;
		}
	}

	public class AppletContext
	{
		public User CurrentUser { get { return WebHost.CurrentUser; } }
	}

	/// <summary>Handle of a child applet hosted in a view.</summary>
	public class VisualDelegate
	{
		public VisualApplet Applet { get; set; }
	}

	/// <summary>The components of an applet by id.</summary>
	public class ComponentList
	{
		private readonly Dictionary<string, object> m_Items = new Dictionary<string, object>();

		public Result Add(string moniker, string id)
		{
			object component = WebHost.CreateByName(moniker);
			if (component == null)
				return new Result(this, 3, ResultSeverity.Error, "No component " + moniker);
			m_Items[id] = component;
			return Result.Success;
		}

		public object GetByID(string id)
		{
			object component;
			return m_Items.TryGetValue(id, out component) ? component : null;
		}
	}

	/// <summary>Client side of the applet's page: commands are recorded for the browser and applied to the view.</summary>
	public class ClientPage
	{
		private readonly VisualApplet m_Applet;

		public ClientPage(VisualApplet applet) { m_Applet = applet; }

		public Result AddCommand(ClientCommand command)
		{
			WebHost.Commands.Add(command);
			return command.Apply(m_Applet);
		}
	}

	public class VisualApplet
	{
		private readonly Dictionary<string, object> m_State = new Dictionary<string, object>();
		private readonly ComponentList m_CompList = new ComponentList();

		public VisualApplet Parent { get; internal set; }
		public EventDelegate CloseDelegate { get; internal set; }
		public bool IsClean { get; set; }
		public PageValidationMode PageValidationMode { get; set; }

		protected virtual string PageUrl { get { return null; } }
		protected string PagePath { get { return "MeterManagement/Water"; } }
		protected ComponentList CompList { get { return m_CompList; } }
		protected User CurrentUser { get { return WebHost.CurrentUser; } }
		protected AppletContext Context { get { return new AppletContext(); } }
		public ClientPage Page { get { return new ClientPage(this); } }

		protected virtual Result SetDefaultValues() { return Result.Success; }
		protected virtual void CleanUpStateSettings() { }
		protected virtual Result InitialLoad() { return Result.Success; }
		public virtual Result InitView() { return Result.Success; }
		public virtual Result DefaultSaveRule() { return Result.Success; }
		public virtual Result DefaultOKRule() { return Result.Success; }
		public virtual Result GridRearrangeClosed(params object[] args) { return Result.Success; }

		internal Result RunSetDefaultValues() { return SetDefaultValues(); }
		internal Result RunInitialLoad() { return InitialLoad(); }
		internal void RunCleanUp() { CleanUpStateSettings(); }

		#region State
		public Result SaveStateValue(string key, object value) { m_State[key] = value; return Result.Success; }
		public object GetStateValue(string key) { object v; return m_State.TryGetValue(key, out v) ? v : null; }
		public void ClearStateValue(string key) { m_State.Remove(key); }
		#endregion

		#region Components
		public object NewComponent(string moniker) { return WebHost.CreateByName(moniker); }
		public object NewComponent(string moniker, User user) { return WebHost.CreateByName(moniker); }
		#endregion

		#region Views
		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			return WebHost.OpenWindow(this, url, title, true);
		}

		public Result SetViewPage(string url)
		{
			return WebHost.OpenWindow(this, url, null, false);
		}

		public Result SwapView(string containerId, string url)
		{
			return WebHost.SwapView(this, containerId, url);
		}

		public Result CloseModalView(bool refresh, params object[] args) { return WebHost.CloseWindow(this, args); }
		public Result CloseModalView(params object[] args) { return WebHost.CloseWindow(this, args); }
		public Result CloseView(bool refresh, object[] args) { return WebHost.CloseWindow(this, args); }
		public Result DefaultCloseRule() { return WebHost.CloseWindow(this, new object[0]); }
		#endregion

		#region Child applets
		public Result CallChildApplet(string moniker, EventDelegate onClose, params object[] args)
		{
			return WebHost.StartApplet(moniker, this, onClose, null, args);
		}

		/// <summary>Opens a child applet with the keys to select in it first.</summary>
		public Result CallChildApplet(string moniker, EventDelegate onClose, ArrayList selectedKeys, params object[] args)
		{
			return WebHost.StartApplet(moniker, this, onClose, selectedKeys, args);
		}

		public Result CallChildApplet(VisualDelegate child, string methodName, params object[] args)
		{
			return WebHost.Invoke(child.Applet, methodName, args);
		}

		public VisualDelegate FindChild(string moniker)
		{
			Type type = TypeFinder.Find(moniker);
			VisualApplet child = WebHost.HostedApplets(this).FirstOrDefault(a => type != null && type.IsInstanceOfType(a));
			return child == null ? null : new VisualDelegate { Applet = child };
		}
		#endregion

		#region Messages
		public Result OpenMessageBox(string message)
		{
			return WebHost.ShowMessage(this, null, message, null, false);
		}

		public Result OpenMessageBox(string title, string message, ClientPage page)
		{
			return WebHost.ShowMessage(this, title, message, null, false);
		}

		public Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate onClose, CmdShowMessageBox.MessageBoxButton buttons)
		{
			return WebHost.ShowMessage(this, null, message, onClose, true);
		}

		public Result OpenErrorBox(Result result)
		{
			return WebHost.ShowMessage(this, "Error", result.Message, null, false);
		}
		#endregion

		#region Controls
		public Control FindControl(string id) { return WebHost.FindControl(this, id, false); }

		public string GetDecoratedName(string id) { return WebHost.DecoratedName(this, id); }

		public object GetControlValue(string id) { return ControlValues.Get(FindControl(id)); }

		public Result SetControlValue(string id, object value) { return ControlValues.Set(FindControl(id), value); }

		public object GetControlValueContaining(string idPart) { return ControlValues.Get(WebHost.FindControl(this, idPart, true)); }

		public Result SetControlValueContaining(string idPart, object value)
		{
			return ControlValues.Set(WebHost.FindControl(this, idPart, true), value);
		}

		public Result SetControlAttribute(string id, string attribute, object value)
		{
			return ControlValues.SetAttribute(FindControl(id), attribute, value);
		}

		public Result SetControlAttributeContaining(string idPart, string attribute, string value)
		{
			return ControlValues.SetAttribute(WebHost.FindControl(this, idPart, true), attribute, value);
		}

		public bool ValidatePageControls()
		{
			return WebHost.ValidatePage(this);
		}

		/// <summary>Deletes from the collection of CompList id the rows that the grid reports deleted.</summary>
		public Result DeleteGridRows(GridState state, string compListId)
		{
			object collection = CompList.GetByID(compListId);
			MethodInfo delete = collection == null ? null : collection.GetType().GetMethod("DeleteByKeys");
			if (delete == null)
				return new Result(this, 3, ResultSeverity.Error, "No collection " + compListId);
			return (Result)delete.Invoke(collection, new object[] { state.DeletedKeys });
		}
		#endregion
	}

	public class ChildVisualApplet : VisualApplet
	{
	}
}
