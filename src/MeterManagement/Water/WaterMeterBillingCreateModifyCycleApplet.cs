using System;
using System.Collections;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water 
{
	/// <summary>
	/// The WaterMeterBillingCreateModifyCycleApplet class is used to create
	/// or modify a reading cycle in a modal window.
	/// </summary>
	//---------------------------------------------------------------------		
	public class WaterMeterBillingCreateModifyCycleApplet : Welririx.UI.Web.ChildVisualApplet
	{
		//---------------------------------------------------------------------
		/// <summary>
		/// The string id that is used to access the ReadingCycle class
		/// </summary>
		//---------------------------------------------------------------------
		const string m_Cycle = "ReadingCycle";
		
		// State variable holding whether the cycle is being created or modified.
		private const string m_STATE_WaterMeterBillingCycleTask = "WaterMeterBillingCycleTask";
		//---------------------------------------------------------------------
		/// <summary>
		/// As any other applet, this applet has a main aspx page, located
		/// in the applet's page path; it is opened in the modal window.
		/// </summary>
		//---------------------------------------------------------------------
		protected override string PageUrl
		{
			// The page lives under the applet's PagePath, so moving the .aspx means changing this
			// path too.
			get
			{
				return this.PagePath + "/WaterMeterBillingCreateModifyCycle.aspx";
			}
		}
		/// <summary>
		/// Error codes.
		/// </summary>
		//---------------------------------------------------------------------
		public struct ResultCodesApplet
		{
			/// <summary>
			/// These values become the Code of Results raised by this applet. This applet itself
			/// raises only ComponentIsNullFromCompList.
			/// </summary>
			public static long ComponentIsNullFromCompList = 0;		
			public static long LoadError = 1;
			public static long ObjectIsNull = 2;
			public static long ComponentIsNull = 3;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Constructor WaterMeterBillingCreateModifyCycleApplet
		/// </summary>
		//---------------------------------------------------------------------
		public WaterMeterBillingCreateModifyCycleApplet()
		{}

		//---------------------------------------------------------------------
		/// <summary>
		/// Set the values of the CompList.
		/// </summary>
		//---------------------------------------------------------------------
		protected override Result SetDefaultValues()
		{
			// Base defaults run first. The cycle component is registered only when they succeed;
			// otherwise InitView and DefaultSaveRule find no "ReadingCycle" and report
			// ComponentIsNullFromCompList.
			Result Result = base.SetDefaultValues();
			
			if (Result.IsSuccess)
			{
			    // InitView and DefaultSaveRule fetch the component by the id m_Cycle, so both
			    // sides of this mapping must stay in step.
			    CompList.Add("Welririx.MeterManagement.Water.ReadingCycle", m_Cycle);
			}
			return Result;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// CleanUpStateSettings method of WaterMeterBillingCreateModifyCycleApplet
		/// </summary>
		//---------------------------------------------------------------------
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			
			// Clearing the task keeps a later opening of the window from inheriting the create or
			// modify mode of the previous one.
			ClearStateValue(WaterMeterBillingCreateModifyCycleApplet.m_STATE_WaterMeterBillingCycleTask); 
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Custom applet initialisation function.
		/// </summary>
		/// <returns>A success or error Result and parameter.</returns>
		//---------------------------------------------------------------------
		public Result 
		InitView(string sCode)
		{
			// This one-argument overload always works in Modify mode. It loads the cycle by code
			// and stores Modify, whatever the caller intends.
			Result Result = Result.Success;
			IReadingCycle Cycle = (IReadingCycle)CompList.GetByID(m_Cycle);
			
			if (Cycle != null)
			{
				Cycle.Code = sCode;
				// LoadByID looks the cycle up by the Code assigned just above.
				Result += Cycle.LoadByID();
			}
			else
			{
				Result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, 
					ResultSeverity.Error, "ReadingCycle component is null in InitView"); 
			}
			
			if(Result.IsSuccess)
			{
				// The window opens only when the load succeeded. A failed load returns the error
				// and shows no window.
				Result += OpenModalWindow(this.PageUrl,525,306, "Reading Cycle");
			}
			// The task is saved even if the load or the window failed, because InitialLoad and
			// DefaultSaveRule both read it back from state.
			SaveStateValue(WaterMeterBillingCreateModifyCycleApplet.m_STATE_WaterMeterBillingCycleTask, WaterMeterBillingCycleTask.Modify); 
			return Result;
		}

		
		//---------------------------------------------------------------------
		/// <summary>
		/// Custom applet initialisation function.
		/// </summary>
		/// <returns>A success or error Result and parameter.</returns>
		//---------------------------------------------------------------------
		public Result InitView(WaterMeterBillingCycleTask cTask, string sCode)
		{
			Result Result = Result.Success;
			// For Create no cycle is loaded and sCode is not used. The parent passes an empty
			// string in that case.
			if (cTask == WaterMeterBillingCycleTask.Modify)
			{
				IReadingCycle Cycle = (IReadingCycle)CompList.GetByID(m_Cycle);
				if (Cycle != null)
				{
					Cycle.Code = sCode;
					Result += Cycle.LoadByID();
				}
				else
				{
					Result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, 
						ResultSeverity.Error, "ReadingCycle component is null in InitView"); 
				}
			}
			
			if(Result.IsSuccess)
			{
				Result += OpenModalWindow(this.PageUrl,525,306, "Reading Cycle");
			}
			// The stored task later decides whether DefaultSaveRule calls CreateCycle or
			// ModifyCycle.
			SaveStateValue(WaterMeterBillingCreateModifyCycleApplet.m_STATE_WaterMeterBillingCycleTask, cTask); 
			return Result;
		}

		
		//---------------------------------------------------------------------
		/// <summary>
		/// This is the first method call.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		protected override Result InitialLoad()
		{
			Result Result = base.InitialLoad();
			
			if (Result.IsSuccess)
			{
				// The unit drop-down is filled on the first load only, in both create and modify
				// mode.
				Result += AddUnitOfMeasurementsToDropDown();
				
				// The cycle code cannot be changed when an existing cycle is modified.
				if((WaterMeterBillingCycleTask)GetStateValue(WaterMeterBillingCreateModifyCycleApplet.m_STATE_WaterMeterBillingCycleTask) == WaterMeterBillingCycleTask.Modify)
				{
					// The code is the key passed to LoadByID, so in Modify mode the box is
					// disabled to keep the loaded record's code fixed.
					EditBox ebCode = (EditBox)FindControl("ebCode");
					ebCode.Enabled = false;
				}
			}
			
			return Result;
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is event raised when OK button is clicked
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		public override Result DefaultSaveRule()
		{
			Result Result = Result.Success;
			
			WaterMeterBillingCycleTask Task = (WaterMeterBillingCycleTask)GetStateValue(WaterMeterBillingCreateModifyCycleApplet.m_STATE_WaterMeterBillingCycleTask);
			IReadingCycle Cycle = (IReadingCycle)CompList.GetByID(WaterMeterBillingCreateModifyCycleApplet.m_Cycle);
			
			if (Cycle != null)
			{
				// The selected unit is copied onto the cycle before both create and modify.
				Cycle.UnitOfMeasure = Converter.CastToString(GetControlValueContaining("ddUnitOfMeasure"));
				
				// A task that is neither Create nor Modify saves nothing and still reaches the
				// success path below.
				if(Task == WaterMeterBillingCycleTask.Create)
				{
					Result += Cycle.CreateCycle();
				}
				else if(Task == WaterMeterBillingCycleTask.Modify)
				{
					Result += Cycle.ModifyCycle();
				} 
			}
			else
			{
				Result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, 
					ResultSeverity.Error, "ReadingCycle component is null in DefaultSaveRule"); 
			}
			
			if (Result.IsSuccess)
			{
				// The window closes only on success. The task goes back to the parent's close
				// callback, which reads it as keys[0].
				Result += CloseModalView(true, new object[] {Task});
			}
			else 
			{
			    // Duplicate-code and changed-since-load errors are shown, logged and turned into
			    // success. The window then stays open without the framework seeing an error.
			    if (Result.Code == 6011) // Duplicate cycle code error
                {
                    DisplayMessage("DuplicateCycleCode");
                    Welririx.Core.ServerApplication.LogEntry("DefaultSaveRule", Result);
                    Result = Welririx.Core.Result.Success;
                }
                else if (Result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad) // Record Modified error
                {
                    DisplayMessage("RecordModified");
                    Welririx.Core.ServerApplication.LogEntry("DefaultSaveRule", Result);
                    Result = Welririx.Core.Result.Success;
                }
			}
			return Result;
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Fills the unit of measure drop down with the volume units.
		/// </summary>
		/// <returns>A success or error Result.</returns>
		//---------------------------------------------------------------------
		private Result AddUnitOfMeasurementsToDropDown()
		{
			Result Result = Result.Success;
			// If the drop-down is not on the page, nothing is added and success is returned.
			DropDownBox ddlControl = (DropDownBox)FindControl("ddUnitOfMeasure");
			if (ddlControl != null)
			{
				// Filter units of measurement by Volume since the parameters EstAmt and
				// ActAmt are of volume. The charges will be based on volume.
				System.Collections.IDictionary Units = Welririx.Core.ServerApplication.UnitsOfMeasureConfig.GetUnits("volume");
			
				// The unit key is used for both the first and second DropDownItem arguments.
				foreach (string Unit in Units.Keys)
				{
					ddlControl.Items.Add(new DropDownItem(Unit, Unit, ""));
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Shows a localised message. Nothing is shown when the string service is missing or the
		/// text comes back empty, and success is still returned.
		/// </summary>
		private Result DisplayMessage(string sMsgID)
		{  
			Result Result = Result.Success;
			string strText = null;
		  
			if (Welririx.Core.ServerApplication.Strings != null)
			{
				Result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strText, this, sMsgID);
			}
		  
			if (Result.IsSuccess && strText != null && strText.Length > 0)
			{
				Result += this.OpenMessageBox(strText);
			}
			return Result;
		}
		
	}
}
