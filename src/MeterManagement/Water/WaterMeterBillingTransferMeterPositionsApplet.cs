using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Collections;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// Custom Applet for WaterMeterBillingTransferMeterPositions
	/// </summary>
	public class WaterMeterBillingTransferMeterPositionsApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region State Values
		/// <summary>
		/// InitView saves state under these keys and DefaultOKRule reads it back; changing a string
		/// loses state saved under the old one.
		/// </summary>
		private static readonly string m_STATE_CurrRouteId		= "CurrentRouteId";
		private static readonly string m_STATE_RouteAddrKeyList	= "RouteAdderssKeyArrayList";
		#endregion
		
		#region ResultCodes
		/// <summary>
		/// This struct provides the custom error results related to the applet.
		/// </summary>
		public struct ResultCodesApplet
		{
			/// <summary>The Route or RouteAddresses component is null in CompList. Please check that required assemblies for the component are deployed properly, and/or do the appropriate diagnostics.</summary>
			static public long ComponentIsNullFromCompList = 0;

			/// <summary>There was a problem while loading the current row of data. Please see the attached component result for more information.</summary>
			static public long LoadError = 1;
			
			/// <summary>No objects from the component.</summary>
			static public long ObjectIsNull = 2;
			
			/// <summary>RouteAddresses or Route component is null in DefaultOKRule.</summary>
			static public long ComponentIsNull = 3;
		}
		#endregion

		public WaterMeterBillingTransferMeterPositionsApplet() : base() {}

		/// <summary>PageUrl</summary>
		override protected string PageUrl
		{
			get
			{
				return (PagePath + "/WaterMeterBillingTransferMeterPositions.aspx");
			}
		}

		/// <summary>SetDefaultValues(Initialize)</summary>
		override protected Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			this.CompList.Add("Welririx.MeterManagement.Water.Route", "Route");
			return result;
		}

		/// <summary>CleanUpStateSettings</summary>
		override protected void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			this.ClearStateValue(m_STATE_CurrRouteId);
			// Both keys are cleared so that a later InitView never finds the route or key list of
			// an earlier use.
			this.ClearStateValue(m_STATE_RouteAddrKeyList);
		}

		/// <summary>Stores the current route and the keys of the selected route addresses, then opens the modal window</summary>
		/// <param name="sCurrRouteId">sCurrRouteId</param>
		/// <param name="gState">gState</param>
		public Result InitView(string sCurrRouteId, GridState gState)	
		{
			Result result = Result.Success;
			
			this.SaveStateValue(m_STATE_CurrRouteId, sCurrRouteId);
			SaveAddrKeyList(gState);
			
			// State is saved before the window opens, so the page's OK handler can find it.
			result += base.OpenModalWindow(PageUrl, 300, 146, "Transfer Meter Positions");

			return result;
		}
		
		/// <summary>Stores the current route and the given route address keys, then opens the modal window</summary>
		/// <param name="sCurrRouteId">sCurrRouteId</param>
		/// <param name="alRouteAddressesKey">alRouteAddressesKey</param>
		public Result InitView(string sCurrRouteId, ArrayList alRouteAddressesKey)	
		{
			Result result = Result.Success;
			
			this.SaveStateValue(m_STATE_CurrRouteId, sCurrRouteId);
			this.SaveStateValue(m_STATE_RouteAddrKeyList, alRouteAddressesKey);
			
			result += base.OpenModalWindow(PageUrl, 300, 146, "Transfer Meter Positions");

			return result;
		}

		/// <summary>InitialLoad</summary>
		override protected Result InitialLoad()
		{
			Result result = base.InitialLoad();
			return result;
		}
		
		/// <summary>
		/// handle the popup window of Route ID
		/// </summary>
		/// <returns>returns the Result object</returns>
		public Result OnSelectRouteIdPopup()
		{
			Result result = Result.Success;

			string sRouteId = this.GetControlValue("ebRouteId").ToString();
			
			result += base.CallChildApplet(typeof(WaterMeterBillingRouteIdPopupApplet).FullName, 
				new EventDelegate(OnRouteIdPopupClose), new ArrayList() , sRouteId );

			return result;
		}

		/// <summary>
		/// handle the closing of the popup window of Route ID
		/// </summary>
		/// <returns>returns the Result object</returns>
		public Result OnRouteIdPopupClose(params object[] arrInfo)
		{
			Result result = Result.Success;
			
			string sRouteId = NullDefault.StringDefault;
			if ( (arrInfo != null) && (arrInfo.Length > 0) )
			{
				// arrInfo[0] must be the popup's GridState; any other type makes the cast throw.
				GridState gStateRoute = (GridState)arrInfo[0];
				if ( gStateRoute.SelectedRows.Count > 0 )
				{
					// With several rows selected, only the first is used.
					sRouteId = Converter.CastToString( gStateRoute.SelectedRows[0].Cells.GetByInternalColumnID("Route").Value );
				}
				
				// This runs whenever the popup returns info, so closing it with no row selected
				// clears the box to the empty string.
				result += this.SetControlValue("ebRouteId", sRouteId);
			}

			return result;
		}

		/// <summary>
		/// Handle the click event of the ok button.
		/// </summary>
		/// <returns>returns the Result object</returns>
		override public Result DefaultOKRule()
		{
			Result result = Result.Success;
			
			object oRouteId = this.GetControlValue("ebRouteId");

			string sRouteId = NullDefault.StringDefault;
			int iCurrRouteKey = NullDefault.IntDefault, iRouteKey = NullDefault.IntDefault;
			bool isValidRouteId = false;
			
			// One component reloads each existing row; the other carries the new row for the
			// target route and is reused for every key.
			IRouteAddresses compRouteAddress     = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses");
			IRouteAddresses compNewRouteAddress	 = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses");
			
			if ((compRouteAddress == null) || (compNewRouteAddress == null))  
			{
				result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "RouteAddress component is null in DefaultOKRule");
			}
			// A null control value leaves iRouteKey at 0 and isValidRouteId false, which leads to
			// the InvalidRouteId message.
			if (result.IsSuccess && oRouteId != null)
			{
				sRouteId = oRouteId.ToString();
				string sCurrRouteId = this.GetStateValue(m_STATE_CurrRouteId).ToString();
				// Choosing the current route counts as valid: the window closes with "Refresh" but
				// nothing is transferred, because iRouteKey stays 0 and the loop below is skipped.
				if (sCurrRouteId.Equals(sRouteId))
				{
					result += DisplayMessage("SameRouteId");
					isValidRouteId = true;
				}
				else
				{
					iRouteKey = GetRouteKey(sRouteId);
				}
			}

			// GetRouteKey returns 0 (IntDefault) when the route is missing or its load fails, so
			// this test skips the transfer in both cases.
			if (result.IsSuccess && iRouteKey != NullDefault.IntDefault && iRouteKey > 0)
			{
				ArrayList alRouteAddrKey = (ArrayList)this.GetStateValue(m_STATE_RouteAddrKeyList);
				isValidRouteId = true;
				
				// The foreach unboxes each stored key to int, so the state list must hold boxed
				// ints or it throws InvalidCastException.
				foreach(int iRouteAddrKey in alRouteAddrKey)
				{
					// Clearing first keeps fields of the previous row from lingering before
					// LoadByKey. compNewRouteAddress is never cleared; only the fields assigned
					// below are overwritten for each row.
					result += compRouteAddress.Clear();
					compRouteAddress.RouteAddressesKey = iRouteAddrKey;
					result += compRouteAddress.LoadByKey();
					// Because result accumulates over the loop, this check also reflects failures
					// of earlier rows.
					if (result.IsSuccess)
					{
						compNewRouteAddress.Address.AddressKey       = compRouteAddress.Address.AddressKey;
						compNewRouteAddress.Position                 = compRouteAddress.Position;
						compNewRouteAddress.Route.RouteKey           = iRouteKey;
						compNewRouteAddress.FieldCode.Code           = compRouteAddress.FieldCode.Code;
						compNewRouteAddress.Comments                 = compRouteAddress.Comments;
						compNewRouteAddress.RereadRequest.ServiceRequestNumber = compRouteAddress.RereadRequest.ServiceRequestNumber;
						
						// assign index & sequence number
						int iMaxIndexNumber  = NullDefault.IntDefault;
						int iMaxSequenceNumber = NullDefault.IntDefault;

						// The maxima are queried anew for each row. The new row gets max + 1, e.g.
						// maximum index 12 gives index 13.
						result += compNewRouteAddress.GetMaxIndexNo(ref iMaxIndexNumber);
						if (result.IsSuccess)
							result += compNewRouteAddress.GetMaxSequenceNumber(ref iMaxSequenceNumber);
						
						if (result.IsSuccess)
						{
							compNewRouteAddress.IndexNumber		= iMaxIndexNumber +1;
							compNewRouteAddress.SequenceNumber	= iMaxSequenceNumber + 1;
							
							result += compRouteAddress.TransferMeterPosition(compNewRouteAddress);
						}
					}
				}
			}
			
			if (! isValidRouteId)
			{
				DisplayMessage("InvalidRouteId");
			}
			
			if (result.IsSuccess)
			{
				if (isValidRouteId)
				{
					// Closing happens only on success with a valid route, so on any error the
					// window stays open for another try; "Refresh" goes back to the caller.
					result += this.CloseModalView(true, new object[] {"Refresh"});
				}
			}
			
			return result;
		}

		/// <summary>
		/// Get route key from routeId
		/// </summary>
		private int GetRouteKey(string sRouteId)
		{
			Result result = Result.Success;
			
			int iRouteKey = NullDefault.IntDefault;
			IRoute compRoute = (IRoute)this.NewComponent("Welririx.MeterManagement.Water.Route", this.CurrentUser);
			if (compRoute != null)
			{
				DBOperativeCollection selectColumnCriteria = new DBOperativeCollection();
				DBOperativeCollection queryCriteria = new DBOperativeCollection();
				selectColumnCriteria.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route"));
				queryCriteria.Add( new IDOperativeByCommonID("MeterManagement.Water", "Route.RouteId", 
					ComparisonOperator.Equal, sRouteId ) );	

				result += compRoute.Load(selectColumnCriteria, queryCriteria);

				if (result.IsSuccess)
				{
					iRouteKey = compRoute.RouteKey;
				}
			}
			else 
			{
				result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Route component is null in GetRouteKey");
			}

			if (!result.IsSuccess)
			{
				//log the result details  
				Welririx.Core.ServerApplication.LogEntry("GetRouteKey", result);
				// The error box opens here, so callers only see the 0 return.
				this.OpenErrorBox(result);
			}

			return iRouteKey;
		}
		
		/// <summary>
		/// Saves the route address keys of the selected grid rows to the state.
		/// </summary>
		public void SaveAddrKeyList(Welririx.UI.Web.Controls.GridState gState)  
		{
			ArrayList alRouteAddrKey = new ArrayList();
			if (gState != null)
			{
				foreach (GridState.GridRow selRow in gState.SelectedRows)
				{
					foreach (GridState.GridCell gCell  in selRow.Cells)
					{
						// Only the first cell whose column ID is "colRouteAddressesKey" is taken
						// from each row; rows without that column add nothing. The value is stored
						// unconverted.
						if(gCell.Column.ID.Equals("colRouteAddressesKey"))
						{
							alRouteAddrKey.Add(gCell.Value);
							break;
						}
					}
				}
			}
			
			// A list is always stored, empty when gState is null or no row is selected.
			this.SaveStateValue(m_STATE_RouteAddrKeyList, alRouteAddrKey);
		}

		/// <summary>
		/// Display the message given the ID to lookup in the string resource table
		/// </summary>
		/// <param name="sMsgID"></param>
		private Result DisplayMessage(string sMsgID)
		{
			Result result = Result.Success;
			string sMessageBody = null;
			// When Strings is null, or the text is empty, no box opens and Success is returned.
			if (Welririx.Core.ServerApplication.Strings != null)
			{
				result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref
					sMessageBody, this, sMsgID);
			}
			if (result.IsSuccess && sMessageBody != null && sMessageBody.Length > 0)
			{
				result += this.OpenMessageBox(sMessageBody);
			}
			
			return result;

		}
	}

}
