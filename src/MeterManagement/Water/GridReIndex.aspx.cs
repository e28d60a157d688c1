/*
 * Declares the server controls of a page (form, label, two radio buttons, an edit box and a
 * navigation bar) as fields, and adds no behaviour of its own.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

using WelririxServerControls = Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{	
	public class GridReIndex : Welririx.UI.Web.Controls.Page 
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Welririx.UI.Web.Controls.Label lblMove;
		protected Welririx.UI.Web.Controls.RadioButton rbAbove;
		protected Welririx.UI.Web.Controls.RadioButton rbBelow;
		protected Welririx.UI.Web.Controls.EditBox refIndexNumber;
		protected Welririx.UI.Web.Controls.NavigationBar nbreindex;

		/// <summary>
		/// Empty, so loading this page runs nothing beyond what the base Page class does.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{	
			
		}
	}
}
