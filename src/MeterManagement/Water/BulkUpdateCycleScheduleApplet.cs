using System;
using System.Xml.XPath;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.MeterManagement.Water;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

using WelririxServerControls = Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{
	//---------------------------------------------------------------------
	/// <summary>
	/// The BulkUpdateCycleScheduleApplet class is used to bulk update next scheduled date of routes in
	/// a cycle.
	/// It extends the Welririx.UI.Web.ChildVisualApplet class, which is the base class used to create
	/// child applets that run inside a modal window.
	/// </summary>
	//---------------------------------------------------------------------
	public class BulkUpdateCycleScheduleApplet : ChildVisualApplet
	{
		//---------------------------------------------------------------------
		/// <summary>
		/// The string id that is used to access the ReadingCycle object.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_READINGCYCLE = "ReadingCycle";

		//---------------------------------------------------------------------
		/// <summary>
		/// The moniker that is used to instantiate an object of ReadingCycle (COMMON) class.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_READINGCYCLEMONIKER = "Welririx.MeterManagement.Water.ReadingCycle";
		
	    //---------------------------------------------------------------------
		/// <summary>
		/// The string id that is used to access the Route object.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ROUTE = "Route";

		//---------------------------------------------------------------------
		/// <summary>
		/// The moniker that is used to instantiate an object of Route (COMMON) class.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ROUTEMONIKER = "Welririx.MeterManagement.Water.Route";
		
		//---------------------------------------------------------------------
		/// <summary>
		/// The (local path) name of the page that is opened in the modal window
		/// that belongs to this applet.
		/// This is the name used to open the actual view.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_SETNEXTSCHED_Page = "BulkUpdateCycleSchedule.aspx";

		//---------------------------------------------------------------------
		/// <summary>
		/// The height used when the actual view (m_SETNEXTSCHED_Page) is opened.
		/// </summary>
		//---------------------------------------------------------------------
		private const int m_iHEIGHT = 350;

		//---------------------------------------------------------------------
		/// <summary>
		/// The width used when the actual view (m_SETNEXTSCHED_Page) is opened.
		/// </summary>
		//---------------------------------------------------------------------
		private const int m_iWIDTH = 440;

		//---------------------------------------------------------------------
		/// <summary>
		/// As any other applet, this applet has a main aspx page, located
		/// in the applet's page path; it is opened in the modal window.
		/// </summary>
		//---------------------------------------------------------------------
		protected override string PageUrl
		{
			get
			{
				return this.PagePath + "/" + m_SETNEXTSCHED_Page;
			}
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Set the values of the CompList.
		/// </summary>
		//---------------------------------------------------------------------
		protected override Result SetDefaultValues()
		{
			Result Result = Result.Success;
			// The base defaults come first, and the components are added only if that succeeded.
			Result += base.SetDefaultValues();
			
			// Add the common components to the CompList.
			if (Result.IsSuccess)
			{
				// CompList.Add takes the moniker and the id. The components are fetched later by
				// that id with GetByID.
				CompList.Add(m_READINGCYCLEMONIKER, m_READINGCYCLE);
				CompList.Add(m_ROUTEMONIKER, m_ROUTE);
			}
			return Result;
		}

	
		//---------------------------------------------------------------------
		/// <summary>
		/// Method to clean up the State settings and General properties saved by this applet.
		/// </summary>
		//---------------------------------------------------------------------
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// This is the first method call; it performs the base initial load.
		/// </summary>
		/// <returns>A success or error Result.</returns>
		//---------------------------------------------------------------------
		protected override Result InitialLoad()
		{
			Result Result = Result.Success;
			
			Result += base.InitialLoad();
			
			return Result;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Custom applet initialisation function.
		/// </summary>
		/// <param name="p_sCycle">The code of the selected reading cycle.</param>
		/// <returns>A success or error Result and parameter.</returns>
		//---------------------------------------------------------------------
		public Result
		InitView(string p_sCycle)
		{
			Result Result = Result.Success;
			
			IReadingCycle rCycle = CompList.GetByID(m_READINGCYCLE) as IReadingCycle;
			if(rCycle != null)
			{
				// A blank or whitespace-only code shows "Cycle is not selected" without loading
				// anything.
				if(!string.IsNullOrEmpty(p_sCycle.Trim()))
				{
					rCycle.Code = p_sCycle;
					rCycle.ProcessCollectionsRecursively = true;
					// This result is assigned, not added, so it replaces the earlier Success.
					Result = rCycle.LoadByKey();
					if(Result.IsSuccess && !Result.IsNoDataFound)
					{
						if(rCycle.HasRouteChildren)
						{
							// The window opens only for a cycle that exists and has routes. Every
							// other case shows exactly one message box instead.
							Result += OpenModalWindow(this.PageUrl,m_iWIDTH,m_iHEIGHT, "Set Next Scheduled Date");
						}
						else
						{
							Result += this.OpenMessageBox("No route is found in the selected cycle");
						}
					}
					else if(Result.IsNoDataFound)
					{
						Result += this.OpenMessageBox("Invalid Reading Cycle");
					}
				}
				else
				{
					Result += this.OpenMessageBox("Cycle is not selected");
				}
			}
			else
			{
				Result += this.OpenMessageBox("Cannot create ReadingCycle Object");
			}
			
			return Result;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Event method that handles the Click Event of OK Button
		/// </summary>
		/// <returns>A success or error Result and parameter.</returns>
		//---------------------------------------------------------------------
		public Result
		OnUpdateCycleScheduleDate()
		{
			Result Result = Result.Success;
			
			IRouteCollection rtcol = (IRouteCollection)this.NewComponent("Welririx.MeterManagement.Water.RouteCollection", this.CurrentUser);
			object[] objParams = new object[1];
			
			if(rtcol != null)
			{
				IReadingCycle rCycle = CompList.GetByID(m_READINGCYCLE) as IReadingCycle;
				// This component holds the date entered in the window. That same
				// NextScheduledDateTime is written to every route of the cycle.
				IRoute route = CompList.GetByID(m_ROUTE) as IRoute ;
				if(rCycle != null && route !=null)
				{
					rtcol.ReadingCycle = rCycle.Code;
					
					Result += rtcol.Load();
					
					if(Result.IsSuccess && !Result.IsNoDataFound)
					{
						// objParams[0] is set only when the routes loaded. If the cycle has no
						// routes, nothing is updated and the window closes with a null parameter.
						objParams[0] = rCycle.Code;
						// A single named transaction on the cycle covers every route update, so
						// either all routes take the new date or none do.
						Result = rCycle.BeginTransaction("BulkUpdateRoutes");
						try
						{
							// The loop stops at the first failed load or update. The unsuccessful
							// Result then leads to the rollback below.
							foreach(IRoute rt in rtcol)
							{
								if(!Result.IsSuccess)
									break;
									
								IRoute modRouteObj = (IRoute)this.NewComponent(m_ROUTEMONIKER, this.CurrentUser);
								if(modRouteObj != null)
								{
									modRouteObj.RouteKey = rt.RouteKey;
									Result = modRouteObj.LoadByKey();
									// A route not found on reload is skipped. Result stays
									// successful, so the batch goes on.
									if(Result.IsSuccess && !Result.IsNoDataFound)
									{
										modRouteObj.NextScheduledDateTime = route.NextScheduledDateTime;
										Result = modRouteObj.Update();
									}										
								}
								else
								{
									Result += this.OpenMessageBox("Cannot create Route Object");
									break;
								}
							}
							if(Result.IsSuccess)
							{
								Result += rCycle.CommitTransaction("BulkUpdateRoutes");
							}
							else
							{
								Result += rCycle.RollBackTransaction("BulkUpdateRoutes");								
							}
						}
						catch(Exception e)
						{
							// An exception rolls the batch back and becomes an error Result with
							// its message, so the caller gets a failed Result instead of the
							// exception.
							Result += rCycle.RollBackTransaction("BulkUpdateRoutes");
							Result += new Result(0L, ResultSeverity.Error, e.Message);
						}
					}
				}
				else
				{
					Result += this.OpenMessageBox("Cannot retrieve CompList object");
				}
			}
			else
			{
				Result += this.OpenMessageBox("Cannot create RouteCollection Object");
			}
			
			
			// The window closes only on full success. Otherwise it stays open with the message box
			// or error.
			if(Result.IsSuccess)
			{
				Result += CloseModalView(objParams);
			}
			return Result;
		}
		
	}
}
