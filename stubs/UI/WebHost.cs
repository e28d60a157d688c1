// Stand-in for the Welririx ERP web host: it creates applets, opens their windows, reads the views' markup
// (code-behind class, runat="server" controls, Init and Load), binds controls to components, calls user events
// by name, and records message boxes and client commands for the browser (here the host example).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Xml;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	public class Window
	{
		public VisualApplet Applet { get; internal set; }
		public string Url { get; internal set; }
		public string Title { get; internal set; }
		public Control View { get; internal set; }
	}

	public class MessageBox
	{
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public bool IsQuestion { get; internal set; }
		internal EventDelegate OnClose;
		internal VisualApplet Applet;
	}

	public static class WebHost
	{
		private static readonly List<Window> m_Windows = new List<Window>();
		private static readonly List<MessageBox> m_Messages = new List<MessageBox>();
		private static readonly ArrayList m_Commands = new ArrayList();
		private static readonly ArrayList m_Errors = new ArrayList();
		private static readonly List<VisualApplet> m_PendingLoads = new List<VisualApplet>();
		private static readonly Dictionary<Control, VisualApplet> m_Hosted = new Dictionary<Control, VisualApplet>();
		private static readonly User m_User = new User();

		public static User CurrentUser { get { return m_User; } }
		/// <summary>Open windows, the active one last.</summary>
		public static List<Window> Windows { get { return m_Windows; } }
		/// <summary>Message boxes shown; a question waits in PendingQuestion for its answer.</summary>
		public static List<MessageBox> Messages { get { return m_Messages; } }
		public static MessageBox PendingQuestion { get; private set; }
		/// <summary>Client commands sent to the browser.</summary>
		public static ArrayList Commands { get { return m_Commands; } }
		/// <summary>Failed results of user events.</summary>
		public static ArrayList Errors { get { return m_Errors; } }
		public static string ViewsRoot { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views"); } }
		public static Window ActiveWindow { get { return m_Windows.LastOrDefault(); } }

		/// <summary>Forgets every window, message and command (a new browser session).</summary>
		public static void Reset()
		{
			m_Windows.Clear(); m_Messages.Clear(); m_Commands.Clear(); m_Errors.Clear();
			m_PendingLoads.Clear(); m_Hosted.Clear(); PendingQuestion = null;
		}

		public static object CreateByName(string fullName)
		{
			Type type = TypeFinder.Find(fullName);
			return type == null ? null : Activator.CreateInstance(type);
		}

		#region Applets
		/// <summary>Opens an applet the way a menu of the ERP does.</summary>
		public static VisualApplet Open(string typeName, params object[] args)
		{
			Result result = StartApplet(typeName, null, null, null, args);
			Record(result);
			return m_Windows.Select(w => w.Applet).LastOrDefault(a => a.GetType().FullName == typeName);
		}

		internal static Result StartApplet(string typeName, VisualApplet parent, EventDelegate onClose, ArrayList selectedKeys, object[] args)
		{
			VisualApplet applet = CreateByName(typeName) as VisualApplet;
			if (applet == null)
				return new Result(parent, 3, ResultSeverity.Error, "No applet " + typeName);
			applet.Parent = parent;
			applet.CloseDelegate = onClose;
			if (selectedKeys != null) applet.SaveStateValue("SelectedKeys", selectedKeys);
			Result result = applet.RunSetDefaultValues();
			if (result.IsSuccess)
				result += CallMethod(applet, "InitView", args ?? new object[0]);
			result += RunPendingLoads();
			return result;
		}

		/// <summary>Calls a user event (public method of the applet) by name, as a postback does.</summary>
		public static Result Invoke(VisualApplet applet, string method, params object[] args)
		{
			foreach (Window window in m_Windows.ToList()) Binder.ToComponents(window.View, window.Applet);
			Result result = CallMethod(applet, method, args);
			result += RunPendingLoads();
			foreach (Window window in m_Windows.ToList()) Binder.FromComponents(window.View, window.Applet);
			return result;
		}

		/// <summary>A user event of the active window; its failures are recorded in Errors.</summary>
		public static Result Event(string method, params object[] args)
		{
			Window window = ActiveWindow;
			Result result = Invoke(window.Applet, method, args);
			Record(result);
			return result;
		}

		/// <summary>Answers the pending question ("Yes" or "No").</summary>
		public static Result Answer(string answer)
		{
			MessageBox question = PendingQuestion;
			PendingQuestion = null;
			if (question == null || question.OnClose == null) return Result.Success;
			Result result = question.OnClose(answer);
			result += RunPendingLoads();
			foreach (Window window in m_Windows.ToList()) Binder.FromComponents(window.View, window.Applet);
			Record(result);
			return result;
		}

		private static void Record(Result result)
		{
			if (!result.IsSuccess) m_Errors.Add(result);
		}

		private static Result CallMethod(VisualApplet applet, string name, object[] args)
		{
			MethodInfo[] candidates = applet.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == name && m.ReturnType == typeof(Result)).ToArray();
			foreach (MethodInfo method in candidates)
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]) && !(args.Length == 1 && args[0] is object[]))
					return (Result)method.Invoke(applet, new object[] { args });
				if (parameters.Length == args.Length && parameters.Select((p, i) => Fits(p.ParameterType, args[i])).All(f => f))
					return (Result)method.Invoke(applet, args);
			}
			return new Result(applet, 4, ResultSeverity.Error, "No method " + name + " of " + applet.GetType().Name + " takes these arguments");
		}

		private static bool Fits(Type type, object arg)
		{
			return arg == null ? !type.IsValueType : type.IsInstanceOfType(arg);
		}

		private static Result RunPendingLoads()
		{
			Result result = Result.Success;
			while (m_PendingLoads.Count > 0 && result.IsSuccess)
			{
				VisualApplet applet = m_PendingLoads[0];
				m_PendingLoads.RemoveAt(0);
				result += applet.RunInitialLoad();
				foreach (Window window in m_Windows.Where(w => w.Applet == applet)) Binder.FromComponents(window.View, applet);
			}
			return result;
		}

		internal static IEnumerable<VisualApplet> HostedApplets(VisualApplet parent)
		{
			return m_Hosted.Values.Where(a => a.Parent == parent);
		}
		#endregion

		#region Windows and views
		internal static Result OpenWindow(VisualApplet applet, string url, string title, bool modal)
		{
			Control view;
			Result result = LoadView(applet, url, out view);
			if (!result.IsSuccess) return result;
			Controls.Page page = view as Controls.Page;
			m_Windows.Add(new Window { Applet = applet, Url = url, View = view, Title = title ?? (page != null ? page.HeaderTitle : null) });
			if (!m_PendingLoads.Contains(applet)) m_PendingLoads.Add(applet);
			return result;
		}

		internal static Result SwapView(VisualApplet applet, string containerId, string url)
		{
			Control container = FindControl(applet, containerId, false);
			if (container == null)
				return new Result(applet, 2, ResultSeverity.Error, "No container " + containerId);
			foreach (Control old in container.Controls.Cast<Control>().ToList()) RemoveHosted(old);
			container.Controls.Clear();
			Control view;
			Result result = LoadView(applet, url, out view);
			if (result.IsSuccess)
			{
				container.Controls.Add(view);
				Binder.FromComponents(view, applet);
			}
			return result;
		}

		internal static Result CloseWindow(VisualApplet applet, object[] args)
		{
			Window window = m_Windows.LastOrDefault(w => w.Applet == applet);
			if (window == null) return Result.Success;
			m_Windows.Remove(window);
			RemoveHosted(window.View);
			if (m_Windows.Any(w => w.Applet == applet))
			{
				if (args != null && args.Length > 0 && args[0] is string && applet.GetType().GetMethod((string)args[0], Type.EmptyTypes) != null)
					return CallMethod(applet, (string)args[0], new object[0]);
				return Result.Success;
			}
			applet.RunCleanUp();
			return applet.CloseDelegate != null ? applet.CloseDelegate(args) : Result.Success;
		}

		private static void RemoveHosted(Control view)
		{
			foreach (Control control in Descendants(view).ToList())
				m_Hosted.Remove(control);
		}

		internal static Result ShowMessage(VisualApplet applet, string title, string text, EventDelegate onClose, bool question)
		{
			MessageBox box = new MessageBox { Applet = applet, Title = title, Text = text, OnClose = onClose, IsQuestion = question };
			m_Messages.Add(box);
			if (question) PendingQuestion = box;
			return Result.Success;
		}

		/// <summary>Reads a view's markup: creates its code-behind class and its server controls, then raises Init and Load.</summary>
		private static Result LoadView(VisualApplet applet, string url, out Control view)
		{
			view = null;
			string path = Path.Combine(ViewsRoot, url.Replace('/', Path.DirectorySeparatorChar));
			if (!File.Exists(path))
				return new Result(applet, 2, ResultSeverity.Error, "No view " + url);
			string markup = File.ReadAllText(path);
			Match directive = Regex.Match(markup, "<%@\\s*(Page|Control)\\b[^%]*?Inherits=\"([^\"]+)\"[^%]*%>");
			bool isPage = Regex.IsMatch(markup, "<%@\\s*Page\\b");
			Type type = directive.Success ? TypeFinder.Find(directive.Groups[2].Value) : null;
			view = (Control)Activator.CreateInstance(type ?? (isPage ? typeof(Controls.Page) : typeof(UserControl)));
			XmlDocument document = new XmlDocument();
			document.LoadXml("<view xmlns:wx=\"urn:welririx\">" + Regex.Replace(markup, "<%.*?%>", "", RegexOptions.Singleline) + "</view>");
			AddControls(document.DocumentElement, view, view);
			foreach (string handler in new[] { "OnInit", "OnLoad" })
				view.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { EventArgs.Empty });
			Result result = Result.Success;
			foreach (UserControlContainer host in Descendants(view).OfType<UserControlContainer>().Where(c => !string.IsNullOrEmpty(c.Applet)).ToList())
				result += HostApplet(applet, host);
			return result;
		}

		/// <summary>Starts the applet that a container hosts and loads its view into the container.</summary>
		private static Result HostApplet(VisualApplet parent, UserControlContainer container)
		{
			VisualApplet child = CreateByName(container.Applet) as VisualApplet;
			if (child == null) return new Result(parent, 3, ResultSeverity.Error, "No applet " + container.Applet);
			child.Parent = parent;
			m_Hosted[container] = child;
			Result result = child.RunSetDefaultValues();
			result += CallMethod(child, "InitView", new object[0]);
			PropertyInfo pageUrl = child.GetType().GetProperty("PageUrl", BindingFlags.NonPublic | BindingFlags.Instance);
			Control view;
			result += LoadView(child, (string)pageUrl.GetValue(child, null), out view);
			if (result.IsSuccess)
			{
				container.Controls.Add(view);
				result += child.RunInitialLoad();
				Binder.FromComponents(view, child);
			}
			return result;
		}

		private static void AddControls(XmlNode node, Control parent, Control view)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element == null) continue;
				Control control = element.GetAttribute("runat") == "server" ? CreateControl(element) : null;
				if (control == null)
				{
					AddControls(element, parent, view);
					continue;
				}
				parent.Controls.Add(control);
				FieldInfo field = FindField(view.GetType(), control.ID);
				if (field != null && field.FieldType.IsInstanceOfType(control)) field.SetValue(view, control);
				AddControls(element, control, view);
				DropDownBox dropDown = parent as DropDownBox;
				if (dropDown != null && control is DropDownItem) dropDown.Items.Add((DropDownItem)control);
			}
		}

		private static FieldInfo FindField(Type type, string name)
		{
			for (; type != null && name != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (field != null) return field;
			}
			return null;
		}

		private static Control CreateControl(XmlElement element)
		{
			Type type = element.Prefix == "wx" ? typeof(Grid).Assembly.GetType("Welririx.UI.Web.Controls." + element.LocalName)
				: element.LocalName == "form" ? typeof(System.Web.UI.HtmlControls.HtmlForm) : null;
			if (type == null) return null;
			Control control = (Control)Activator.CreateInstance(type);
			foreach (XmlAttribute attribute in element.Attributes)
			{
				if (attribute.Name == "runat") continue;
				PropertyInfo property = type.GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (property == null || !property.CanWrite) continue;
				Type target = property.PropertyType;
				property.SetValue(control, target.IsEnum ? Enum.Parse(target, attribute.Value) : Convert.ChangeType(attribute.Value, target, System.Globalization.CultureInfo.InvariantCulture), null);
			}
			return control;
		}

		internal static IEnumerable<Control> Descendants(Control control)
		{
			foreach (Control child in control.Controls)
			{
				yield return child;
				foreach (Control grandChild in Descendants(child)) yield return grandChild;
			}
		}
		#endregion

		#region Controls
		/// <summary>The applet's area: the container that hosts it, else its top window's view.</summary>
		private static Control AreaOf(VisualApplet applet)
		{
			Control container = m_Hosted.Where(h => h.Value == applet).Select(h => h.Key).FirstOrDefault();
			if (container != null) return container;
			Window window = m_Windows.LastOrDefault(w => w.Applet == applet);
			return window == null ? null : window.View;
		}

		/// <summary>A control by ID or decorated name; with containing, by the end or a part of its decorated name.</summary>
		internal static Control FindControl(VisualApplet applet, string id, bool containing)
		{
			Control area = AreaOf(applet);
			if (area == null || string.IsNullOrEmpty(id)) return null;
			List<Control> controls = Descendants(area).Where(c => c.ID != null).ToList();
			return controls.FirstOrDefault(c => c.ID == id) ?? controls.FirstOrDefault(c => Decorate(area, c) == id)
				?? (containing ? controls.FirstOrDefault(c => Decorate(area, c).EndsWith(id)) ?? controls.FirstOrDefault(c => Decorate(area, c).Contains(id)) : null);
		}

		internal static string DecoratedName(VisualApplet applet, string id)
		{
			Control control = FindControl(applet, id, false);
			return control == null ? id : Decorate(AreaOf(applet), control);
		}

		private static string Decorate(Control area, Control control)
		{
			List<string> names = new List<string>();
			for (Control c = control; c != null && c != area; c = c.Parent)
				if (c.ID != null) names.Insert(0, c.ID);
			return string.Join("_", names);
		}

		internal static bool ValidatePage(VisualApplet applet)
		{
			bool valid = true;
			Control area = AreaOf(applet);
			foreach (EditBox box in area == null ? new EditBox[0] : Descendants(area).OfType<EditBox>().Where(b => b.Required && string.IsNullOrEmpty(b.Text)).ToArray())
			{
				m_Commands.Add(new CmdSetValidationMsg(box.ID, "A value is required."));
				valid = false;
			}
			return valid;
		}
		#endregion
	}
}
