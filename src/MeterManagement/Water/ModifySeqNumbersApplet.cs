using System;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;


namespace Welririx.MeterManagement.Water
{
	//---------------------------------------------------------------------
	/// <summary>
	/// The ModifySeqNumbersApplet class is used to populate the Modify Sequence
	/// Numbers screen which is used to modify the grid reference number of RouteAddresses.
	/// It extends the ChildVisualApplet class, which is the base class used to
	/// create child applets that run inside a modal window.
	/// </summary>
	//-------------------------------------------------------------------------
	public class ModifySeqNumbersApplet : ChildVisualApplet
	{
		//---------------------------------------------------------------------
		/// <summary>
		/// The RouteAddresses ID value.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_RouteAddressesMoniker = "Welririx.MeterManagement.Water.RouteAddresses";

		//---------------------------------------------------------------------
		/// <summary>
		/// The RouteAddressesCollection ID value.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_RouteAddressesCollectionMoniker = "Welririx.MeterManagement.Water.RouteAddressesCollection";

		//---------------------------------------------------------------------
		/// <summary>
		/// The Modify Sequence Number Route Addresses name used to store and access object in CompList.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ModifySeqNumberRA = "ModifySequenceNumberRA";
		
		//---------------------------------------------------------------------
		/// <summary>
		/// The Modify Sequence Number Route Addresses Collection name used to store and access object in CompList.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ModifySeqNumberRC = "ModifySequenceNumberRC";
		
		//---------------------------------------------------------------------
		/// <summary>
		/// The initialization contextkey with route key value.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_sRouteKey = "RouteKey";

		//---------------------------------------------------------------------
		/// <summary>
		/// Constant string for message when Starting Index is zero.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ZEROStartingIndex = "ZEROStartingIndex";

