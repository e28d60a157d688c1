//Welririx Using Statements
using System;
using System.Collections;
using System.Data; //System Using Statements
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Property;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// Runs as a child window that lets the user search addresses and attach chosen meter positions
	/// to one route. Selected grid rows become three parallel state lists plus a cursor.
	/// InitiateAddUpdate walks those lists and may stop partway to open a transfer dialog.
	/// OnTransferRouteAddressAppletClose then resumes the walk from the saved cursor.
	/// </summary>
	public class WaterMeterBillingMeterPositionGBSearchApplet : ChildVisualApplet
	{
		/// <summary>
		/// Alias under which SetDefaultValues registers the address component; LoadSearchGrid also
		/// passes it as the table name to the query builder.
		/// </summary>
		private const string m_Address = "Address";
		//constants
		private const string m_STATE_RouteKey = "RouteKey";
		/// <summary>
		/// State key for the list of address keys, one entry per selected grid row, in selection
		/// order.
		/// </summary>
		private const string m_STATE_AL_AddrKey = "ArrayListAddressKey";
		/// <summary>
		/// State key for the list of meter positions; entry i belongs to the same grid row as entry
		/// i of the address-key list.
		/// </summary>
		private const string m_STATE_AL_Position = "ArrayListPosition";
		/// <summary>
		/// State key for the list of existing route-address keys found by CheckRouteAddressExists;
		/// it holds 0 where no record matched, so it stays the same length as the other two lists.
		/// </summary>
		private const string m_STATE_AL_ExistRouteAddrKey = "ArrayListExistRouteAddrKey";
		/// <summary>
		/// State key for the cursor into the three parallel lists; it is saved before each entry is
		/// handled so the transfer callback knows which entry it answers.
		/// </summary>
		private const string m_STATE_AL_Index = "ArrayListIndex";

		protected override string PageUrl
		{
			get
			{
				return PagePath + "/WaterMeterBillingMeterPositionGBSearch.aspx";
			}
		}

        /// <summary>
        /// Codes passed into the error Results that this applet builds when a grid value or
        /// component comes back null.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long ComponentIsNullFromCompList = 0;
            public static long LoadError = 1;
            public static long ObjectIsNull = 2;
            public static long ComponentIsNull = 3;
        }

		#region Construction
		public WaterMeterBillingMeterPositionGBSearchApplet() : base() { }
		#endregion

		#region Overrides

		/// <summary>
		/// Registers the address component under the "Address" alias so the name resolves when
		/// LoadSearchGrid adds that table to its query.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result rslt = base.SetDefaultValues();
			CompList.Add("Welririx.Property.GBAddress", m_Address);
			return rslt;
		}


		/// <summary>
		/// Drops the route key, the three lists and the cursor when state is cleaned up, so a later
		/// session does not resume a stale walk.
		/// </summary>
		protected override void
			CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(m_STATE_RouteKey);
			ClearStateValue(m_STATE_AL_AddrKey);
			ClearStateValue(m_STATE_AL_Position);
			ClearStateValue(m_STATE_AL_ExistRouteAddrKey);
			ClearStateValue(m_STATE_AL_Index);
		}
		#endregion


		#region Public Methods
		/// <summary>
		/// Opens the 680x661 modal window titled with the route id, then stores the route key.
		/// AddUpdateRouteAddress and InitiateAddUpdate read that key as the target route for every
		/// add or transfer.
		/// </summary>
		public Result
			InitView(string sRouteId, int iRouteKey)
		{
			Result rslt = Result.Success;
			rslt += OpenModalWindow(PageUrl, 680, 661, "Insert Meter Positions to " + sRouteId);

			SaveStateValue(m_STATE_RouteKey, iRouteKey);

			return rslt;
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Loads the address search grid user control into its placeholder, then queues focus onto
		/// the street-number box.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result rslt = base.InitialLoad();

			rslt += SwapView("uccAddressSearchGrid", PagePath + "/WaterMeterBillingAddressSearchGrid.ascx");
			Page.AddCommand(new CmdSetFocus("ebStNum"));

			return rslt;
		}

		public Result OnClickSearch()
		{
			Result rslt = Result.Success;

			rslt += LoadSearchGrid();

			return rslt;
		}

		/// <summary>
		/// The lists and cursor are cleared first, so a new append does not reuse entries from an
		/// earlier selection. With the cursor cleared, InitiateAddUpdate starts again at index 0.
		/// </summary>
		public Result OnClickAppendToRoute()
		{
			Result rslt = Result.Success;
			int iAddrKey = 0;
			int iPos = 0;

			ClearStateValue(m_STATE_AL_AddrKey);
			ClearStateValue(m_STATE_AL_Position);
			ClearStateValue(m_STATE_AL_ExistRouteAddrKey);
			ClearStateValue(m_STATE_AL_Index);

			object objGrid = GetControlValue(GetDecoratedName("gridAddr"));
			if (objGrid != null)
			{
				GridState gsGrid = (GridState)objGrid;
				foreach (GridState.GridRow row in gsGrid.SelectedRows)
				{
					// Stops at the first row whose existence check fails; entries already appended
					// stay in state, but the add/transfer walk is not started.
					if (!rslt.IsSuccess)
						break;

					foreach (GridState.GridCell cell in row.Cells)
					{
						if (cell.Column.ID.Equals("gcAddressKey"))
							iAddrKey = Converter.CastToInt(cell.Value);
						else if (cell.Column.ID.Equals("gcPosition"))
							iPos = Converter.CastToInt(cell.Value);
					}

					// Appends one aligned entry per selected row to the address, position and
					// existing-key lists.
					rslt += CheckRouteAddressExists(iAddrKey, iPos);
				}
			}
			else
			{
				rslt += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickAppendToRoute");
			}

			if (rslt.IsSuccess)
			{
				rslt += InitiateAddUpdate();
			}

			return rslt;
		}

		/// <summary>
		/// Handles the transfer dialog's close. arrInfo[0] carries the user's choice; when it is
		/// missing the choice is None and the cursor is not moved. InitiateAddUpdate then resumes
		/// at the same entry, which opens the dialog again if that record is still on another
		/// route.
		/// </summary>
		public Result OnTransferRouteAddressAppletClose(params object[] arrInfo)
		{
			Result rslt = Result.Success;

			WaterMeterBillingRouteAddressTask task = WaterMeterBillingRouteAddressTask.None;
			if (arrInfo != null && arrInfo.Length > 0)
				task = (WaterMeterBillingRouteAddressTask)arrInfo[0];

			int iIndex = Converter.CastToInt(GetStateValue(m_STATE_AL_Index));
			ArrayList alAddrKey = (ArrayList)GetStateValue(m_STATE_AL_AddrKey);
			ArrayList alPosition = (ArrayList)GetStateValue(m_STATE_AL_Position);
			ArrayList alRADel = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);

			// The entry is read at the current cursor before any branch advances it.
			int iAddrKey = Converter.CastToInt(alAddrKey[iIndex]);
			int iPos = Converter.CastToInt(alPosition[iIndex]);
			int iRADel = Converter.CastToInt(alRADel[iIndex]);
			if (task == WaterMeterBillingRouteAddressTask.Skip)
			{
				iIndex++;
				SaveStateValue(m_STATE_AL_Index, iIndex);
			}
			else if (task == WaterMeterBillingRouteAddressTask.Transfer)
			{
				// The cursor is advanced before the transfer, so the resumed walk continues with
				// the next entry rather than this one.
				iIndex++;
				SaveStateValue(m_STATE_AL_Index, iIndex);
				rslt += AddUpdateRouteAddress(iAddrKey, iPos, WaterMeterBillingRouteAddressTask.Transfer, iRADel);
			}
			else if (task == WaterMeterBillingRouteAddressTask.Stop)
			{
				// Setting the cursor to the list length makes InitiateAddUpdate's loop run zero
				// times, which ends the walk.
				SaveStateValue(m_STATE_AL_Index, alRADel.Count);
			}

			if (rslt.IsSuccess)
			{
				rslt += InitiateAddUpdate();
			}

			return rslt;
		}

		/// <summary>
		/// Selects every data row by its first column. LoadSearchGrid fills that column with
		/// "addressKey-position", so each row's key is distinct.
		/// </summary>
		public Result OnClickSelectAll()
		{
			Result rslt = Result.Success;

			GridState gsGrid = GetControlValue(GetDecoratedName("gridAddr")) as GridState;
			if (gsGrid != null)
			{
				if (gsGrid.Data != null && gsGrid.Data.Table != null)
				{
					for (int i = 0; i < gsGrid.Data.Count; i++)
					{
						rslt += gsGrid.SelectRowByKey(gsGrid.Data[i][0], true);
					}
				}
			}

			return rslt;
		}

		public Result OnClickClearAll()
		{
			Result rslt = Result.Success;

			GridState gsGrid = GetControlValue(GetDecoratedName("gridAddr")) as GridState;
			if (gsGrid != null)
			{
				rslt += gsGrid.ClearSelections();
			}

			return rslt;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Looks up a RouteAddresses record with this address key and position on any route. It
		/// then appends the address key, the position and the found record key (or 0) to the three
		/// state lists. Every successful call adds exactly one entry to each list, which keeps them
		/// aligned.
		/// </summary>
		private Result CheckRouteAddressExists(int iAddrKey, int iPos)
		{
			Result rslt = Result.Success;
			int iRAKey = 0;

			DBOperativeCollection dbocOper = new DBOperativeCollection();
			DBOperativeCollection dbocWhere = new DBOperativeCollection();
			dbocOper.Add(new Core.Data.IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.RouteAddressesKey"));
			dbocOper.Add(new Core.Data.IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Route.RouteKey"));
			dbocWhere.Add(new Core.Data.IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Address.AddressKey", ComparisonOperator.Equal, iAddrKey));
			dbocWhere.Add(new Core.Data.IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Position", ComparisonOperator.Equal, iPos));

            SchemaLoader sldr = new SchemaLoader(CurrentUser.GetProvider());
			CDBSchema schm = null;
			rslt += sldr.GenerateSchemaByCommonID("MeterManagement.Water", "RouteAddresses", ref schm);
			if (rslt.IsSuccess)
				rslt += sldr.AddToSchemaByCommonID("MeterManagement.Water", "RouteAddresses.Address", ref schm);
			if (rslt.IsSuccess)
				rslt += sldr.AddToSchemaByCommonID("MeterManagement.Water", "RouteAddresses.Route", ref schm);

			DataSource dsrc = new DataSource();
			if (rslt.IsSuccess)
                rslt += dsrc.Init(schm, CurrentUser.GetProvider());

			DataSet dset = null;
			if (rslt.IsSuccess)
				rslt += dsrc.Select(dbocOper, dbocWhere, ref dset);

			if (rslt.IsSuccess && dset != null && dset.Tables.Count > 0 && dset.Tables[0].Rows.Count > 0)
			{
				// Only the first matching row counts; column 0 is RouteAddressesKey because it was
				// the first operative added to dbocOper.
				iRAKey = Converter.CastToInt(dset.Tables[0].Rows[0][0]);
			}

			if (rslt.IsSuccess)
			{
				// Each list is created on its first append and is saved back after every change.
				if (GetStateValue(m_STATE_AL_AddrKey) != null)
				{
					ArrayList alAddrKey = (ArrayList)GetStateValue(m_STATE_AL_AddrKey);
					alAddrKey.Add(iAddrKey);
					SaveStateValue(m_STATE_AL_AddrKey, alAddrKey);
				}
				else
				{
					ArrayList alAddrKey = new ArrayList();
					alAddrKey.Add(iAddrKey);
					SaveStateValue(m_STATE_AL_AddrKey, alAddrKey);
				}

				if (GetStateValue(m_STATE_AL_Position) != null)
				{
					ArrayList alPosition = (ArrayList)GetStateValue(m_STATE_AL_Position);
					alPosition.Add(iPos);
					SaveStateValue(m_STATE_AL_Position, alPosition);
				}
				else
				{
					ArrayList alPosition = new ArrayList();
					alPosition.Add(iPos);
					SaveStateValue(m_STATE_AL_Position, alPosition);
				}

				if (iRAKey > 0)
				{
					if (GetStateValue(m_STATE_AL_ExistRouteAddrKey) != null)
					{
						ArrayList alExistRouteAddrKey = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);
						alExistRouteAddrKey.Add(iRAKey);
						SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alExistRouteAddrKey);
					}
					else
					{
						ArrayList alExistRouteAddrKey = new ArrayList();
						alExistRouteAddrKey.Add(iRAKey);
						SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alExistRouteAddrKey);
					}
				}
				else
				{
					// A 0 placeholder marks "not on any route yet", which InitiateAddUpdate treats
					// as a plain add.
					if (GetStateValue(m_STATE_AL_ExistRouteAddrKey) != null)
					{
						ArrayList alExistRouteAddrKey = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);
						alExistRouteAddrKey.Add(0);
						SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alExistRouteAddrKey);
					}
					else
					{
						ArrayList alExistRouteAddrKey = new ArrayList();
						alExistRouteAddrKey.Add(0);
						SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alExistRouteAddrKey);
					}
				}
			}

			return rslt;
		}

		/// <summary>
		/// Builds a new RouteAddresses for the stored route, address and position, with empty
		/// comments and field code. For Add and Transfer, it numbers the record with the current
		/// maximum index and sequence plus one; for example, a maximum index of 12 gives 13.
		/// Transfer copies the old record's comments and field code and hands the new record to
		/// TransferMeterPosition. Add calls AddRouteAddress. Any other task builds the component
		/// but saves nothing.
		/// </summary>
		private Result AddUpdateRouteAddress(int iAddrKey, int iPos, WaterMeterBillingRouteAddressTask raTask, int iExistRouteAddrKey)
		{
			Result rslt = Result.Success;

			IRouteAddresses iRA = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses", CurrentUser);

			if (iRA == null)
				rslt += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "RouteAddress component is null in AddUpdateRouteAddress");

			if (rslt.IsSuccess)
			{
				iRA.Route.RouteKey = Converter.CastToInt(GetStateValue(m_STATE_RouteKey));
				iRA.Comments = "";
				iRA.FieldCode.Code = "";
				iRA.Address.AddressKey = iAddrKey;
				iRA.Position = iPos;

				if (raTask == WaterMeterBillingRouteAddressTask.Transfer)
				{
					IRouteAddresses iOldRA = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses", CurrentUser);

					if (iOldRA != null)
					{
						iOldRA.RouteAddressesKey = iExistRouteAddrKey;
						rslt += iOldRA.LoadByKey();
						iRA.Comments = iOldRA.Comments;
						iRA.FieldCode.Code = iOldRA.FieldCode.Code;
					}

					int iMaxIndex = NullDefault.IntDefault;
					int iMaxSeq = NullDefault.IntDefault;
					rslt += iRA.GetMaxIndexNo(ref iMaxIndex);
					if (rslt.IsSuccess)
						rslt += iRA.GetMaxSequenceNumber(ref iMaxSeq);

					if (rslt.IsSuccess)
					{
						iRA.IndexNumber = (iMaxIndex + 1);
						iRA.SequenceNumber = (iMaxSeq + 1);

						if (iOldRA != null)
						{
							rslt += iOldRA.TransferMeterPosition(iRA);
						}
                        else
                        {
                            rslt += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "RouteAddresses Componenet is null in AddUpdateRouteAddress");
                        }
					}
				}
				else if (raTask == WaterMeterBillingRouteAddressTask.Add)
				{
					int iMaxIndex = NullDefault.IntDefault;
					int iMaxSeq = NullDefault.IntDefault;
					rslt += iRA.GetMaxIndexNo(ref iMaxIndex);
					if (rslt.IsSuccess)
						rslt += iRA.GetMaxSequenceNumber(ref iMaxSeq);

					if (rslt.IsSuccess)
					{
						iRA.IndexNumber = (iMaxIndex + 1);
						iRA.SequenceNumber = (iMaxSeq + 1);

						rslt += iRA.AddRouteAddress();
					}
				}	
			}

			// A concurrent-change result is turned into success after a message and a log entry,
			// so the surrounding walk keeps going.
			if (rslt.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad)
			{ //just inform the user but it still continues
				DisplayMessage("RecordModified");
				ServerApplication.LogEntry("AddUpdateRouteAddress", rslt);

				rslt = Result.Success;
			}

			return rslt;
		}

		/// <summary>
		/// Resumes the walk at the saved cursor, or at 0 if none is saved. Entries with key 0 are
		/// added at once. For other entries the existing record is loaded; if it is on a different
		/// route, the transfer dialog opens and the loop breaks, to be resumed by the close
		/// handler. If the record is already on this route, nothing is done. Example: existing keys
		/// [0, 55, 0], with 55 on another route: entry 0 is added, cursor 1 is saved, the dialog
		/// opens; a Skip then moves to 2 and entry 2 is added.
		/// </summary>
		private Result InitiateAddUpdate()
		{
			Result rslt = Result.Success;

			int iIndex = 0;
			// When the existing-key list is absent from state, the walk does nothing and returns
			// success.
			ArrayList alDel = new ArrayList();
			if (GetStateValue(m_STATE_AL_ExistRouteAddrKey) != null)
			{
				alDel = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);
				if (GetStateValue(m_STATE_AL_Index) != null)
					iIndex = Converter.CastToInt(GetStateValue(m_STATE_AL_Index));
				else
					iIndex = 0;

				for (; iIndex < alDel.Count; iIndex++)
				{
					if (!rslt.IsSuccess)
						break;

					SaveStateValue(m_STATE_AL_Index, iIndex);
					if (Converter.CastToInt(alDel[iIndex]) > 0)
					{
						IRouteAddresses iRA = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses", CurrentUser);
						if (iRA != null)
						{
							iRA.RouteAddressesKey = Converter.CastToInt(alDel[iIndex]);
							rslt += iRA.LoadByKey();
							if (rslt.IsSuccess)
							{
								int iRouteKey = Converter.CastToInt(GetStateValue(m_STATE_RouteKey));
								int iExistKey = iRA.Route.RouteKey;

								if (iRouteKey != iExistKey)
								{
									rslt += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingTransferRouteAddressApplet", new EventDelegate(OnTransferRouteAddressAppletClose),
										Converter.CastToInt(alDel[iIndex]), Converter.CastToInt(GetStateValue(m_STATE_RouteKey)));

									break;
								}
							}
						}
						else
						{
							rslt += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "RouteAddresses component is null in InitiateUpdate");
						}
					}
					else
					{
						ArrayList alAddrKey = (ArrayList)GetStateValue(m_STATE_AL_AddrKey);
						ArrayList alPosition = (ArrayList)GetStateValue(m_STATE_AL_Position);

						rslt += AddUpdateRouteAddress(Converter.CastToInt(alAddrKey[iIndex]), Converter.CastToInt(alPosition[iIndex]), WaterMeterBillingRouteAddressTask.Add, 0);
					}
				}
			}

			return rslt;
		}

		/// <summary>
		/// Gets select columns and filters from the address search child applet. It adds area and
		/// subdivision filters from the edit boxes and keeps only addresses whose expiry date is
		/// empty or later than now. Each result row is treated as an address key in column 0; that
		/// address is loaded and turned into display text. Its meter positions give one grid row
		/// per position, which replaces the grid's data.
		/// </summary>
		private Result LoadSearchGrid()
		{
			Result rslt = Result.Success;

			DBOperativeCollection attrs = new DBOperativeCollection();
			DBOperativeCollection where = new DBOperativeCollection();
			VisualDelegate addrApplet = FindChild("Welririx.Property.AddressSearchApplet");
			// When no address search child is found, the grid is left unchanged and success is
			// returned.
			if (addrApplet != null)
			{
				rslt += CallChildApplet(addrApplet, "GetSearchParams", attrs, where, true);
				SqlBuilder sqb = new SqlBuilder(Context.CurrentUser.GetProvider());
				DataSetPager rDsPager = null;
				DataTablePager rTblPager = null;

				if(rslt.IsSuccess && sqb != null)
				{
					sqb.InitializeQuery();
					rslt += sqb.AddTableToQuery("Property", m_Address);
				}

				if (rslt.IsSuccess)
				{
					if (attrs != null)
						sqb.SetAllSelectColumns(attrs);
					if (where != null)
					{
						object objVal = GetControlValue(GetDecoratedName("ebArea"));
						if (objVal != null && objVal.ToString().Length > 0)
							where.Add(new Core.Data.IDOperativeByCommonID("Property", "Address.Area", ComparisonOperator.Equal, objVal.ToString()));

						objVal = GetControlValue(GetDecoratedName("ebSubDivisionCode"));
						if (objVal != null && objVal.ToString().Length > 0)
							where.Add(new Core.Data.IDOperativeByCommonID("Property", "Address.SubDivisionCode", ComparisonOperator.Equal, objVal.ToString()));

                        DateTime now = ServerApplication.GetDateNow();
                        where.Add<Welririx.Property.IAddress>(x => x.ExpireDate == null || x.ExpireDate > now);
						sqb.SetAllWhereOperatives(where);
					}

					rslt += sqb.ExecuteSql(ref rDsPager);
				}

				if (rslt.IsSuccess && rDsPager != null && rDsPager.Tables.Count > 0)
				{
					rTblPager = rDsPager.Tables[0];
				}

				if (rslt.IsSuccess && rTblPager != null)
				{
					DataTable dtSrch = new DataTable();
					dtSrch.Columns.Add(new DataColumn("gcAddressKeyPosition", typeof(string)));
					dtSrch.Columns.Add(new DataColumn("gcAddressKey", typeof(int)));
					dtSrch.Columns.Add(new DataColumn("gcAddress", typeof(string)));
					dtSrch.Columns.Add(new DataColumn("gcPosition", typeof(int)));
					dtSrch.Columns.Add(new DataColumn("gcArea", typeof(string)));
					dtSrch.Columns.Add(new DataColumn("gcSubDiv", typeof(string)));
					IAddress address = (IAddress)this.NewComponent("Welririx.Property.Address", CurrentUser);
					// A null component makes rslt fail, so the loop below breaks before it
					// dereferences address.
					if (address == null)
						rslt += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Address componenet is null in LoadSearchGrid");

					foreach (DataRow dr in rTblPager.Rows)
					{
						if (!rslt.IsSuccess)
							break;

						rslt += address.Clear();
						address.AddressKey = Converter.CastToInt(dr[0]);
						rslt += address.LoadByKey();

						string sAddrStr = NullDefault.StringDefault;
						if (rslt.IsSuccess)
							rslt += address.AsString(ref sAddrStr);

						int iNoPos = 0;
						if (rslt.IsSuccess)
							rslt += GetNoOfMeterPositions(address.AddressKey, out iNoPos);

						if (rslt.IsSuccess)
						{
							// An address with no metered positions still gets one row, at position
							// 1, so it can be selected.
							if (iNoPos == 0)
								iNoPos = 1;

							// Rows are added from the highest position down; 3 positions give
							// key-3, key-2, key-1.
							for (int j = iNoPos; j >= 1; j--)
							{
								dtSrch.Rows.Add(new object[] { address.AddressKey + "-" + j, address.AddressKey, sAddrStr, j, address.Area, address.SubDivisionCode.Code });
							}
						}
					}

					object objGridVal = GetControlValue(GetDecoratedName("gridAddr"));
					if (objGridVal != null)
					{
						GridState gsGrid = (GridState)objGridVal;
						rslt += gsGrid.ClearData();
						if (rslt.IsSuccess)
							rslt += gsGrid.AddData(dtSrch, false);
					}
				}
			}

			return rslt;
		}

		/// <summary>
		/// Returns the highest Position among this address's AssetLocation rows of asset type 42,
		/// not a row count. Positions 1 and 4 give 4, and no rows give 0.
		/// </summary>
		private Result GetNoOfMeterPositions(int iAddrKey, out int iNoPos)
		{
			Result rslt = Result.Success;
			iNoPos = 0;

			DBOperativeCollection attrs = new DBOperativeCollection();
			DBOperativeCollection whrs = new DBOperativeCollection();
			attrs.Add(new Core.Data.IDOperativeByCommonID("AssetManagement", "AssetLocation.Position"));
			whrs.Add(new Core.Data.IDOperativeByCommonID("AssetManagement", "AssetLocation.Address.AddressKey", ComparisonOperator.Equal, iAddrKey));
			whrs.Add(new Core.Data.IDOperativeByCommonID("AssetManagement", "AssetLocation.AssetType.AssetType", ComparisonOperator.Equal, 42));

            SchemaLoader sldr = new SchemaLoader(CurrentUser.GetProvider());
			CDBSchema schm = null;
			rslt += sldr.GenerateSchemaByCommonID("AssetManagement", "AssetLocation", ref schm);
			if (rslt.IsSuccess)
				rslt += sldr.AddToSchemaByCommonID("AssetManagement", "AssetLocation.Address", ref schm);
			if (rslt.IsSuccess)
				rslt += sldr.AddToSchemaByCommonID("AssetManagement", "AssetLocation.AssetType", ref schm);

			DataSource dsrc = new DataSource();
			if (rslt.IsSuccess)
                rslt += dsrc.Init(schm, CurrentUser.GetProvider());

			DataSet dset = null;
			if (rslt.IsSuccess)
				rslt += dsrc.Select(attrs, whrs, ref dset);

			if (rslt.IsSuccess && dset != null && dset.Tables.Count > 0 && dset.Tables[0].Rows.Count > 0)
			{
				foreach (DataRow drow in dset.Tables[0].Rows)
					iNoPos = Math.Max(iNoPos, Converter.CastToInt(drow[0]));
			}

			return rslt;
		}

		/// <summary>
		/// Loads a localized string by id and shows it in a message box only when it is non-empty;
		/// with no string table loaded nothing is shown and success is returned.
		/// </summary>
		private Result DisplayMessage(string sMsgID)
		{
			Result rslt = Result.Success;
			string sMsg = null;
			if (ServerApplication.Strings != null)
			{
				rslt += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMsgID);
			}

			if (rslt.IsSuccess && sMsg != null && sMsg.Length > 0)
			{
				rslt += OpenMessageBox(sMsg);
			}

			return rslt;
		}
		#endregion
	}
}
