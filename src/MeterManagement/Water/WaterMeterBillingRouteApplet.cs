/*
 * Runs a modal page for creating or changing a water billing route and managing its list of meter
 * positions, which are stored as route address records. The route lives in CompList under one id,
 * and session state values carry the task (Create or Modify), a re-index flag, a refresh-tree flag
 * and the selected grid rows from one request to the next. InitView loads or prepares the route
 * and saves the task before the page opens. InitialLoad then reads that task to show averages,
 * swap in the grid view and load meter positions through a paged SQL query, whose AfterPage
 * handler fills in formatted addresses. Saving first checks that no other route uses the same
 * route id, and the rearrange and re-index dialogs write new index numbers in order and then
 * resequence the route.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.MeterManagement.Water
{
    
    //-----------------------------------------------------------------------------
    public class WaterMeterBillingRouteApplet : Welririx.UI.Web.ChildVisualApplet
    {
        /// <summary>
        /// Result codes for this applet's failures; each one is passed as the code of a new Result
        /// together with a severity and a message.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long ComponentIsNullFromCompList = 0; //0
            public static long LoadError = 1; //1
            public static long ObjectIsNull = 2; //2
            public static long ComponentIsNull = 3; //3
            public static long FailedOperation = 4; //4
        }

        /// <summary>
        /// Id under which SetDefaultValues registers the route component in CompList; every handler
        /// looks the route up by this id and handles a missing component with a null check.
        /// </summary>
        private const string m_Route = "Route";

        private const string m_RouteAddr = "RouteAddresses";
        private const string m_RouteAddrColl = "RouteAddressesCollection";
        /// <summary>
        /// Session key for the WaterMeterBillingRouteTask. InitView writes it, InitialLoad and
        /// DefaultSaveRule read it, and a successful save sets it to Modify.
        /// </summary>
        private const string m_STATE_WaterMeterBillingRouteTask = "WaterMeterBillingRouteTask";
        private const string m_STATE_RouteAddrTask = "WaterMeterBillingRouteAddressTask";
        private const string m_STATE_RouteAddrCycleCode = "WaterMeterBillingRouteAddressCycleCode";
        /// <summary>
        /// Session key for a bool that OnSaveRoute sets after a new route is created; OnClickClose
        /// reads it to decide whether to close with a "Refresh" argument.
        /// </summary>
        private const string m_STATE_RefreshTree = "RefreshTree";
        /// <summary>
        /// Session key that holds "REINDEX" while the re-index dialog is open. InitialLoad skips
        /// all of its loading while it is set, and InitView, OnCloseRearrange and OnSaveIndex reset
        /// it to an empty string.
        /// </summary>
        private const string m_STATE_ReIndex = "ReIndex";
        /// <summary>
        /// Session key for the selected grid rows that OnClickReIndex stores, so OnSaveIndex can
        /// read them after the dialog posts back.
        /// </summary>
        private const string m_STATE_GridState = "GridState";
        /// <summary>
        /// Moniker used both to register the route in CompList and to create the separate route
        /// instance that ValidateRoute loads by route id.
        /// </summary>
        private const string m_ROUTEMoniker = "Welririx.MeterManagement.Water.Route";
        /// <summary>
        /// Moniker for the single route address components created for delete, reindex and
        /// resequence work.
        /// </summary>
        private const string m_ROUTEADDRESSESMoniker = "Welririx.MeterManagement.Water.RouteAddresses";

        /// <summary>
        /// Page for this applet's view, built on the base PagePath; the modal window in InitView
        /// and SetViewPage in the Create path both point at it.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return this.PagePath + "/WaterMeterBillingRoute.aspx";
            }
        }

        public WaterMeterBillingRouteApplet()
            : base()
        {
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        protected override Result SetDefaultValues()
        {
            // Buttons and text boxes that don't cause validation are left out of page validation
            // for this page.
            this.PageValidationMode = PageValidationMode.ExcludeButtonsAndNonCausingTextBoxValidators;

            Result r = base.SetDefaultValues();

            if (r.IsSuccess)
            {
                // The route is registered only when the base defaults succeed; each later handler
                // guards its CompList lookup with a null check in case it is missing.
                CompList.Add(m_ROUTEMoniker, m_Route);
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        protected override void CleanUpStateSettings()
        {
            // Base cleanup runs first. Then each session key this applet writes is cleared, so the
            // next opening starts without a stale task, re-index flag, refresh flag or saved grid
            // selection.
            base.CleanUpStateSettings();

            ClearStateValue(m_STATE_WaterMeterBillingRouteTask);
            ClearStateValue(m_STATE_RouteAddrTask);
            ClearStateValue(m_STATE_RefreshTree);
            ClearStateValue(m_STATE_RouteAddrCycleCode);
            ClearStateValue(m_STATE_ReIndex);
            ClearStateValue(m_STATE_GridState);
        }

        //-----------------------------------------------------------------------------
        public Result InitView(int iRouteKey)
        {
            // Opens an existing route for modification: loads the route by key, opens the page as
            // a modal window and records the Modify task.
            Result r = Result.Success;

            // A user without this access right gets Success at once, with no route loaded, no
            // window opened and no task saved.
            if (CurrentUser.HasAccess(29254) == false)
            {
                //
                // Do nothing except return Success.  The OnDefault Server
                // rule has disabled the navbar save button and will disable
                // the appropriate top-level entries in the tree menu (if exists).
                //

                return r;
            }

            //
            // Load the Route Component for MODIFY.
            //

            IRoute route = (IRoute)CompList.GetByID(m_Route);
            // A missing route adds a Severe result, and every step below that is guarded by
            // IsSuccess then does nothing.
            if (route == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in InitView");
            }

            if (r.IsSuccess)
            {
                // The key has to be set before LoadByKey, because the load reads it from the
                // component.
                route.RouteKey = iRouteKey;
                r += route.LoadByKey();
            }

            //
            // Open the modal window.
            //

            if (r.IsSuccess)
            {
                // The 1100 by 836 window opens only after the route has loaded.
                r += OpenModalWindow(PageUrl, 1100, 836, "Billing Route");
            }

            //
            // Save the Task:
            //

            SaveStateValue(m_STATE_WaterMeterBillingRouteTask, WaterMeterBillingRouteTask.Modify);
            // The task and the cleared re-index flag are saved even if loading failed, so the next
            // InitialLoad takes the Modify path and runs its normal loading.
            SaveStateValue(m_STATE_ReIndex, "");

            return r;
        }

        //-----------------------------------------------------------------------------
        public Result InitView(WaterMeterBillingRouteTask rTask, string sCode, int iRouteKey)
        {
            // Prepares the route for a given task: Create puts the reading cycle code on the
            // unsaved route, and Modify loads the route by key.
            Result r = Result.Success;

            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in InitView");
            }

            // Any task other than Create or Modify leaves the route untouched and only saves the
            // task.
            if (r.IsSuccess && rTask == WaterMeterBillingRouteTask.Create)
            {
                route.ReadingCycle.Code = sCode; // Set the Reading Cycle Code.
            }
            else if (r.IsSuccess && rTask == WaterMeterBillingRouteTask.Modify)
            {
                route.RouteKey = iRouteKey;
                r += route.LoadByKey();
            }

            // Only Create sets the view page here; the Modify path loads the route but does not
            // open or set any page in this method.
            if (r.IsSuccess && rTask == WaterMeterBillingRouteTask.Create)
            {
                //
                // Open the Modal Window.
                //

                r += SetViewPage(this.PageUrl);
            }

            //
            // Save the Task
            //

            SaveStateValue(m_STATE_WaterMeterBillingRouteTask, rTask);
            // Clearing the flag ensures that InitialLoad does not treat the next load as a
            // re-index postback.
            SaveStateValue(m_STATE_ReIndex, "");

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        protected override Result InitialLoad()
        {

            // Base loading runs first, and a failure there skips the route setup below.
            Result r = base.InitialLoad();
            // While the re-index dialog is open the flag reads "REINDEX", and none of the loading
            // below runs, so the averages and grid are left as they are.
            if (Converter.CastToString(GetStateValue(m_STATE_ReIndex)) != "REINDEX" && r.IsSuccess)
            {

                // The unboxing cast needs InitView to have saved a task first; a missing value
                // would fail the cast.
                WaterMeterBillingRouteTask rTask = (WaterMeterBillingRouteTask)GetStateValue(m_STATE_WaterMeterBillingRouteTask);
                IRoute route = (IRoute)CompList.GetByID(m_Route);

                //
                // Load Average consumption and update labels
                //
                r += LoadAverages(route);

                // Modify swaps in the grid view, loads the meter positions and disables Save until
                // an edit. Create only sets a default time interval unit on the new route.
                if (rTask == WaterMeterBillingRouteTask.Modify)
                {
                    //
                    // Modify Route:
                    //

                    r += this.OnOpenModifyRoute();

                    //
                    // Load Meter Positions
                    //

                    if (r.IsSuccess)
                    {
                        r += LoadMeterPositionsGrid();

                        if (r.IsSuccess)
                        {
                            // Save starts disabled on a newly opened Modify view; OnTextChanged
                            // turns it back on when the user edits.
                            r += Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                        }
                    }
                }
                else if (rTask == WaterMeterBillingRouteTask.Create)
                {
                    //
                    // Create Route:
                    //

                    r += this.OnOpenCreateRoute();
                }
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        private Result LoadAverages(IRoute route)
        {
            // Fills the cycle and route average labels, converting both averages with two factors
            // taken from the route's reading cycle.
            Result r = Result.Success;

            double dRouteAverageConsumption = route.AverageConsumption;
            double dRouteCycleAverageConsumption = route.ReadingCycle.AverageConsumption;
            // When the reading cycle has no unit of measure (the string default), "Cubic Feet" is
            // used for the unit labels and the unit factor lookup.
            string sUnitOfMeasure = (route.ReadingCycle.UnitOfMeasure == NullDefault.StringDefault ? "Cubic Feet" : route.ReadingCycle.UnitOfMeasure); // returns default if not found
            double dConversionFactor = NullDefault.DoubleDefault;
            // If the first factor lookup fails, no label or value is set and the failed result is
            // returned.
            r += route.ReadingCycle.GetConversionFactor(ref dConversionFactor);
            if (r.IsSuccess)
            {
                //
                //convert average consumption from cubic feet to reading cycle unit of measure
                //
                dRouteAverageConsumption = dRouteAverageConsumption * dConversionFactor;
                dRouteCycleAverageConsumption = dRouteCycleAverageConsumption * dConversionFactor;

                //
                // conver from Cubic Feet to UnitOfMeasure 
                //
                double dUnitConversionFactor = NullDefault.DoubleDefault;
                r += route.ReadingCycle.GetUnitConversionFactor(sUnitOfMeasure, ref dUnitConversionFactor);

                // The four control updates below run whether or not the unit factor lookup
                // succeeded; when it fails they show values multiplied by the first factor only.
                if (r.IsSuccess)
                {
                    dRouteAverageConsumption = dRouteAverageConsumption / dUnitConversionFactor;
                    dRouteCycleAverageConsumption = dRouteCycleAverageConsumption / dUnitConversionFactor;
                }

                // Both unit labels show the same unit as the one used for the unit factor.
                r += this.SetControlAttributeContaining("UOMCycleAverage", "Text", sUnitOfMeasure);
                r += this.SetControlValueContaining("cycleAverage", dRouteCycleAverageConsumption);
                r += this.SetControlAttributeContaining("routeAverageUOM", "Text", sUnitOfMeasure);
                r += this.SetControlValueContaining("routeAverage", dRouteAverageConsumption);
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public override Result DefaultSaveRule()
        {
            // Save rule: checks the route id for duplicates, then modifies or creates the route,
            // and afterwards locks Save until the next edit.
            Result r = Result.Success;
            bool bValidRoute = false;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route != null)
            {
                WaterMeterBillingRouteTask rTask = (WaterMeterBillingRouteTask)GetStateValue(m_STATE_WaterMeterBillingRouteTask);

                // bValidRoute is false when another route already has this route id.
                // ValidateRoute's result is checked first, because bValidRoute means nothing if
                // that lookup failed.
                r += ValidateRoute(route, rTask, out bValidRoute);

                if (r.IsSuccess)
                {
                    if (bValidRoute)
                    {
                        // Modify updates the existing route. Any other task creates the route and
                        // then calls OnSaveRoute, which swaps in the grid view, loads the meter
                        // positions and sets the refresh-tree flag.
                        if (rTask == WaterMeterBillingRouteTask.Modify)
                        {
                            r += route.ModifyRoute();
                        }
                        else
                        {
                            r += route.CreateRoute();
                            if (r.IsSuccess)
                            {
                                r += OnSaveRoute();
                            }
                        }

                        if (r.IsSuccess)
                        {
                            // After a successful save the page is marked clean and the task
                            // becomes Modify, so a second save updates the new route instead of
                            // creating it again; Save is also disabled.
                            this.IsClean = true;
                            SaveStateValue(m_STATE_WaterMeterBillingRouteTask, WaterMeterBillingRouteTask.Modify);
                            if (r.IsSuccess)
                            {
                                r += Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                            }
                        }
                    }
                    else
                    {
                        // For a duplicate route id the user sees the message, the result is
                        // logged, and r is reset to Success, so the save rule reports no error and
                        // nothing is saved.
                        r += this.DisplayMessage("DuplicateRouteId");
                        ServerApplication.LogEntry("DefaultSaveRule", r);
                        r = Result.Success;
                    }
                }
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in DefaultSaveRule");
            }

            // The combined result's code is compared to the collection-changed code; in that case
            // the user is told the record was modified, the result is logged and r is reset to
            // Success.
            if (r.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad)
            {
                r += this.DisplayMessage("RecordModified");
                ServerApplication.LogEntry("DefaultSaveRule", r);
                r = Result.Success;
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnTextChanged()
        {
            Result r = Result.Success;
            // Save is enabled only for users who have modify access; for other users it stays
            // disabled.
            if (CurrentUser.HasAccess((int)WaterMeterBillingViews.ModifyAccess))
            {
                r += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", false));
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnAddMeterPosition()
        {
            Result r = Result.Success;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route != null)
            {
                // The search applet gets the route id and key. Its close handler reloads the grid
                // every time, whatever the popup returns.
                r += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingMeterPositionUSSearchApplet", new EventDelegate(OnMeterPositionSearchPopupClose), new object[] { route.RouteId, route.RouteKey });
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in OnAddMeterPosition");
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnChangeMeterPosition(object[] arrInfo)
        {
            Result r = Result.Success;
            // The first element is the route address key, cast to int for the child applet; a null
            // or empty array opens nothing and returns Success.
            if (arrInfo != null && arrInfo.Length > 0)
            {
                r += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingModifyRouteAddressApplet", new EventDelegate(OnModifyRouteAddressAppletClose), new object[] { Converter.CastToInt(arrInfo[0]) });
            }
            return r;
        }


        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnModifyRouteAddressAppletClose(params object[] arrInfo)
        {
            Result r = Result.Success;
            // The grid is reloaded only when the child applet's first return value equals
            // "Refresh".
            if (arrInfo != null && arrInfo.Length > 0 && arrInfo[0].Equals("Refresh"))
            {
                r += LoadMeterPositionsGrid();
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnDeleteMeterPosition()
        {
            // Deletes the route addresses whose keys the grid reports as deleted, then reloads the
            // grid.
            Result r = Result.Success;

            object oValue = GetControlValue(GetDecoratedName("gridMeterPositions"));
            GridState gsMeterPos = null; // Store the User selected ROW

            // With no grid value, a Severe result is added and gsMeterPos stays null, so the
            // delete loop is skipped.
            if (oValue != null)
            {
                gsMeterPos = (GridState)oValue;
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Severe,
                  "Grid control value is null in OnDeleteMeterPosition");
            }

            //
            // create the object for deletion
            //

            IRouteAddresses oRouteAddr = (IRouteAddresses)NewComponent(m_ROUTEADDRESSESMoniker, this.CurrentUser);
            if (oRouteAddr == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                      "RouteAddress componenet is null in OnDeleteMeterPosition");
            }

            //
            // delete each selected row
            //

            if (gsMeterPos != null)
            {
                // The loop runs over the grid's DeletedKeys, not its selected rows. One component
                // is reused for every key, and it stops at the first failure.
                foreach (int iRouteAddrKey in gsMeterPos.DeletedKeys)
                {
                    if (r.IsSuccess == false)
                    {
                        break;
                    }
                    else
                    {
                        // Clearing before each key stops fields from the previous record carrying
                        // over into the next load and delete.
                        r += oRouteAddr.Clear();

                        //
                        // set only the routeaddressKey for the component.
                        //

                        oRouteAddr.RouteAddressesKey = iRouteAddrKey;

                        r += oRouteAddr.LoadByKey();
                        // A key with no matching record is skipped without a delete and without
                        // failing.
                        if (r.IsSuccess && !(r.IsNoDataFound))
                        {
                            r += oRouteAddr.DeleteRouteAddress();
                        }
                    }
                }
            }

            // The grid is reloaded only if every delete succeeded. A collection-changed failure
            // shows a message, is logged and becomes Success, but the grid is not reloaded in that
            // case.
            if (r.IsSuccess)
            {
                r += LoadMeterPositionsGrid();
            }
            else if (r.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad)
            {
                DisplayMessage("RecordModified");
                ServerApplication.LogEntry("OnDeleteMeterPosition", r);
                r = Result.Success;
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public override Result GridRearrangeClosed(params object[] args)
        {
            // Called when the grid rearrange popup closes. It saves the grid's new row order as
            // index numbers, resequences the route, then reloads the grid.
            Result r = Result.Success;

            r += SaveGridIndices();

            if (r.IsSuccess)
            {
                // Resequencing runs only after the new index numbers are stored, because it works
                // from the route's saved records.
                r += ReSequenceRouteMeterPositions();
            }

            //
            // Load the Grid again
            //
            if (r.IsSuccess)
            {
                r += LoadMeterPositionsGrid();
            }


            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnMeterPositionSearchPopupClose(params object[] arrGridInfo)
        {
            Result r = Result.Success;

            r += LoadMeterPositionsGrid();

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnClickClose()
        {
            // Closes the view; after a new route has been created it passes "Refresh" so the
            // caller can update its tree.
            Result r = Result.Success;
            bool bRefreshTree = false;
            // The flag is null until OnSaveRoute sets it, and null counts as false.
            if (this.GetStateValue(m_STATE_RefreshTree) != null)
            {
                bRefreshTree = (bool)this.GetStateValue(m_STATE_RefreshTree);
            }

            if (bRefreshTree)
            {
                // With the flag set, the view closes with "Refresh" as its argument; otherwise the
                // base close rule is used.
                r += this.CloseView(true, new object[] { "Refresh" });
            }
            else
            {
                r += base.DefaultCloseRule();
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnClickModifySeqNum()
        {
            Result r = Result.Success;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in OnClickModifySeqNum");
            }
            else
            {
                // Opens the sequence-number editor with only the route key; its close handler
                // reloads the grid when the editor returns "Refresh".
                r += CallChildApplet("Welririx.MeterManagement.Water.ModifySeqNumbersApplet", new EventDelegate(OnModifySeqNumPopupClose), new object[] { route.RouteKey });
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnModifySeqNumPopupClose(params object[] arrInfo)
        {
            Result r = Result.Success;
            // The first value goes through ToString before it is compared with "Refresh".
            if (arrInfo != null && arrInfo.Length > 0 && arrInfo[0].ToString().Equals("Refresh"))
            {
                r += LoadMeterPositionsGrid();
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnClickTrasferMeterPositions()
        {
            Result r = Result.Success;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in OnClickTrasferMeterPositions");
            }
            else
            {
                object oValue = GetControlValue(GetDecoratedName("gridMeterPositions"));
                if (oValue != null)
                {
                    GridState gsMeterPos = (GridState)oValue;
                    // At least one selected row is required. The transfer applet gets the route id
                    // and the whole grid state; a null grid value does nothing and returns
                    // Success.
                    if (gsMeterPos.SelectedRows.Count > 0)
                    {
                        r += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingTransferMeterPositionsApplet", new EventDelegate(OnTrasferMeterPositionsPopupClose), new object[] { route.RouteId, gsMeterPos });
                    }
                    else
                    {
                        r += DisplayMessage("MustSelectMeterPositions");
                    }
                }
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnTrasferMeterPositionsPopupClose(params object[] arrInfo)
        {
            Result r = Result.Success;
            // The grid is reloaded only when the transfer popup returns "Refresh".
            if (arrInfo != null && arrInfo.Length > 0 && arrInfo[0].ToString().Equals("Refresh"))
            {
                r += LoadMeterPositionsGrid();
            }
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        private Result OnSaveRoute()
        {
            // Runs after a new route is created: shows the grid view, loads its (empty) meter
            // positions and asks for a tree refresh on close.
            Result r = Result.Success;

            //
            // swap modify buttons
            //
            if (r.IsSuccess)
            {
                // The grid user control replaces the placeholder, and the positions load now that
                // the route has a key. The refresh-tree flag is saved after this whether or not
                // the swap succeeded.
                r += this.SwapView("uccRouteGrid", this.PagePath + "/WaterMeterBillingRouteGrid.ascx");
                if (r.IsSuccess)
                {
                    r += LoadMeterPositionsGrid();
                }
            }

            //
            // refresh tree
            //
            SaveStateValue(m_STATE_RefreshTree, true);

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        private Result OnOpenModifyRoute()
        {
            Result r = Result.Success;

            //
            // swap modify buttons
            //
            if (r.IsSuccess)
            {
                // A route opened for modification gets the same grid user control that a newly
                // saved route gets.
                r += this.SwapView("uccRouteGrid", this.PagePath + "/WaterMeterBillingRouteGrid.ascx");
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        private Result OnOpenCreateRoute()
        {
            Result r = Result.Success;

            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is null in OnOpenCreateRoute");
            }
            else
            {
                // A new route starts with TimeUnit.M as its time interval unit, before the user
                // edits it.
                route.TimeIntervalUnit = TimeUnit.M;
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        /// <summary>
        /// Displays the message coming from the message string table.
        /// This is hardwired to display a popup.
        /// </summary>
        /// <param name="sMsgID"></param>
        private Result DisplayMessage(string sMsgID)
        {
            // When ServerApplication.Strings is null, sMsg stays null, no box opens and Success is
            // returned.
            Result r = Result.Success;
            string sMsg = null;

            if (ServerApplication.Strings != null)
            {
                r += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMsgID);
            }

            // A message that is null or empty after loading is not shown, and no error is raised.
            if (r.IsSuccess && (sMsg != null) && (sMsg.Length > 0))
            {
                r += base.OpenMessageBox(sMsg);
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        /// <summary>
        /// Displays the message coming from the message string table.
        /// This is hardwired to display a popup.
        /// </summary>
        /// <param name="sMsgID"></param>
        private Result DisplayValidationMessage(string sMsgID, string sControlID)
        {
            // Loads a message by id, then puts focus on the control and attaches the message as
            // its validation message; unlike DisplayMessage, it does not check whether the loaded
            // text is empty.
            Result r = Result.Success;
            string sMsg = null;

            if (ServerApplication.Strings != null)
            {
                r += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMsgID);
            }

            if (r.IsSuccess)
            {
                r += this.Page.AddCommand(new CmdSetFocus(sControlID));
                r += this.Page.AddCommand(new CmdSetValidationMsg(sControlID, sMsg));
            }

            return r;
        }

        public void MeterRouteDelegate(object o, PagerEventArgs args)
        {
            // AfterPage handler that LoadMeterPositionsGrid attaches. For each row of the fetched
            // page it loads the address by colAddressKey and writes the address text into
            // colAddress, which the SQL query does not return.
            Result r = Result.Success;


            // The sender is cast to FreeFormPager, the only type that LoadMeterPositionsGrid
            // attaches this handler to.
            DataTable resultDT = ((FreeFormPager)o).DataTable;
            Welririx.Property.IAddress oAddr = (Welririx.Property.IAddress)this.NewComponent("Welririx.Property.Address", this.CurrentUser);
            // A missing address component makes r fail, so the loop breaks on the first row and no
            // address is filled in.
            if (oAddr == null)
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                     "Address componenet is null in LoadMeterPositionsGrid");
            }
            string sAddress = "";
            foreach (DataRow row in resultDT.Rows)
            {
                // The handler returns void, so failures stop the filling of later rows but are not
                // reported to any caller.
                if (r.IsSuccess == false)
                {
                    break;
                }

                sAddress = "";

                if (r.IsSuccess)
                {
                    r += oAddr.Clear();

                    // A single address component is cleared and loaded again for each row, using
                    // that row's address key.
                    oAddr.AddressKey = Converter.CastToInt(row["colAddressKey"]);

                    r += oAddr.LoadByKey();

                    if (r.IsSuccess)
                    {
                        r += oAddr.AsString(ref sAddress);
                    }

                    if (r.IsSuccess)
                    {
                        // The address text is written only when both the load and the formatting
                        // succeeded.
                        row["colAddress"] = sAddress;
                    }
                }
            }

            ((FreeFormPager)o).SetClean();

        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        /// <summary>
        /// Loads the meter positions in the grid.
        /// </summary>
        public Result LoadMeterPositionsGrid()
        {
            // Rebuilds the meter positions grid from the database for the current route and shows
            // or hides the modify and transfer labels by row count.
            Result r = Result.Success;

            if (r.IsSuccess)
            {
                IRoute oRoute = (IRoute)CompList.GetByID(m_Route);

                // A route key above zero is required, so an unsaved new route reports
                // ComponentIsNullFromCompList here instead of loading.
                if (oRoute != null && oRoute.RouteKey > 0)
                {
                    FreeFormPager pager = null;
                    // If building the pager failed, pager is null and the method returns at once.
                    r += this.GetAddressRouteDataSet(oRoute.RouteKey, out pager);
                    if (!r.IsSuccess)
                        return r;

                    // Column names match the SQL aliases in GetAddressRouteDataSet. The first two,
                    // the route address key and the index number, are read by position in
                    // SaveGridIndices, so their order matters.
                    pager.Columns.Add(new DataColumn("colRouteAddressesKey", typeof(int)));
                    pager.Columns.Add(new DataColumn("colIndexNum", typeof(int)));
                    pager.Columns.Add(new DataColumn("colSeqNumber", typeof(int)));
                    pager.Columns.Add(new DataColumn("colAddress", typeof(string)));
                    pager.Columns.Add(new DataColumn("colPosition", typeof(int)));
                    pager.Columns.Add(new DataColumn("colFieldCode", typeof(string)));
                    pager.Columns.Add(new DataColumn("colMeter", typeof(string)));
                    pager.Columns.Add(new DataColumn("colLowRegister", typeof(string)));
                    pager.Columns.Add(new DataColumn("colHighRegister", typeof(string)));
                    pager.Columns.Add(new DataColumn("colComments", typeof(string)));
                    pager.Columns.Add(new DataColumn("colWaterMeterKey", typeof(int)));
                    pager.Columns.Add(new DataColumn("colLowRegisterKey", typeof(int)));
                    pager.Columns.Add(new DataColumn("colHighRegisterKey", typeof(int)));
                    pager.Columns.Add(new DataColumn("colAddressKey", typeof(int)));


                    // The handler runs after each page is fetched, so addresses are filled in only
                    // for the rows actually paged in.
                    pager.AfterPage += new EventHandler<PagerEventArgs>(MeterRouteDelegate);

                    // When the grid already has state it is cleared and refilled; otherwise the
                    // Grid control is looked up and filled directly.
                    object oValue = GetControlValue(GetDecoratedName("gridMeterPositions"));

                    if (oValue != null)
                    {
                        GridState gsMeterPos = (GridState)oValue;
                        r += gsMeterPos.ClearData();
                        if (r.IsSuccess)
                        {
                            r += gsMeterPos.AddData(pager);
                        }
                    }
                    else
                    {
                        Grid theGrid = (Grid)this.FindControl("gridMeterPositions");
                        if (theGrid != null)
                        {
                            r += theGrid.AddData(pager);
                        }
                        else
                        {
                            r += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Severe,
                                "Grid control value is null in LoadMeterPositionsGrid");
                        }
                    }
                    int iCount = 0;
                    // The success of TryGetTotalCount is not checked, and iCount stays 0 if it
                    // fails, so the labels are hidden.
                    pager.TryGetTotalCount(true, ref iCount);
                    // ShowHideModifyTransferLabels returns a Result, but that result is not added
                    // to r.
                    if (iCount > 0)
                    {
                        ShowHideModifyTransferLabels(true);
                    }
                    else
                    {
                        ShowHideModifyTransferLabels(false);
                    }
                }
                else
                {
                    r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                        "Route component is null in LoadMeterPositionsGrid");
                }
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                     "RouteAddressCollection component is null in LoadMeterPositionsGrid");
            }

            return r;
        }
        public Result GetAddressRouteDataSet(int iRouteKey, out FreeFormPager pager)
        {
            // Builds a paged query for one route's addresses; pager stays null unless the key is
            // above zero and construction succeeds, so callers must check the result.
            Result r = Result.Success;

            pager = null;
            string sSelect = "";

            if (iRouteKey > 0)
            {
                // These aliases must match the grid columns added in LoadMeterPositionsGrid.
                sSelect = "SELECT RTA.RTADDRKEY AS colRouteAddressesKey, RTA.INDEXNO AS colIndexNum, RTA.SEQNO AS colSeqNumber, RTA.ADDRKEY AS colAddressKey, RTA.POSITION as colPosition, RTA.FIELDCODE as colFieldCode, WM.UNITID as colMeter, RTA.COMMENTS as colComments, WM.COMPKEY as colWaterMeterKey, WM.LOWREG as colLowRegisterKey, WM.HIGHREG as colHighRegisterKey, LREG.UNITID as colLowRegister, HREG.UNITID as colHighRegister ";
                // Left outer joins keep route addresses that have no matching meter. A meter is
                // matched on both address key and position, and the low and high register unit ids
                // come from the component table by key.
                string sFrom = "FROM (((metermanagement_water.rtaddr RTA left outer join assetmanagement_water.compwmtr WM ON (RTA.addrkey = WM.addrkey AND RTA.position = WM.position) ) LEFT OUTER JOIN ASSETMANAGEMENT.COMP LREG ON ( WM.LOWREG = LREG.COMPKEY ) ) LEFT OUTER JOIN ASSETMANAGEMENT.COMP HREG ON ( WM.HIGHREG = HREG.COMPKEY ) ) WHERE RTA.routekey = " + iRouteKey;
                // Sorting by index number makes the grid show rows in route order, which
                // SaveGridIndices depends on when it reads rows back.
                string sOrderBy = "Order By RTA.indexno asc";

                try
                {
                    // An exception while building the pager is turned into a LoadError result that
                    // carries the exception message.
                    pager = new FreeFormPager(sSelect, sFrom, "", sOrderBy, this.CurrentUser.GetProvider());
                }
                catch (Exception e)
                {
                    r += new Result(this, ResultCodesApplet.LoadError, ResultSeverity.Severe, e.Message);
                }
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        private Result SaveGridIndices()
        {
            // Copies the index number from each grid row back onto its route address record, then
            // stores them all in one collection update.
            Result r = Result.Success;
            int iKey = 0;
            int iIndexNumber = 0;

            IRouteAddressesCollection oRouteAddrColl = (IRouteAddressesCollection)NewComponent("Welririx.MeterManagement.Water.RouteAddressesCollection", this.CurrentUser);
            if (oRouteAddrColl != null)
            {
                object oValue = GetControlValue(GetDecoratedName("gridMeterPositions"));
                if (oValue != null)
                {
                    GridState gsMeterPos = (GridState)oValue;
                    // Rows are read in the grid's current order. Column 0 is taken as the route
                    // address key and column 1 as the index number, matching the column order in
                    // LoadMeterPositionsGrid.
                    foreach (DataRow dr in gsMeterPos.Data.Table.Rows)
                    {
                        if (r.IsSuccess == false)
                        {
                            break;
                        }
                        else
                        {
                            iKey = Converter.CastToInt(dr[0]);
                            iIndexNumber = Converter.CastToInt(dr[1]);

                            // A new component is created for each row because every one is added
                            // to the collection and kept there.
                            IRouteAddresses oRouteAddr = (IRouteAddresses)NewComponent(m_ROUTEADDRESSESMoniker, this.CurrentUser);
                            if (oRouteAddr != null)
                            {
                                oRouteAddr.RouteAddressesKey = iKey;

                                // Loading before setting IndexNumber keeps the record's other
                                // fields, so only the index changes on update.
                                r += oRouteAddr.LoadByKey();
                                if (r.IsSuccess)
                                {
                                    oRouteAddr.IndexNumber = iIndexNumber;

                                    r += oRouteAddrColl.Add(oRouteAddr);
                                }
                            }
                            else
                            {
                                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                                    "RouteAddress component is null in SaveIndices");
                            }
                        }
                    }
                    if (r.IsSuccess)
                    {
                        // The collection update runs only if every row loaded and was added; after
                        // the first failure the loop stops and nothing is written.
                        r += oRouteAddrColl.UpdateRouteIndexes();
                    }
                }
                else
                {
                    r += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Severe,
                    "Grid control value is null in SaveGridIndices");
                }
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                     "RouteAddressCollection component is null in SaveIndices");
            }

            //
            // caught exceptions -- much display to user.
            //
            if (r.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad)
            {
                // A collection-changed failure is shown to the user, logged and reset to Success.
                r += this.DisplayMessage("RecordModified");
                ServerApplication.LogEntry("SaveGridIndices", r);
                r = Result.Success;
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        /// <summary>
        /// Enables/Disables Labels.
        /// </summary>
        /// <param name="bShow"></param>
        private Result ShowHideModifyTransferLabels(bool bShow)
        {
            Result r = Result.Success;

            // The same placeholder holds either the modify and transfer labels control or a blank
            // control.
            if (bShow)
            {
                r += this.SwapView("uccShowHideLabels", this.PagePath + "/WaterMeterBillingModifyLabels.ascx");
            }
            else
            {
                r += this.SwapView("uccShowHideLabels", this.PagePath + "/WaterMeterBillingBlank.ascx");
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        /// <summary>
        /// Loads new Route with RouteID and returns the value ot t p_bValidRoute.
        /// </summary>
        /// <param name="p_objRoute"></param>
        /// <param name="p_eRouteTask"></param>
        /// <param name="p_bValidRoute"></param>
        /// <returns></returns>
        private Result ValidateRoute(IRoute p_objRoute, WaterMeterBillingRouteTask p_eRouteTask, out bool p_bValidRoute)
        {
            // Decides whether p_objRoute's route id is free for this task by loading a separate
            // route with the same id.
            Result r = Result.Success;
            bool bValidRoute = true;
            IRoute objRoute = (IRoute)this.NewComponent(m_ROUTEMoniker, this.CurrentUser);

            if (objRoute != null)
            {
                // A separate instance is used so the lookup does not overwrite the route being
                // edited.
                objRoute.RouteId = p_objRoute.RouteId;
                //
                // Load
                //

                r = objRoute.LoadByID();

                if (r.IsSuccess)
                {
                    // A match means the id is taken, unless the task is Modify and the match is
                    // this same route. Example: while modifying route key 12 with id "A", finding
                    // key 12 is valid and finding key 15 is not. For Create, any match is invalid.
                    if (!r.IsNoDataFound)
                    {
                        bValidRoute = false;
                        if (p_eRouteTask == WaterMeterBillingRouteTask.Modify && p_objRoute.RouteKey == objRoute.RouteKey)
                        {
                            bValidRoute = true;
                        }
                    }
                }
                else
                {
                    r += new Result(this, ResultCodesApplet.LoadError, ResultSeverity.Severe,
                            "Load of Route FAILED in ValidateRoute");
                }
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                        "Route component is NULL in ValidateRoute");
            }

            // The out value is assigned on every path. After a failure it is still true, but
            // DefaultSaveRule checks r first.
            p_bValidRoute = bValidRoute;
            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnClickReIndex()
        {
            // Starts a re-index of the selected grid rows by saving the selection and opening the
            // move dialog.
            Result r = Result.Success;
            object oValue = GetControlValue(GetDecoratedName("gridMeterPositions"));

            if (oValue != null)
            {
                GridState gsMeterPos = (GridState)oValue;
                // The number of selected rows must be greater than NullDefault.IntDefault, or the
                // user is asked to select rows.
                if (gsMeterPos.SelectedRows.Count > NullDefault.IntDefault) {
                    // The flag is set before the dialog opens, so InitialLoad skips reloading
                    // while the dialog is up.
                    SaveStateValue(m_STATE_ReIndex, "REINDEX");

                    // The selected rows go into session state because the dialog's postback has no
                    // direct access to this grid.
                    SaveStateValue(m_STATE_GridState, gsMeterPos.SelectedRows);

                    // The 400 by 200 dialog page supplies the reference index and the above or
                    // below choice that OnSaveIndex reads.
                    r += OpenModalWindow(PagePath + "/GridReIndex.aspx", 400, 200, "Move Meter Positions");
                }
                else
                {
                    r += base.OpenMessageBox("Select grid rows to arrange.");
                }
            }
            else
            {
                r += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Severe,
                  "Grid control value is null in OnDeleteMeterPosition");
            }

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnCloseRearrange()
        {
            Result r = Result.Success;

            // Clearing the flag lets the next InitialLoad load the page normally after the dialog
            // closes without moving anything.
            SaveStateValue(m_STATE_ReIndex, "");

            r += this.CloseModalView(false, null);

            return r;
        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        public Result OnSaveIndex()
        {
            // Moves the stored selected rows above or below the reference index from the dialog,
            // then closes the dialog.
            Result r = Result.Success;

            //
            // Get refindexno
            //
            Int32 refIndexNumber = (Int32)base.GetControlValueContaining("refIndexNumber");

            //
            //Get Selected rows from StateValue
            //
            GridState.GridRowCollection selectedRows = (GridState.GridRowCollection)GetStateValue(m_STATE_GridState);

            // With no saved selection no move is made, but the dialog still closes.
            if (selectedRows != null)
            {
                // When rbAbove is checked the rows move up to the reference; otherwise they move
                // down past it.
                Boolean bAbove = (Boolean)base.GetControlValueContaining("rbAbove");

                if (bAbove)
                {
                    r += MoveIndexUp(selectedRows, refIndexNumber);
                }
                else
                {
                    r += MoveIndexDown(selectedRows, refIndexNumber);
                }

            }

            // close the applet
            if (r.IsSuccess)
            {
                // The dialog closes and the flag is cleared only on success; after a failure the
                // dialog stays open and the flag stays set.
                SaveStateValue(m_STATE_ReIndex, "");

                r += this.CloseModalView("LoadMeterPositionsGrid");
            }

            return r;
        }
        private Result MoveIndexUp(Welririx.UI.Web.Controls.GridState.GridRowCollection gsMeterPos, int refIndexNumber)
        {
            // Builds a table of route address keys in their final order (rows above the reference,
            // then the selected rows, then rows below), and ReBuildIndex numbers them from 1 in
            // that order.
            Result r = Result.Success;

            IRoute oRoute = (IRoute)CompList.GetByID(m_Route);
            System.Data.DataTable dtIndecies = new System.Data.DataTable();
            // The key column is typed as string, and ReBuildIndex converts it back with CastToInt.
            dtIndecies.Columns.Add(new DataColumn("gcRouteAddressKey", typeof(string)));
            dtIndecies.Columns.Add(new DataColumn("gcIndexKey", typeof(int)));

            IRouteAddressesCollection aboveRowsRouteAddrCollection = Welririx.Core.ServerApplication.NewComponent<IRouteAddressesCollection>();
            IRouteAddressesCollection selectedRowsRouteAddrCollection = Welririx.Core.ServerApplication.NewComponent<IRouteAddressesCollection>();
            IRouteAddressesCollection belowRowsRouteAddrCollection = Welririx.Core.ServerApplication.NewComponent<IRouteAddressesCollection>();

            DBOperativeCollection col = new DBOperativeCollection();
            // Every load below sorts by index number in ascending order, so rows keep their
            // relative order within each of the three groups.
            col.Add(new IDOperativeByCommonID(oRoute.TablesProductFamily, "RouteAddresses.IndexNumber", OrderByDirection.Ascending));

            List<int> selectedRows = new List<int>();

            foreach (GridState.GridRow grow in gsMeterPos)
            {
                selectedRows.Add(Converter.CastToInt(grow.Cells["colRouteAddressesKey"].Value));
            }

            // The above load gets refIndexNumber and the below load gets refIndexNumber - 1, the
            // opposite of MoveIndexDown's +1 and unchanged values. The selected keys are passed to
            // both so they can be kept out of those groups.
            r += aboveRowsRouteAddrCollection.LoadRouteAddressAbove(refIndexNumber, oRoute.RouteKey, col, selectedRows);

            foreach (IRouteAddresses item in aboveRowsRouteAddrCollection)
            {
                dtIndecies.Rows.Add(item.RouteAddressesKey, item.IndexNumber);
            }

            // The selected rows are loaded by key and appended between the two other groups.
            r += selectedRowsRouteAddrCollection.LoadRouteAddress(selectedRows, oRoute.RouteKey, col);

            foreach (IRouteAddresses item in selectedRowsRouteAddrCollection)
            {
                dtIndecies.Rows.Add(item.RouteAddressesKey, item.IndexNumber);
            }

            r += belowRowsRouteAddrCollection.LoadRouteAddressBelow(refIndexNumber - 1, oRoute.RouteKey, col, selectedRows);

            foreach (IRouteAddresses item in belowRowsRouteAddrCollection)
            {
                dtIndecies.Rows.Add(item.RouteAddressesKey, item.IndexNumber);
            }

            // Rows are grouped by their current index number. Example: indexes 3, 4, 4 and 7 give
            // one group, 4, so the message lists 4 and nothing is rebuilt.
            List<IGrouping<object, DataRow>> lDuplicates = dtIndecies.AsEnumerable()
                                   .GroupBy(row => row["gcIndexKey"])
                                   .Where(gr => gr.Count() > 1).OrderBy(grp => grp.Key)
                                   .ToList();

            if (lDuplicates.Count > NullDefault.IntDefault)
            {
                // Both a message box and a FailedOperation result are produced, so OnSaveIndex
                // leaves the dialog open.
                r += base.OpenMessageBox(string.Format("More than one duplicate Index value found: {0}. Rows cannot be rearranged.", string.Join(", ", lDuplicates.Select(dupl => dupl.Key).ToArray())));
                r += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Severe,
                  "Failed to ReIndex");
            }
            else
            {
                r += ReBuildIndex(dtIndecies);
            }

            return r;
        }

        private Result MoveIndexDown(Welririx.UI.Web.Controls.GridState.GridRowCollection gsMeterPos, int refIndexNumber)
        {
            // Same as MoveIndexUp except for the reference values given to the above and below
            // loads.
            Result r = Result.Success;

            IRoute oRoute = (IRoute)CompList.GetByID(m_Route);
            System.Data.DataTable dtIndecies = new System.Data.DataTable();
            dtIndecies.Columns.Add(new DataColumn("gcRouteAddressKey", typeof(string)));
            dtIndecies.Columns.Add(new DataColumn("gcIndexKey", typeof(int)));

            IRouteAddressesCollection aboveRowsRouteAddrCollection = Welririx.Core.ServerApplication.NewComponent<IRouteAddressesCollection>();
            IRouteAddressesCollection selectedRowsRouteAddrCollection = Welririx.Core.ServerApplication.NewComponent<IRouteAddressesCollection>();
            IRouteAddressesCollection belowRowsRouteAddrCollection = Welririx.Core.ServerApplication.NewComponent<IRouteAddressesCollection>();

            DBOperativeCollection col = new DBOperativeCollection();
            col.Add(new IDOperativeByCommonID(oRoute.TablesProductFamily, "RouteAddresses.IndexNumber", OrderByDirection.Ascending));

            List<int> selectedRows = new List<int>();

            foreach (GridState.GridRow grow in gsMeterPos)
            {
                selectedRows.Add(Converter.CastToInt(grow.Cells["colRouteAddressesKey"].Value));
            }

            // The above load gets refIndexNumber + 1 and the below load gets refIndexNumber,
            // moving the split one place later than in MoveIndexUp.
            r += aboveRowsRouteAddrCollection.LoadRouteAddressAbove(refIndexNumber + 1, oRoute.RouteKey, col, selectedRows);

            foreach (IRouteAddresses item in aboveRowsRouteAddrCollection)
            {
                dtIndecies.Rows.Add(item.RouteAddressesKey, item.IndexNumber);
            }

            r += selectedRowsRouteAddrCollection.LoadRouteAddress(selectedRows, oRoute.RouteKey, col);

            foreach (IRouteAddresses item in selectedRowsRouteAddrCollection)
            {
                dtIndecies.Rows.Add(item.RouteAddressesKey, item.IndexNumber);
            }

            // Rows below the reference come after the selected rows in the final order.
            r += belowRowsRouteAddrCollection.LoadRouteAddressBelow(refIndexNumber, oRoute.RouteKey, col, selectedRows);

            foreach (IRouteAddresses item in belowRowsRouteAddrCollection)
            {
                dtIndecies.Rows.Add(item.RouteAddressesKey, item.IndexNumber);
            }

            List<IGrouping<object, DataRow>> lDuplicates = dtIndecies.AsEnumerable()
                                   .GroupBy(row => row["gcIndexKey"])
                                   .Where(gr => gr.Count() > 1).OrderBy(grp => grp.Key)
                                   .ToList();

            // As in MoveIndexUp, any repeated current index stops the move with a message and
            // FailedOperation.
            if (lDuplicates.Count > NullDefault.IntDefault)
            {
                r += base.OpenMessageBox(string.Format("More than one duplicate Index value found: {0}. Rows cannot be rearranged.", string.Join(", ", lDuplicates.Select(dupl => dupl.Key).ToArray())));
                r += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Severe,
                  "Failed to ReIndex");
            }
            else
            {
                r += ReBuildIndex(dtIndecies);
            }

            return r;
        }

        private Result ReBuildIndex(System.Data.DataTable assembledData)
        {
            // Writes new index numbers for the rows of assembledData in table order, then
            // resequences the route.
            Result r = Result.Success;
            int iKey = 0;

            IRouteAddressesCollection oRouteAddrColl = (IRouteAddressesCollection)NewComponent("Welririx.MeterManagement.Water.RouteAddressesCollection", this.CurrentUser);
            if (oRouteAddrColl != null)
            {
                // Numbers start at 1 and increase by one for each row that loads. Example: rows
                // keyed 40, 12 and 33 get indexes 1, 2 and 3.
                int iIndex = 1;

                foreach (DataRow dr in assembledData.Rows)
                {
                    if (r.IsSuccess == false)
                    {
                        break;
                    }
                    else
                    {
                        iKey = Converter.CastToInt(dr["gcRouteAddressKey"]);

                        IRouteAddresses oRouteAddr = (IRouteAddresses)NewComponent(m_ROUTEADDRESSESMoniker, this.CurrentUser);
                        if (oRouteAddr != null)
                        {
                            oRouteAddr.RouteAddressesKey = iKey;

                            // Each record is loaded before its index changes, so its other fields
                            // are kept; a failed load stops the loop without using up a number.
                            r += oRouteAddr.LoadByKey();
                            if (r.IsSuccess)
                            {
                                oRouteAddr.IndexNumber = iIndex;
                                iIndex++;
                                r += oRouteAddrColl.Add(oRouteAddr);
                            }
                        }
                        else
                        {
                            r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                                "RouteAddress component is null in SaveIndices");
                        }
                    }
                }

                //
                // Check for duplicate indexes
                //
                List<IGrouping<object, DataRow>> lDuplicates = assembledData.AsEnumerable()
                                .GroupBy(row => row["gcIndexKey"])
                                .Where(gr => gr.Count() > 1).OrderBy(grp => grp.Key)
                                .ToList();

                if (lDuplicates.Count > NullDefault.IntDefault)
                {
                    r += base.OpenMessageBox(string.Format("More than one duplicate Index value found: {0}. Rows cannot be rearranged.", string.Join(", ", lDuplicates.Select(dupl => dupl.Key).ToArray())));
                    r += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Severe,
                      "Failed to ReIndex");

                }

                // Indexes are written, and the route resequenced, only when every row loaded and
                // no duplicates were found.
                if (r.IsSuccess)
                {
                    r += oRouteAddrColl.UpdateRouteIndexes();
                }

                if (r.IsSuccess)
                {
                    r += this.ReSequenceRouteMeterPositions();
                }

            }
            else
            {
                r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                     "RouteAddressCollection component is null in SaveIndices");
            }

            //
            // caught exceptions -- much display to user.
            //
            if (r.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad)
            {
                r += this.DisplayMessage("RecordModified");
                ServerApplication.LogEntry("SaveGridIndices", r);
                r = Result.Success;
            }

            return r;

        }

        //-----------------------------------------------------------------------------
        //Pre:
        //Post:
        private Result ReSequenceRouteMeterPositions()
        {
            // Resequences the current route's meter positions through a route address component
            // that carries only the route key.
            Result r = Result.Success;

            IRoute route = CompList.GetByID(m_Route) as IRoute;
            if (route != null) {
                IRouteAddresses oRouteAddr = this.NewComponent(m_ROUTEADDRESSESMoniker, this.CurrentUser) as IRouteAddresses;
                if (oRouteAddr != null) {
                    // Only the route key on the component's Route is set before the resequence
                    // call.
                    oRouteAddr.Route.RouteKey = route.RouteKey;
                    // NullDefault.IntDefault is passed as the argument to ResequenceRoute.
                    r += oRouteAddr.ResequenceRoute(NullDefault.IntDefault);
                }
                else {
                    r += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Severe,
                        "RouteAddresses component is NULL in ReSequenceRouteMeterPositions.");
                }
            }
            else {
                r += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Severe,
                    "Route component is NULL in ReSequenceRouteMeterPositions.");
            }

            return r;
        }
    }
}
