// Stand-in for the Welririx ERP host framework (Welririx.UI.Web): client commands. Each is recorded for the
// browser (WebHost.Commands) and applied to the server-side view so the host example can show its effect.
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	public abstract class ClientCommand
	{
		public virtual Result Apply(VisualApplet applet) { return Result.Success; }
	}

	public class CmdSetFocus : ClientCommand
	{
		public string ControlId { get; private set; }
		public CmdSetFocus(string controlId) { ControlId = controlId; }
		public override string ToString() { return "focus " + ControlId; }
	}

	public class CmdSetValidationMsg : ClientCommand
	{
		public string ControlId { get; private set; }
		public string Message { get; private set; }
		public CmdSetValidationMsg(string controlId, string message) { ControlId = controlId; Message = message; }
		public override string ToString() { return "validation " + ControlId + ": " + Message; }
	}

	public class CmdSetInternalButtonDisabled : ClientCommand
	{
		public string NavBarId { get; private set; }
		public string ButtonId { get; private set; }
		public bool Disabled { get; private set; }

		public CmdSetInternalButtonDisabled(string navBarId, string buttonId, bool disabled)
		{
			NavBarId = navBarId; ButtonId = buttonId; Disabled = disabled;
		}

		public override Result Apply(VisualApplet applet)
		{
			NavigationBar bar = applet.FindControl(NavBarId) as NavigationBar;
			if (bar != null) bar.SetButtonDisabled(ButtonId, Disabled);
			return Result.Success;
		}

		public override string ToString() { return NavBarId + "." + ButtonId + (Disabled ? " disabled" : " enabled"); }
	}

	public abstract class TreeCommand : ClientCommand
	{
		public string TreeId { get; protected set; }
		public string NodeId { get; protected set; }

		public override Result Apply(VisualApplet applet)
		{
			Tree tree = applet.FindControl(TreeId) as Tree;
			if (tree != null) Apply(tree);
			return Result.Success;
		}

		protected abstract void Apply(Tree tree);
	}

	/// <summary>Removes the children of a node.</summary>
	public class CmdResetNode : TreeCommand
	{
		public CmdResetNode(string treeId, string nodeId) { TreeId = treeId; NodeId = nodeId; }
		protected override void Apply(Tree tree) { tree.RemoveChildren(NodeId); }
		public override string ToString() { return "reset node " + NodeId; }
	}

	public class CmdAddTreeNode : TreeCommand
	{
		public TreeNodeWeb Node { get; private set; }

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool expandParent)
		{
			TreeId = treeId; NodeId = parentNodeId; Node = node;
		}

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node) : this(treeId, parentNodeId, node, false) { }

		protected override void Apply(Tree tree) { tree.AddNode(NodeId, Node); }
		public override string ToString() { return "add node " + Node.NodeId + " '" + Node.Text + "' under " + NodeId; }
	}

	public class CmdAddTreeContextMenuCommands : TreeCommand
	{
		public MenuCommandCollection Commands { get; private set; }

		public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool replace, MenuCommandCollection commands)
		{
			TreeId = treeId; NodeId = nodeId; Commands = commands;
		}

		protected override void Apply(Tree tree) { tree.Menus[NodeId] = Commands; }

		public override string ToString()
		{
			return "menu " + NodeId + ": " + string.Join(", ", Commands.Cast<MenuCommand>().Select(c => c.Text));
		}
	}

	public class CmdTreeSetNodeText : TreeCommand
	{
		public string Text { get; private set; }
		public CmdTreeSetNodeText(string treeId, string nodeId, string text) { TreeId = treeId; NodeId = nodeId; Text = text; }
		protected override void Apply(Tree tree) { TreeNodeWeb node = tree.Find(NodeId); if (node != null) node.Text = Text; }
		public override string ToString() { return "node " + NodeId + " text '" + Text + "'"; }
	}

	public class CmdShowMessageBox : ClientCommand
	{
		public enum MessageBoxType { Information, Question }
		public enum MessageBoxButton { ButtonOK, ButtonYesNo }
	}
}
