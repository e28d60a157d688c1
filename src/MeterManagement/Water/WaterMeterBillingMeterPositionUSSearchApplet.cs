/*
 * Lets a user search for property addresses, pick meter positions from a grid and put them on the
 * route whose key InitView stores. A search fills the grid with one row per meter position of each
 * matching address. Appending records each selected address and position in three parallel state
 * lists, plus the key of any route address that already holds that pair. InitiateAddUpdate walks
 * these lists from a saved index: it adds new entries directly, and for an entry held by another
 * route it opens a transfer child applet and pauses. OnTransferRouteAddressAppletClose handles
 * that applet's answer and resumes the walk; the modal view closes once every entry is processed.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Property;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Welririx.MeterManagement.Water
{
    public class WaterMeterBillingMeterPositionUSSearchApplet : ChildVisualApplet
    {
        #region Const
        /// <summary>
        /// Key under which the Address component is registered in CompList by SetDefaultValues.
        /// </summary>
        private const string m_Address  = "Address";

        /// <summary>
        /// Applet state key for the target route key, saved by InitView and read when new route
        /// addresses are built and when existing ones are compared against the target route.
        /// </summary>
        private const string m_STATE_RouteKey               = "RouteKey";
        /// <summary>
        /// State key for the list of selected address keys; it is kept index-aligned with the
        /// position and existing-route-address lists.
        /// </summary>
        private const string m_STATE_AL_AddrKey             = "ArrayListAddressKey";
        private const string m_STATE_AL_Position            = "ArrayListPosition";
        /// <summary>
        /// State key for the list of existing route address keys, with 0 where the address and
        /// position are on no route yet; its Count is the number of entries to process.
        /// </summary>
        private const string m_STATE_AL_ExistRouteAddrKey   = "ArrayListExistRouteAddrKey";
        /// <summary>
        /// State key for the index of the next entry to process, which lets the walk pause for the
        /// transfer applet and resume after it closes.
        /// </summary>
        private const string m_STATE_AL_Index               = "ArrayListIndex";
        #endregion

        #region Property
        /// <summary>URL of the asp page associated with this applet. </summary>
        protected override string PageUrl
        {
            get { return base.PagePath + "/WaterMeterBillingMeterPositionUSSearch.aspx"; }
        }
        #endregion

        #region Constructor
        public WaterMeterBillingMeterPositionUSSearchApplet()
        {
        }
        #endregion

        #region Control Events
        /// <summary>
        /// Overridden so that the specific ID list of interest is initialized for the first time.
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            Result result = base.SetDefaultValues();
            // Registers the Address component under m_Address so it can be looked up by that key.
            CompList.Add("Welririx.Property.Address", m_Address);
            return result;
        }

        /// <summary>
        ///   Clean up the state setting as required by task manager
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Clears every state value this applet saves, so a later run starts with no leftover
            // lists, index or route key.
            base.CleanUpStateSettings();
            ClearStateValue(m_STATE_RouteKey);
            ClearStateValue(m_STATE_AL_AddrKey);
            ClearStateValue(m_STATE_AL_Position);
            ClearStateValue(m_STATE_AL_ExistRouteAddrKey);
            ClearStateValue(m_STATE_AL_Index);

        }

        /// <summary>
        /// Opens the modal window and stores the route key
        /// </summary>
        /// <returns></returns>
        public Result InitView(string sRouteId, int iRouteKey)
        {
            Result result = Result.Success;
            // The modal window is 680 by 661 and is titled with the route id, while only the
            // numeric route key is kept for later use.
            result += OpenModalWindow(PageUrl, 680, 661, "Insert Meter Positions to " + sRouteId);
            SaveStateValue(m_STATE_RouteKey, iRouteKey);
            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = base.InitialLoad();
            // Loads the address search grid user control into the uccAddressSearchGrid placeholder
            // before the first search.
            result += SwapView("uccAddressSearchGrid", PagePath + "/WaterMeterBillingAddressSearchGrid.ascx");
            Page.AddCommand(new CmdSetFocus("ebStNum"));
            return result;
        }

        public Result OnClickSearch()
        {
            Result result = Result.Success;
            // All search work is in LoadSearchGrid, which replaces the grid contents with the new
            // results.
            result += LoadSearchGrid();
            return result;
        }

        /// <summary>
        /// OnClickAppendToRoute
        /// </summary>
        /// <returns></returns>
        public Result OnClickAppendToRoute()
        {
            Result result = Result.Success;
            int iAddrKey = 0;
            int iPos = 0;

            // The lists are cleared first because CheckRouteAddressExists appends to any list
            // already in state, so an earlier selection would otherwise be processed again.
            ClearStateValue(m_STATE_AL_AddrKey);
            ClearStateValue(m_STATE_AL_Position);
            ClearStateValue(m_STATE_AL_ExistRouteAddrKey);
            ClearStateValue(m_STATE_AL_Index);

            // The grid state holds the selected rows, and each row supplies the gcAddressKey and
            // gcPosition values built by LoadSearchGrid.
            object objAddr = GetControlValue(GetDecoratedName("gridAddr"));
            if (objAddr != null)
            {
                GridState state = (GridState)objAddr;
                foreach (GridState.GridRow row in state.SelectedRows)
                {
                    // A failed lookup stops collection, so the lists hold only entries whose
                    // lookups succeeded.
                    if (!result.IsSuccess)
                        break;
                    foreach (GridState.GridCell cell in row.Cells)
                    {
                        if (cell.Column.ID.Equals("gcAddressKey"))
                            iAddrKey = Converter.CastToInt(cell.Value);
                        else if (cell.Column.ID.Equals("gcPosition"))
                            iPos = Converter.CastToInt(cell.Value);
                    }
                    // Appends one entry to each of the three parallel lists. For example,
                    // selecting address 57 at positions 2 and 1 gives the lists {57, 57} and {2,
                    // 1}, plus one existing-key list entry per position.
                    result += CheckRouteAddressExists(iAddrKey, iPos);
                }
            }
            else
                result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Critical, "Grid control value is null in OnClickAppendToRoute");

            if(result.IsSuccess)
                result  += InitiateAddUpdate();
            return result;
        }

        /// <summary>
        /// OnTransferRouteAddressAppletClose
        /// </summary>
        /// <param name="arrInfo"></param>
        /// <returns></returns>
        public Result OnTransferRouteAddressAppletClose(params object[] arrInfo)
        {
            Result result = Result.Success;
            // None is the default when the child applet returns no arguments.
            WaterMeterBillingRouteAddressTask raTask = WaterMeterBillingRouteAddressTask.None;

            if (arrInfo != null && arrInfo.Length > 0)
                raTask = (WaterMeterBillingRouteAddressTask)arrInfo[0];

            // The index still points at the entry the transfer applet was opened for, because
            // InitiateAddUpdate breaks before incrementing it.
            int index = Converter.CastToInt(GetStateValue(m_STATE_AL_Index));
            ArrayList alAddr = (ArrayList)GetStateValue(m_STATE_AL_AddrKey);
            ArrayList alPosition = (ArrayList)GetStateValue(m_STATE_AL_Position);
            ArrayList alRtAddr = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);

            int iAddrKey = Converter.CastToInt(alAddr[index]);
            int iPos = Converter.CastToInt(alPosition[index]);
            int iRtAddrKey = Converter.CastToInt(alRtAddr[index]);

            if (raTask == WaterMeterBillingRouteAddressTask.Skip)
            {
                // Skip moves past the entry without changing it, so processing resumes with the
                // next one.
                index++;
                SaveStateValue(m_STATE_AL_Index, index);
            }
            else if (raTask == WaterMeterBillingRouteAddressTask.Transfer)
            {
                // The index is saved as incremented before the transfer, so InitiateAddUpdate
                // resumes after this entry whatever the transfer does.
                index++;
                SaveStateValue(m_STATE_AL_Index, index);
                result += AddUpdateRouteAddress(iAddrKey, iPos, WaterMeterBillingRouteAddressTask.Transfer, iRtAddrKey);
            }
            else if(raTask == WaterMeterBillingRouteAddressTask.Stop)
            {
                // Stop sets the index to the list count. InitiateAddUpdate then runs no
                // iterations, sees index equal to count and closes the modal view, so the
                // remaining entries are dropped.
                SaveStateValue(m_STATE_AL_Index, alRtAddr.Count);
            }

            // A task value other than Skip, Transfer or Stop leaves the index unchanged, so the
            // same entry is examined again.
            if (result.IsSuccess)
                result += InitiateAddUpdate();
            return result;
        }

        public Result OnClickSelectAll()
        {
            Result result = Result.Success;
            GridState grid = GetControlValue(GetDecoratedName("gridAddr")) as GridState;
            if (grid != null && grid.Data != null && grid.Data.Table != null)
            {
                // Selection is by the first data column, which LoadSearchGrid fills with the
                // combined key such as "57-2". This keeps one row per address and position
                // distinct even though rows of one address share the address key.
                for (int i = 0; i < grid.Data.Count; i++)
                    result += grid.SelectRowByKey(grid.Data[i][0], true);
            }
            return result;
        }
        public Result OnClickClearAll()
        {
            Result result = Result.Success;
            GridState grid = GetControlValue(GetDecoratedName("gridAddr")) as GridState;
            // Only the selection is cleared; the loaded rows stay in the grid.
            if (grid != null)
                result += grid.ClearSelections();
            return result;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// CheckRouteAddressExists
        /// </summary>
        /// <param name="iAddrKey"></param>
        /// <param name="iPos"></param>
        /// <returns></returns>
        private Result CheckRouteAddressExists(int iAddrKey, int iPos)
        {
            Result result = Result.Success;
            int iRtAddrKey = 0;
            DBOperativeCollection oCollVw = new DBOperativeCollection();
            DBOperativeCollection oCollfilterByValue = new DBOperativeCollection();
            CDBSchema schema = null;
            DataSource ds = new DataSource();
            SchemaLoader sl = null;

            // The view selects RouteAddressesKey first, so column 0 of the result is the existing
            // route address key; RouteKey is selected as the second column.
            oCollVw.Add(new IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.RouteAddressesKey"));
            oCollVw.Add(new IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Route.RouteKey"));
            oCollfilterByValue.Add(new IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Address.AddressKey",
                                                            ComparisonOperator.Equal, iAddrKey));
            oCollfilterByValue.Add(new IDOperativeByCommonID("MeterManagement.Water", "RouteAddresses.Position",
                                                            ComparisonOperator.Equal, iPos));
            sl = new SchemaLoader(CurrentUser.GetProvider());
            
            // The schema is built from RouteAddresses and extended with Address and Route, so the
            // filters on address key and position and the Route columns can be resolved. Each step
            // runs only if the previous one succeeded.
            result += sl.GenerateSchemaByCommonID("MeterManagement.Water", "RouteAddresses", ref schema);
            if (result.IsSuccess)
                result += sl.AddToSchemaByCommonID("MeterManagement.Water", "RouteAddresses.Address", ref schema);
            if (result.IsSuccess)
                result += sl.AddToSchemaByCommonID("MeterManagement.Water", "RouteAddresses.Route", ref schema);
            if (result.IsSuccess)
                result += ds.Init(schema, CurrentUser.GetProvider());
            DataSet dtSet = null;
            if (result.IsSuccess)
                result += ds.Select(oCollVw, oCollfilterByValue, ref dtSet);
            if (result.IsSuccess && dtSet != null && dtSet.Tables.Count > 0 && dtSet.Tables[0].Rows.Count > 0)
            {
                // Only the first matching row is used. If the pair is on several routes, the
                // others are ignored.
                iRtAddrKey = Converter.CastToInt(dtSet.Tables[0].Rows[0][0]);
            }
            if (result.IsSuccess)
            {
                // Each list is created on first use and extended afterwards, and it is saved back
                // to state in both cases.
                if (GetStateValue(m_STATE_AL_AddrKey) != null)
                {
                    ArrayList alAddr = (ArrayList)GetStateValue(m_STATE_AL_AddrKey);
                    alAddr.Add(iAddrKey);
                    SaveStateValue(m_STATE_AL_AddrKey, alAddr);
                }
                else
                {
                    ArrayList alAddr = new ArrayList();
                    alAddr.Add(iAddrKey);
                    SaveStateValue(m_STATE_AL_AddrKey, alAddr);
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

                // The existing-key list receives either the found key or 0, so it always grows
                // with the other two lists. A later 0 means "add new" and a positive key means
                // "check for transfer".
                if (iRtAddrKey > 0)
                {
                    if (GetStateValue(m_STATE_AL_ExistRouteAddrKey) != null)
                    {
                        ArrayList alRtAddr = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);
                        alRtAddr.Add(iRtAddrKey);
                        SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alRtAddr);
                    }
                    else
                    {
                        ArrayList alRtAddr = new ArrayList();
                        alRtAddr.Add(iRtAddrKey);
                        SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alRtAddr);
                    }
                }
                else
                {
                    if (GetStateValue(m_STATE_AL_ExistRouteAddrKey) != null)
                    {
                        ArrayList alRtAddr = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);
                        alRtAddr.Add(0);
                        SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alRtAddr);
                    }
                    else
                    {
                        ArrayList alRtAddr = new ArrayList();
                        alRtAddr.Add(0);
                        SaveStateValue(m_STATE_AL_ExistRouteAddrKey, alRtAddr);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// AddUpdateRouteAddress
        /// </summary>
        /// <param name="iAddrKey"></param>
        /// <param name="iPos"></param>
        /// <param name="raTask"></param>
        /// <param name="iExistRouteAddrKey"></param>
        /// <returns></returns>
        private Result AddUpdateRouteAddress(int iAddrKey, int iPos, WaterMeterBillingRouteAddressTask raTask,  
                                            int iExistRouteAddrKey)
        {
            Result result = Result.Success;
            
            // A null component turns the result into a failure, so the body below is skipped.
            IRouteAddresses routeAddress = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses", CurrentUser);
            if (routeAddress == null)
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, "RouteAddress component is null in AddUpdateRouteAddress");

            if (result.IsSuccess)
            {
                routeAddress.Route.RouteKey      = Converter.CastToInt(GetStateValue(m_STATE_RouteKey));
                // Comments and field code start empty for a plain add; a transfer then replaces
                // them with the existing record's values.
                routeAddress.Comments            = String.Empty;
                routeAddress.FieldCode.Code      = String.Empty;
                routeAddress.Address.AddressKey  = iAddrKey;
                routeAddress.Position            = iPos;

                if (raTask == WaterMeterBillingRouteAddressTask.Transfer)
                {
                    IRouteAddresses rtAddress = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses", CurrentUser);
                    if (rtAddress != null)
                    {
                        rtAddress.RouteAddressesKey = iExistRouteAddrKey;
                        result += rtAddress.LoadByKey();
                        // The transferred position keeps the comments, field code and reread
                        // request number of the record it comes from.
                        routeAddress.Comments = rtAddress.Comments;
                        routeAddress.FieldCode.Code = rtAddress.FieldCode.Code;
                        routeAddress.RereadRequest.ServiceRequestNumber = rtAddress.RereadRequest.ServiceRequestNumber;

                        int iIndexNo = NullDefault.IntDefault;
                        int iSeqNo = NullDefault.IntDefault;
                        // The new record is placed after the current maximums. For example, maxima
                        // of 12 and 40 give index number 13 and sequence number 41. The sequence
                        // query runs only if the index query succeeded.
                        result += routeAddress.GetMaxIndexNo(ref iIndexNo);
                        if (result.IsSuccess)
                            result += routeAddress.GetMaxSequenceNumber(ref iSeqNo);
                        if (result.IsSuccess)
                        {
                            routeAddress.IndexNumber = iIndexNo + 1;
                            routeAddress.SequenceNumber = iSeqNo + 1;
                            // The transfer is invoked on the loaded existing record, with the
                            // newly built record as its target.
                            result += rtAddress.TransferMeterPosition(routeAddress);
                        }
                    }
                    else
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, "RouteAddresses Componenet is null in AddUpdateRouteAddress");
                }
                else if (raTask == WaterMeterBillingRouteAddressTask.Add)
                {
                    int iIndexNo = NullDefault.IntDefault;
                    int iSeqNo = NullDefault.IntDefault;
                    // A plain add takes the same next index and sequence numbers as a transfer.
                    result += routeAddress.GetMaxIndexNo(ref iIndexNo);
                    if (result.IsSuccess)
                        result += routeAddress.GetMaxSequenceNumber(ref iSeqNo);
                    if (result.IsSuccess)
                    {
                        routeAddress.IndexNumber = iIndexNo + 1;
                        routeAddress.SequenceNumber = iSeqNo + 1;
                        result += routeAddress.AddRouteAddress();
                    }
                }
            }

            // A collection-changed-since-load code shows the localized RecordModified message,
            // logs the result and is then reset to success. This lets processing of the remaining
            // entries continue.
            if (result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad)
            {
                DisplayMessage("RecordModified");
                ServerApplication.LogEntry("AddUpdateRouteAddress", result);
                result = Result.Success;
            }

            return result;
        }

        /// <summary>
        /// InitiateAddUpdate
        /// </summary>
        /// <returns></returns>
        private Result InitiateAddUpdate()
        {
            Result result = Result.Success;
            int index = 0;
            ArrayList alRtAddr = new ArrayList(); 
            // With no lists in state the count is 0, the loop does not run, and the modal view
            // closes at once.
            if (GetStateValue(m_STATE_AL_ExistRouteAddrKey) != null)
            {
                alRtAddr = (ArrayList)GetStateValue(m_STATE_AL_ExistRouteAddrKey);
                if (GetStateValue(m_STATE_AL_Index) != null)
                    index = Converter.CastToInt(GetStateValue(m_STATE_AL_Index));
                else
                    index = 0;
            }

            while (index < alRtAddr.Count)
            {
                if (!result.IsSuccess)
                    break;
                // The current index is saved before each entry so the transfer callback knows
                // which entry it is answering.
                SaveStateValue(m_STATE_AL_Index, index);

                if (Converter.CastToInt(alRtAddr[index]) > 0)
                {
                    // check if already exists
                    IRouteAddresses rtAddress = (IRouteAddresses)NewComponent("Welririx.MeterManagement.Water.RouteAddresses", CurrentUser);
                    if (rtAddress != null)
                    {
                        rtAddress.RouteAddressesKey = Converter.CastToInt(alRtAddr[index]);
                        result += rtAddress.LoadByKey();

                        if (result.IsSuccess)
                        {
                            int iRtKeyParam = Converter.CastToInt(GetStateValue(m_STATE_RouteKey));
                            int iRtKeyExist = rtAddress.Route.RouteKey;
                            // An existing route address already on the target route needs no work
                            // and is passed over. Only one on a different route needs a decision.
                            if (iRtKeyParam != iRtKeyExist)
                            {
                                // The child applet gets the existing route address key and the
                                // target route key, and reports Skip, Transfer or Stop to
                                // OnTransferRouteAddressAppletClose.
                                result += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingTransferRouteAddressApplet",
                                        new EventDelegate(OnTransferRouteAddressAppletClose), Converter.CastToInt(alRtAddr[index]),
                                        Converter.CastToInt(GetStateValue(m_STATE_RouteKey)));
                                // Breaking before the increment leaves the index below the count,
                                // so the modal view stays open while the child applet is shown.
                                break;
                            }
                        }
                    }
                    else
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, 
                                        "RouteAddresses component is null in InitiateUpdate");
                }
                else
                {
                    // Entries with key 0 are read from the parallel lists at the same index and
                    // added as new route addresses.
                    ArrayList alAddr = (ArrayList)GetStateValue(m_STATE_AL_AddrKey);
                    ArrayList alPosition = (ArrayList)GetStateValue(m_STATE_AL_Position);
                    result += AddUpdateRouteAddress(Converter.CastToInt(alAddr[index]), Converter.CastToInt(alPosition[index]), WaterMeterBillingRouteAddressTask.Add, 0);
                }
                index++;
            }
            // The view closes only when all entries were handled. A failure or a pending transfer
            // leaves index below the count and keeps it open.
            if (index == alRtAddr.Count)
                result += CloseModalView(true);
            return result;
        }

        /// <summary>
        /// LoadSearchGrid
        /// </summary>
        /// <returns></returns>
        private Result LoadSearchGrid()
        {
            Result result = Result.Success;
            DBOperativeCollection oCollVw = new DBOperativeCollection();
            DBOperativeCollection oCollfilterByValue = new DBOperativeCollection();

            // Without the embedded address search applet nothing is queried and the grid is left
            // as it is.
            VisualDelegate searchDelegate = FindChild("Welririx.Property.AddressSearchApplet");
            
            if (searchDelegate != null)
            {
                
                // The search applet fills both collections with the columns to select and the
                // filter values the user entered.
                result += CallChildApplet(searchDelegate, "GetSearchParams", oCollVw, oCollfilterByValue, true);
                SqlBuilder sql = new SqlBuilder(Context.CurrentUser.GetProvider());
                DataSetPager ptrDataSet = null;
                DataTablePager ptrDataTbl = null;

    
                if (result.IsSuccess && sql != null)
                {
                    sql.InitializeQuery();
                    result += sql.AddTableToQuery("Property", m_Address);
                    
                    // The extra address tables depend on the configured culture. Australian and
                    // New Zealand settings use street type, Canadian settings use pre-direction,
                    // and all others use pre-direction and suffix.
                    switch (ServerApplication.SysConfig.Culture.Name.ToLower())
                    {
                        case "en-au":
                        case "en-nz":
                            result += sql.AddTableToQuery("Property", "Address.StreetType");    
                            break;
                        case "en-ca":
                            result += sql.AddTableToQuery("Property", "Address.PreDirection");    
                            break;
                        default:
                            result += sql.AddTableToQuery("Property", "Address.PreDirection");
                            result += sql.AddTableToQuery("Property", "Address.Suffix");
                            break;
                    }
                    
                }

                if (result.IsSuccess)
                {
                    // Add the conditions to the query

                    if (oCollVw != null)
                    {
                        sql.SetAllSelectColumns(oCollVw);
                    }

                    if (oCollfilterByValue != null)
                    {
                        object objValue = GetControlValue(GetDecoratedName("ebArea"));
                        // Empty text boxes add no filter, so a blank area or subdivision code
                        // matches every value.
                        if (objValue != null && objValue.ToString().Length > 0)
                        {
                            oCollfilterByValue.Add(new IDOperativeByCommonID("Property", "Address.Area",
                                                               ComparisonOperator.Equal, objValue.ToString()));
                        }

                        objValue = GetControlValue(GetDecoratedName("ebSubDivisionCode"));
                        if (objValue != null && objValue.ToString().Length > 0)
                        {
                            oCollfilterByValue.Add(new IDOperativeByCommonID("Property", "Address.SubDivisionCode",
                                                               ComparisonOperator.Equal, objValue.ToString()));
                        }

                        objValue = GetControlValue(GetDecoratedName("ddLoadStreetNo"));
                        if (objValue != null)
                        {
                            string sAddrLoad = objValue.ToString();
                            // Even and Odd match on the last character of the number. Australian
                            // and New Zealand settings filter on HouseNumber, all others on
                            // StreetNumber, and any other choice adds no filter.
                            switch (ServerApplication.SysConfig.Culture.Name.ToLower())
                            {
                                case "en-au":
                                case "en-nz":
                                    if (sAddrLoad.Equals("Even"))
                                        oCollfilterByValue.Add(new IDOperativeByCommonID("Property", "Address.HouseNumber",
                                                                                        ComparisonOperator.Like, "%[0,2,4,6,8]"));
                                    else if (sAddrLoad.Equals("Odd"))
                                        oCollfilterByValue.Add(new IDOperativeByCommonID("Property", "Address.HouseNumber",
                                                                                        ComparisonOperator.Like, "%[1,3,5,7,9]"));
                                    break;
                                default:
                                    if (sAddrLoad.Equals("Even"))
                                        oCollfilterByValue.Add(new IDOperativeByCommonID("Property", "Address.StreetNumber",
                                                                                        ComparisonOperator.Like, "%[0,2,4,6,8]"));
                                    else if (sAddrLoad.Equals("Odd"))
                                        oCollfilterByValue.Add(new IDOperativeByCommonID("Property", "Address.StreetNumber",
                                                                                        ComparisonOperator.Like, "%[1,3,5,7,9]"));
                                    break;
                            }
                        }
                        // Only addresses with no expiry date or one later than the server's
                        // current date are listed.
                        DateTime now = ServerApplication.GetDateNow();
                        oCollfilterByValue.Add<IAddress>(x => x.ExpireDate == null || x.ExpireDate > now);
                        sql.SetAllWhereOperatives(oCollfilterByValue);
                    }

                    result += sql.ExecuteSql(ref ptrDataSet);
                }

                if (result.IsSuccess && ptrDataSet != null && ptrDataSet.Tables.Count > 0)
                    ptrDataTbl = ptrDataSet.Tables[0];

                if (result.IsSuccess && ptrDataTbl != null)
                {
                    DataTable dtAddrs = new DataTable();
                    dtAddrs.Columns.Add(new DataColumn("gcAddressKeyPosition", typeof(string)));
                    dtAddrs.Columns.Add(new DataColumn("gcAddressKey", typeof(int)));
                    dtAddrs.Columns.Add(new DataColumn("gcAddress", typeof(string)));
                    dtAddrs.Columns.Add(new DataColumn("gcPosition", typeof(int)));
                    dtAddrs.Columns.Add(new DataColumn("gcArea", typeof(string)));
                    dtAddrs.Columns.Add(new DataColumn("gcSubDiv", typeof(string)));

                    // One Address component is reused for every row and cleared before each load;
                    // if it is null the failure stops the loop before its first use.
                    IAddress iAddr = (IAddress)NewComponent("Welririx.Property.Address", CurrentUser);
                    if (iAddr == null)
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, "Address componenet is null in LoadSearchGrid");

                    foreach (DataRow row in ptrDataTbl.Rows)
                    {
                        if (!result.IsSuccess)
                            break;
                        result += iAddr.Clear();
                        // The address key is read from the third column of the query result, so
                        // the column order supplied by the search applet must keep it there.
                        iAddr.AddressKey = Converter.CastToInt(row[2]);
                        result += iAddr.LoadByKey();
                        string sAddr = NullDefault.StringDefault;
                        if (result.IsSuccess)
                            result += iAddr.AsString(ref sAddr);
                        int iNoPos = 0;
                        if (result.IsSuccess)
                            result += GetNoOfMeterPositions(iAddr.AddressKey, out iNoPos);
                        if (result.IsSuccess)
                        {
                            // An address with no meter positions still gets one row at position 1.
                            // For example, a maximum position of 3 adds rows "57-3", "57-2" and
                            // "57-1" in that order.
                            if (iNoPos == 0)
                                iNoPos = 1;
                            for(int i = iNoPos; i >= 1; i--)
                                dtAddrs.Rows.Add(Converter.CastToString(iAddr.AddressKey) + "-" + Converter.CastToString(i), iAddr.AddressKey, sAddr, i, iAddr.Area.Code, iAddr.SubDivisionCode.Code);
                        }
                    }

                    object objAddr = GetControlValue(GetDecoratedName("gridAddr"));
                    if (objAddr != null)
                    {
                        GridState state = (GridState)objAddr;
                        // Old rows are removed before the new table is added, so the grid shows
                        // only this search's results.
                        result += state.ClearData();
                        if (result.IsSuccess)
                            result += state.AddData(dtAddrs, false);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// GetNoOfMeterPositions
        /// </summary>
        /// <param name="iAddrKey"></param>
        /// <param name="iNoPos"></param>
        /// <returns></returns>
        private Result GetNoOfMeterPositions(int iAddrKey, out int iNoPos)
        {
            Result result = Result.Success;
            iNoPos = 0;
            DBOperativeCollection oCollVw = new DBOperativeCollection();
            DBOperativeCollection oCollfilterByValue = new DBOperativeCollection();
            oCollVw.Add(new IDOperativeByCommonID("AssetManagement", "AssetLocation.Position"));
            oCollfilterByValue.Add(new IDOperativeByCommonID("AssetManagement", "AssetLocation.Address.AddressKey",
                                                            ComparisonOperator.Equal, iAddrKey));
            oCollfilterByValue.Add(new IDOperativeByCommonID("AssetManagement", "AssetLocation.AssetType.AssetType",
                                                            ComparisonOperator.Equal, 42));
            CDBSchema schema = null;
            DataSource ds = new DataSource();
            SchemaLoader sl = new SchemaLoader(CurrentUser.GetProvider());
            result += sl.GenerateSchemaByCommonID("AssetManagement", "AssetLocation", ref schema);
            if (result.IsSuccess)
                result += sl.AddToSchemaByCommonID("AssetManagement", "AssetLocation.Address", ref schema);
            if (result.IsSuccess)
                result += sl.AddToSchemaByCommonID("AssetManagement", "AssetLocation.AssetType", ref schema);
            if (result.IsSuccess)
                result += ds.Init(schema, CurrentUser.GetProvider());
            DataSet dtSet = null;
            if (result.IsSuccess)
                result += ds.Select(oCollVw, oCollfilterByValue, ref dtSet);
            if (result.IsSuccess && dtSet != null && dtSet.Tables.Count > 0 && dtSet.Tables[0].Rows.Count > 0)
            {
                // Scanning for the maximum means the result does not depend on row order.
                foreach (DataRow dtRow in dtSet.Tables[0].Rows)
                    iNoPos = Math.Max(iNoPos, Converter.CastToInt(dtRow[0]));
            }

            return result;
        }

        /// <summary>
        /// DisplayMessage
        /// </summary>
        /// <param name="sMsgID"></param>
        private Result DisplayMessage(string sMsgID)
        {
            Result result = Result.Success;
            string sMessage = null;
            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref sMessage, this, sMsgID);
            }

            if (result.IsSuccess && sMessage != null && sMessage.Length > 0)
            {
                result += OpenMessageBox(sMessage);
            }
            return result;
        }
        #endregion

        #region ResultCodes
        /// <summary>
        /// Result codes used in the Result objects this applet creates, for example ComponentIsNull
        /// when a component could not be created.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long ComponentIsNullFromCompList = 0;
            public static long LoadError = 1;
            public static long ObjectIsNull = 2;
            public static long ComponentIsNull = 3;
        }
        #endregion
    }

}
