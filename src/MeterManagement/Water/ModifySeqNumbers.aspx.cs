using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Xml.XPath;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.MeterManagement.Water
{
	//-------------------------------------------------------------------------
	/// <summary>
	/// Generated Page class for ModifySeqNumbers.aspx.
	/// </summary>
	//-------------------------------------------------------------------------
	public class ModifySeqNumbers : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button btnSave;
		protected Welririx.UI.Web.Controls.Button btnSpacer;
		protected Welririx.UI.Web.Controls.Button btnClose;

		/// <summary>
		/// Page Load event handler.
		/// </summary>
		//---------------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Overridden OnInit. Please, wire all event raising controls here. Example:
		/// this.MyButton.Click += new System.EventHandler(this.MyButton_Click);.
		/// Please, avoid manually generated web form code.
		/// </summary>
		//---------------------------------------------------------------------
		protected override void OnInit(System.EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// any later page event is raised.
			base.OnInit(e);
		}

		/// <summary>
		/// Method needed for Designer support. Modify method contents using
		/// the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//Designer wire-up of generated event handlers...
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// The applet reads and writes these controls by id, not through these fields. Its handlers
		/// use the From/To box pairs, the increment, start and interval boxes, and btnIndexAll,
		/// btnIncrementAll and btnResequenceAll as ids. Renaming a control breaks that lookup.
		/// </summary>
		protected Welririx.UI.Web.Controls.TextTemplate ttIndexLink;
		protected Welririx.UI.Web.Controls.EditBox ebIncrementSeqBy;
		protected Welririx.UI.Web.Controls.TextTemplate ttIncrement;
		protected Welririx.UI.Web.Controls.EditBox ebStartSeqAt;
		protected Welririx.UI.Web.Controls.EditBox ebIncrementReSeqBy;
		protected Welririx.UI.Web.Controls.TextTemplate ttResequence;
		protected Welririx.UI.Web.Controls.Button btnIndexAll;
		protected Welririx.UI.Web.Controls.Button btnIncrementAll;
		protected Welririx.UI.Web.Controls.Button btnResequenceAll;
		protected Welririx.UI.Web.Controls.EditBox ebFromIndexNumIndex;
		protected Welririx.UI.Web.Controls.EditBox ebToIndexNumIndex;
		protected Welririx.UI.Web.Controls.EditBox ebFromIndexNumIncrement;
		protected Welririx.UI.Web.Controls.EditBox ebToIndexNumIncrement;
		protected Welririx.UI.Web.Controls.EditBox ebFromIndexNumResequence;
		protected Welririx.UI.Web.Controls.EditBox ebToIndexNumResequence;
		protected Welririx.UI.Web.Controls.GroupArea grpIndex;
		protected Welririx.UI.Web.Controls.GroupArea grpIncrement;
		protected Welririx.UI.Web.Controls.GroupArea grpImageIndex;
		protected Welririx.UI.Web.Controls.GroupArea grpImageIncrement;
		protected Welririx.UI.Web.Controls.GroupArea grpImageResequence;
		protected Welririx.UI.Web.Controls.GroupArea grpResequence;
	}
}
