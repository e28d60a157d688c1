using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{
	
	/// <summary>
	/// This applet handles viewing and modifying a single route address
	/// (meter position) in a modal window.
	/// </summary>
	public class WaterMeterBillingModifyRouteAddressApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region Result Codes

		public struct ResultCodesApplet
		{
			/// <summary>
			/// ComponentIsNull in CompList GetByID
			/// </summary>
			public static long ComponentIsNullFromCompList = 0;

			/// <summary>
			/// Load Error
			/// </summary>
			public static long LoadError = 1;

			/// <summary>
			/// Object Is Null
			/// </summary>
			public static long ObjectIsNull = 2;

			public static long ComponentIsNull = 3;

			public static long NOTFOUNDControl = 4;

		}
		#endregion

		#region state variables

    private const string m_STATE_RouteAddrKey = "RouteAddressKey";

		#endregion

		#region applet Identifiers

		private const string m_RouteAddresses = "RouteAddresses";
		#endregion

		#region label Identifers
		private const string m_ADDVIEWCOMMENTSLabel = "lblAddViewComments";
		#endregion

		/// <summary>
		/// Compared with Result.Code in DefaultSaveRule to recognise a record that someone else
		/// changed after it was loaded.
		/// </summary>
		private const long m_RecordNotCurrentCode = (long)Result.CollectionCodes.CollectionChangedSinceLoad;

		
		protected override string PageUrl
		{
			get
			{
				return base.PagePath + "/WaterMeterBillingModifyRouteAddress.aspx";
			}
		}

		public WaterMeterBillingModifyRouteAddressApplet()
		{
		}

		protected override Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			if (result.IsSuccess)
			{
				base.CompList.Add( "Welririx.MeterManagement.Water.RouteAddresses", m_RouteAddresses );
			}

			return result;
		}

    protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
      this.ClearStateValue(m_STATE_RouteAddrKey);
		}
		
		/// <summary>
		/// Stores the route address key and opens the modal page
		/// for viewing/modifying that route address.
		/// </summary>
		public Result InitView(int iRouteAddrKey)
		{
			Result result = Result.Success;			
			
			// InitialLoad reads this key back to load the record, and CleanUpStateSettings clears
			// it.
			this.SaveStateValue(m_STATE_RouteAddrKey, iRouteAddrKey);

			//
			// open the page for view/modify
			//
			result += base.OpenModalWindow(PageUrl, 510, 340, "Meter Position Information");

			return result;
		}

    protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();

			IRouteAddresses cmp = (IRouteAddresses)base.CompList.GetByID(m_RouteAddresses);
			
			if (result.IsSuccess && cmp != null)
			{
        cmp.RouteAddressesKey = Converter.CastToInt(this.GetStateValue(m_STATE_RouteAddrKey));
		
        result += cmp.LoadByKey();		
			}
    	else if (cmp == null)
			{
				// A null component is reported even when base.InitialLoad already failed. A
				// non-null component with a failed base load adds nothing.
				result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Error, "RouteAddress component is null in InitialLoad");
			}

			return result;
		}
		
		/// <summary>
		/// This method is called by the button handler when the form is saved.
		/// The page controls are validated and the route address is updated.
		/// On success the modal view is closed and the caller refreshed; if the
		/// record was modified by someone else a message is shown instead.
		/// The result of the save attempt is returned in the Result object.
		/// </summary>
		public override Result DefaultSaveRule()
		{
			Result result = Result.Success;

			// BEGIN REQUIRED CODE
			// This method may only work with a single component.  

			bool bIsPageValidated = base.ValidatePageControls();

			if (bIsPageValidated)
			{
				IRouteAddresses cmp = (IRouteAddresses)base.CompList.GetByID(m_RouteAddresses);

				//Update the object if it has been set
				if (cmp != null)
				{
					result += cmp.UpdateRouteAddress();
   				}
        else
        {
				  result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Error, "RouteAddress component is null in DefaultSaveRule");
        }
      }
		
			// When page validation fails, nothing is saved and the modal is not closed.
			if (bIsPageValidated && result.IsSuccess)
			{
				result += this.CloseModalView(true, "Refresh");
			}
      else if (result.Code == m_RecordNotCurrentCode)
      {
        result += this.DisplayMessage("RecordModified");				
        ServerApplication.LogEntry("DefaultSaveRule", result);
        result = Result.Success;
      }

			return result;
		}

		private Result DisplayMessage(string sMsgID)
		{
			Result result = Result.Success;

			string sMsg = null;

			if (ServerApplication.Strings != null)
			{
				result += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMsgID);
			}
			
			if (result.IsSuccess)
			{
				if (sMsg != null && sMsg.Length > 0)
				{
					result += base.OpenMessageBox(sMsg);
				}
			}
			else
			{
				// When the string lookup fails, the raw message ID is shown instead, and the
				// lookup failure stays in the returned result. If Strings is null or the text is
				// empty, no message box opens.
				result += base.OpenMessageBox(sMsgID);
			}

			return result;
		}

	}
}