		//---------------------------------------------------------------------
		/// <summary>
		/// Constant string for message when Ending Index is zero.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ZEROEndingIndex = "ZEROEndingIndex";
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Constant string for message when Increment by is zero.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ZEROIncrementSeqBy = "ZEROIncrementSeqBy";
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Constant string for message when Start Sequence at Index is zero.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_ZEROStartSeqAt = "ZEROStartSeqAt";
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Constant string for message when Starting Index is greater than Ending Index.
		/// </summary>
		//---------------------------------------------------------------------
		private const string m_GREATERStartIndex = "GREATERStartIndex";
		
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
				return this.PagePath + "/ModifySeqNumbers.aspx";
			}
		}

		#region

		//---------------------------------------------------------------------
		/// <summary>
		/// The constructor for the ModifySeqNumbersApplet class.
		/// </summary>
		//---------------------------------------------------------------------
		public ModifySeqNumbersApplet()
		{
		}

		#endregion

		#region overridden methods

		//---------------------------------------------------------------------
		/// <summary>
		/// Cleans up the State store.
		/// </summary>
		//---------------------------------------------------------------------
		protected override void CleanUpStateSettings()
		{
			// The route key is kept in state between requests, so it is cleared here together with
			// the base settings.
			ClearStateValue(m_sRouteKey);
			base.CleanUpStateSettings();
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// This view method is used to bring the applet in a default view.
		///
		/// This method is usually used when the method applet is called
		/// with no context (displayed from a menu command, eg.).
		/// </summary>
		//---------------------------------------------------------------------
		public override Result InitView()
		{
			return base.InitView();
		}

		#endregion

		#region custom methods

		//---------------------------------------------------------------------
		/// <summary>
		/// Custom applet initialisation function.
		/// </summary>
		/// <returns>A success or error Result and parameter.</returns>
		//---------------------------------------------------------------------
		public Result InitView(int p_RouteKey) 
		{
			Result Result = Result.Success;
			
			// The key is saved as a string. Every handler reads it back with Converter.CastToInt
			// before working on the route.
			SaveStateValue(m_sRouteKey, p_RouteKey.ToString());
			// The window opens 620 wide and 550 high.
			Result = OpenModalWindow(PageUrl, 620, 550, "Modify Sequence Numbers");

			return Result;
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Set the values of the CompList and StateList.
		/// </summary>
		//---------------------------------------------------------------------
		protected override Result SetDefaultValues()
		{
			Result Result = base.SetDefaultValues();

			// Add the common components to the CompList.
			if (Result.IsSuccess)
			{
				// One RouteAddresses and one RouteAddressesCollection are made per applet and
				// fetched again by these ids.
				CompList.Add(m_RouteAddressesMoniker, m_ModifySeqNumberRA);
				CompList.Add(m_RouteAddressesCollectionMoniker, m_ModifySeqNumberRC);
			}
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
			Result Result = Result.Success;
			
			Result = base.InitialLoad();
			if(!Result.IsSuccess)
			{
				Result += new Result(this,
					ResultCodesApplet.FAILOperation,
					ResultSeverity.Error,
					@"Initial Load failed.");
			}
			return Result;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// This method sets the default range of the index type selected.
		/// Min will set to the minimum index number of the selected route
		/// while Max will set to maximum index number of the selected route.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		public Result OnClickIndexAll(string p_ClickId)
		{
			Result Result = Result.Success;
			// p_ClickId is the id of the clicked button, and each button fills only its own
			// From/To pair. Any other id changes nothing and returns success.
			if(p_ClickId == "btnIndexAll") 
			{

				Result += SetMinMaxValue("ebFromIndexNumIndex", "ebToIndexNumIndex");
			}
			else if(p_ClickId == "btnIncrementAll")
			{
				Result += SetMinMaxValue("ebFromIndexNumIncrement", "ebToIndexNumIncrement");
			}
			else if(p_ClickId == "btnResequenceAll")
			{
				Result += SetMinMaxValue("ebFromIndexNumResequence", "ebToIndexNumResequence");
			}
			
			// A failure in SetMinMaxValue gets one extra error naming this step.
			if(!Result.IsSuccess)
			{
				Result += new Result(this,
					ResultCodesApplet.FAILOperation,
					ResultSeverity.Error,
					@"Set Control Value failed.");
			}

			
			return Result;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is for modifying sequence numbers to the same index number.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		public Result OnIndexClick()
		{
			Result Result = Result.Success;
			
			int iStart = 0;
			int iEnd = 0;
			
			IRouteAddressesCollection rtcol = CompList.GetByID(m_ModifySeqNumberRC) as IRouteAddressesCollection;
			// The route is set from state on every click, so the collection works on the route the
			// window was opened for.
			rtcol.Route = Converter.CastToInt(GetStateValue(m_sRouteKey));
			iStart = Converter.CastToInt(GetControlValue("ebFromIndexNumIndex").ToString());
			iEnd = Converter.CastToInt(GetControlValue("ebToIndexNumIndex").ToString());
			
			string strMsg = string.Empty;
			
			// The checks run in order, and only the first failing one shows a message. A value of
			// zero or below also has its box reset to 0.
			if(iStart <= 0)
			{
				Result += SetZero("ebFromIndexNumIndex");
				Result += DisplayMessage(strMsg, m_ZEROStartingIndex, "ebFromIndexNumIndex");
			}
			else if(iEnd <= 0)
			{
				Result += SetZero("ebToIndexNumIndex");
				Result += DisplayMessage(strMsg, m_ZEROEndingIndex, "ebToIndexNumIndex");
			}
			else if(iStart > iEnd)
			{
				// A start greater than the end is reported on the From box, and both boxes keep
				// their values.
				Result += DisplayMessage(strMsg, m_GREATERStartIndex, "ebFromIndexNumIndex");				
			}
			else
			{
				// Only a range with 1 <= start <= end reaches the collection.
				Result += rtcol.SetSeqNoEqualToIndexNo(iStart, iEnd);
			
				if(!Result.IsSuccess)
				{
					Result += new Result(this,
						ResultCodesApplet.FAILOperation,
						ResultSeverity.Error,
						@"SetSeqNoEqualToIndexNo failed.");

				}
				else
				{
					// On success the window closes and passes "Refresh" back to the caller.
					Result += CloseModalView(true, new object[] {"Refresh"});
				}
			}
			
			return Result;
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is for modifying sequence numbers to increment the sequence grid number
		/// by specifying the incremental value.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		public Result OnIncrementClick()
		{
			Result Result = Result.Success;
			
			int iStart = 0;
			int iEnd = 0;
			int iIncrement = 0;
			
			IRouteAddressesCollection rtcol = CompList.GetByID(m_ModifySeqNumberRC) as IRouteAddressesCollection;
			rtcol.Route = Converter.CastToInt(GetStateValue(m_sRouteKey));
			iStart = Converter.CastToInt(GetControlValue("ebFromIndexNumIncrement").ToString());
			iEnd = Converter.CastToInt(GetControlValue("ebToIndexNumIncrement").ToString());
			iIncrement = Converter.CastToInt(GetControlValue("ebIncrementSeqBy").ToString());
			
			string strMsg = string.Empty;
			
			if(iStart <= 0)
			{
				Result += SetZero("ebFromIndexNumIncrement");
				Result += DisplayMessage(strMsg, m_ZEROStartingIndex, "ebFromIndexNumIncrement");
			}
			else if(iEnd <= 0)
			{
				Result += SetZero("ebToIndexNumIncrement");
				Result += DisplayMessage(strMsg, m_ZEROEndingIndex, "ebToIndexNumIncrement");
			}
			else if(iIncrement <= 0)
			{
				// The increment must be at least 1, like both ends of the range.
				Result += SetZero("ebIncrementSeqBy");
				Result += DisplayMessage(strMsg, m_ZEROIncrementSeqBy, "ebIncrementSeqBy");
			}
			else if(iStart > iEnd)
			{
				Result += DisplayMessage(strMsg, m_GREATERStartIndex, "ebFromIndexNumIncrement");				
			}
			else
			{
				Result += rtcol.IncrementSeqNo(iStart, iEnd, iIncrement);
			
				if(!Result.IsSuccess)
				{
					Result += new Result(this,
						ResultCodesApplet.FAILOperation,
						ResultSeverity.Error,
						@"IncrementSeqNo failed.");

				}
				else
				{
					Result += CloseModalView(true, new object[] {"Refresh"});
				}
			}
			
			return Result;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is for modifying sequence numbers to resequence the sequence grid numbers
		/// by specifying the starting sequence number and incremental value.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		public Result OnResequenceClick()
		{
			Result Result = Result.Success;
			
			int iStart = 0;
			int iEnd = 0;
			int iResequenceBy = 0;
			int iStartSeqAt = 0;
			
			IRouteAddressesCollection rtcol = CompList.GetByID(m_ModifySeqNumberRC) as IRouteAddressesCollection;
			rtcol.Route = Converter.CastToInt(GetStateValue(m_sRouteKey));
			iStart = Converter.CastToInt(GetControlValue("ebFromIndexNumResequence").ToString());
			iEnd = Converter.CastToInt(GetControlValue("ebToIndexNumResequence").ToString());
			iResequenceBy = Converter.CastToInt(GetControlValue("ebIncrementReSeqBy").ToString());
			iStartSeqAt = Converter.CastToInt(GetControlValue("ebStartSeqAt").ToString());
			
			string strMsg = string.Empty;
			
			if(iStart <= 0)
			{
				Result += SetZero("ebFromIndexNumResequence");
				Result += DisplayMessage(strMsg, m_ZEROStartingIndex, "ebFromIndexNumResequence");
			}
			else if(iEnd <= 0)
			{
				Result += SetZero("ebToIndexNumResequence");
				Result += DisplayMessage(strMsg, m_ZEROEndingIndex, "ebToIndexNumResequence");
			}
			else if(iStartSeqAt <= 0)
			{
				Result += SetZero("ebStartSeqAt");
				Result += DisplayMessage(strMsg, m_ZEROStartSeqAt, "ebStartSeqAt");
			}
			else if(iResequenceBy <= 0)
			{
				Result += SetZero("ebIncrementReSeqBy");
				// The interval message id is written out here rather than held in a constant.
				Result += DisplayMessage(strMsg, @"ZEROIntervalSeqBy", "ebIncrementReSeqBy");
			}
			else if(iStart > iEnd)
			{
				Result += DisplayMessage(strMsg, m_GREATERStartIndex, "ebFromIndexNumResequence");				
			}
			else
			{
			// The arguments go in this order: index range first, then the start number, then the
			// interval.
			Result += rtcol.Resequence(iStart, iEnd, iStartSeqAt, iResequenceBy);
			
				if(!Result.IsSuccess)
				{
					Result += new Result(this,
						ResultCodesApplet.FAILOperation,
						ResultSeverity.Error,
						@"Resequence failed.");
					
				}
				else
				{
					Result += CloseModalView(true, new object[] {"Refresh"});
				}
			}
			return Result;
		}
		#endregion
		
		#region enums and constants

		//---------------------------------------------------------------------
		/// <summary>
		/// Error codes.
		/// </summary>
		//---------------------------------------------------------------------
		public struct ResultCodesApplet
		{
			//------------------------------------------------------------------
			/// <summary>
			/// Null in comp/state list.
			/// </summary>
			//------------------------------------------------------------------
			public const long NULLComponentInCompList = 0;

			//------------------------------------------------------------------
			/// <summary>
			/// Failed to perform operation.
			/// </summary>
			//------------------------------------------------------------------
			public const long FAILOperation = 1;
		}

		#endregion
	
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is to display user message in label.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		private Result DisplayMessage(string sMsg, string p_MsgID, string p_ControlID)
		{  
			Result Result = Result.Success;
			
			// sMsg starts empty and is filled by ref with the local string for p_MsgID.
			Welririx.Core.ServerApplication.Strings.LoadLocalString( ref sMsg, this, p_MsgID );
		  
			// The text is sent as a page command tied to p_ControlID rather than a message box, so
			// it shows against that control.
			Result += this.Page.AddCommand( new CmdSetValidationMsg( p_ControlID, sMsg) );
			
			if(!Result.IsSuccess)
			{
				Result += new Result(this,
					ResultCodesApplet.FAILOperation,
					ResultSeverity.Error,
					@"Display Message failed.");
			}

			return Result;
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is to set min and max value of route addresses.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		private Result SetMinMaxValue(string p_ControlIDFrom, string p_ControlIDTo)
		{
			Result Result = Result.Success;
			IRouteAddresses rtaddress = CompList.GetByID(m_ModifySeqNumberRA) as IRouteAddresses;
			// The route key must be set on the address's Route before the min and max index
			// numbers are read.
			rtaddress.Route.RouteKey = Converter.CastToInt(GetStateValue(m_sRouteKey));
			int iMin = 0;
			int iMax = 0;

			// Both reads always run and their results are combined. The boxes are set either way,
			// showing 0 for any bound a call did not fill.
			Result += rtaddress.GetMinIndexNo(ref iMin);
			Result += rtaddress.GetMaxIndexNo(ref iMax);
			
			Result += SetControlValue(p_ControlIDFrom, iMin.ToString());
			Result += SetControlValue(p_ControlIDTo, iMax.ToString());
			
			return Result;
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// This method is to set zero as the value.
		/// </summary>
		///
		/// <returns> A success or error Result.</returns>
		//---------------------------------------------------------------------
		private Result SetZero(string p_ControlID)
		{
			Result Result = Result.Success;
			
			// This passes the int 0, while SetMinMaxValue passes strings.
			Result = SetControlValue(p_ControlID, 0);
			if(!Result.IsSuccess)
			{
				Result += new Result(this,
					ResultCodesApplet.FAILOperation,
					ResultSeverity.Error,
					@"Set Control value to zero failed.");
			}

			
			return Result;
		}
	}
}
