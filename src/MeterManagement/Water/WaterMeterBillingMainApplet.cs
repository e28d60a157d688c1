/*
 * Drives a web page that shows reading cycles and their routes as a tree and lets the user edit
 * one route and the meter positions on it. Clicking a node swaps a user control into the
 * "uccRoute" region, and a route click loads the shared Route component from CompList.
 * DefaultSaveRule, the meter-position grid and the reindex and transfer handlers all act on that
 * same shared route, so its key must be set by a route click before they run. Context menus and
 * grid buttons open child applets whose close callbacks rebuild the tree or reload the grid. State
 * values carry data across modal round trips: a reindex flag with the selected rows, and a list of
 * route-address keys waiting for a transfer confirmation.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Property;
using Welririx.AssetManagement.Water;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Summary description for WaterMeterBillingMainApplet.
    /// </summary>
    public class WaterMeterBillingMainApplet : VisualApplet
    {
        // Comp list elements
        private const string m_Cycle = "ReadingCycle";
        /// <summary>
        /// IDs under which SetDefaultValues registers components in CompList. Every later GetByID
        /// uses the same strings, so renaming one here changes both sides at once.
        /// </summary>
        private const string m_CycleCollection = "ReadingCycleCollection";
        private const string m_Route = "Route";
        private const string m_RouteCollection = "RouteCollection";

        /// <summary>
        /// Tree node IDs are "Root", "Cycle_" plus the cycle code, or "Route_" plus the route key.
        /// Handlers recover the suffix with IndexOf("_") + 1, which splits at the first underscore:
        /// "Route_42" gives 42 and "Cycle_A_1" gives "A_1".
        /// </summary>
        private const string m_RootNodeID = "Root";
        private const string m_CycleNodeIDPrefix = "Cycle_";
        private const string m_RouteNodeIDPrefix = "Route_";

        private const string m_RouteAddr = "RouteAddresses";
        private const string m_RouteAddrColl = "RouteAddressesCollection";

        //Task names for popup launch
        private const string m_STATE_WaterMeterBillingRouteTask = "WaterMeterBillingRouteTask";
        /// <summary>
        /// Keys for values kept in applet state between requests; CleanUpStateSettings clears all
        /// six of them.
        /// </summary>
        private const string m_STATE_RouteAddrTask = "WaterMeterBillingRouteAddressTask";
        /// <summary>
        /// Holds "REINDEX" while the rearrange modal is open so that InitialLoad skips rebuilding
        /// the tree. InitView, OnCloseRearrange and a successful OnSaveIndex set it back to "".
        /// </summary>
        private const string m_STATE_ReIndex = "ReIndex";
        /// <summary>
        /// Holds the selected grid rows from OnClickReIndex until OnSaveIndex reads them after the
        /// modal closes.
        /// </summary>
        private const string m_STATE_GridState = "GridState";

        #region tree constants
        /// <summary>
        /// ID of the tree control whose TreeSelectionState every node handler reads and to which
        /// every tree command is sent.
        /// </summary>
        private const string CycleTreeId = "trCycle";
        /// <summary>
        /// Property that OnClickNode orders the route collection by when the root node is clicked.
        /// </summary>
        private const string RouteIdPropertyName = "RouteId";
        #endregion
        /// <summary>
        /// Holds the ArrayList of route-address keys that CheckMeterOutForActivity left in place,
        /// so OnConfirmTransferOtherMeterPositions can pass them on after the user answers.
        /// </summary>
        private const string m_STATE_TransferRouteAddressesKey = "TransferRouteAddressesKey";
        /// <summary>
        /// Set to true by OnSaveRoute; in this file it is otherwise only cleared.
        /// </summary>
        private const string m_STATE_RefreshTree = "RefreshTree";

        #region Resource monikers
        /// <summary>
        /// Monikers passed to NewComponent when a separate component instance is needed instead of
        /// the shared one in CompList.
        /// </summary>
        private const string m_ROUTEADDRESSESMoniker = "Welririx.MeterManagement.Water.RouteAddresses";
        private const string m_READINGEXPORTROUTEMoniker = "Welririx.MeterManagement.Water.ReadingExportRoute";
        private const string m_ROUTEMoniker = "Welririx.MeterManagement.Water.Route";
        #endregion

        #region Control names
        /// <summary>
        /// This control name must match the Control name that appears in WaterMeterBillingMainRoute.ascx
        /// </summary>
        private const string m_INTERVALEditBox = "ebInterval";
        /// <summary>
        /// This control name must match the Control name that appears in WaterMeterBillingMainRoute.ascx
        /// </summary>
        private const string m_NEXTSCHEDULEDDATEEditBox = "ebNextScheduledDate";
        /// <summary>
        /// This control name must match the Control name that appears in WaterMeterBillingMainRoute.ascx
        /// </summary>
        private const string m_UNITDropdown = "ddUnit";
        #endregion

        #region Result Codes
        /// <summary>
        /// Codes passed to the Result constructor to tag which kind of failure an error Result
        /// reports.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long ComponentIsNullFromCompList = 0;
            public static long LoadError = 1;
            public static long ObjectIsNull = 2;
            public static long ComponentIsNull = 3;
            public static long FailedOperation = 4;
        }
        #endregion

        /// <summary>
        /// PageUrl to the aspx
        /// </summary>
        protected override string PageUrl
        {
            get 
            { 
                // Page the applet shows; InitView passes it to SetViewPage, and the user-control
                // paths below are built from the same PagePath.
                return this.PagePath + "/WaterMeterBillingMain.aspx";
            }
        }

        /// <summary>
        /// No setup is done here; components are registered in SetDefaultValues, which the base
        /// class calls during construction.
        /// </summary>
        public WaterMeterBillingMainApplet()
        {
        }
        
        /// <summary>
        /// Virtual method called from construction of the applet base after declaring and initializing all components. 
        /// </summary> 
        /// <returns>Result</returns> 
        protected override Result SetDefaultValues()
        {
            // The base defaults run first, and this applet's components are registered only if
            // they succeeded.
            Result result = base.SetDefaultValues();

            // Makes validation failures put focus on the failing control.
            this.PageValidationMode = PageValidationMode.SupportFocusError; 

            if ( result.IsSuccess == true )
            {
                // The first argument is the component moniker and the second is the CompList ID
                // used later. If these registrations are skipped, every later GetByID returns null
                // and the handlers report ComponentIsNullFromCompList.
                base.CompList.Add("Welririx.MeterManagement.Water.ReadingCycle", m_Cycle);
                base.CompList.Add("Welririx.MeterManagement.Water.ReadingCycleCollection", m_CycleCollection);
                base.CompList.Add(m_ROUTEMoniker, m_Route);
                base.CompList.Add("Welririx.MeterManagement.Water.RouteCollection", m_RouteCollection);
            }
            return result;
        }

        /// <summary>
        /// Method to clear the state values.
        /// </summary>
        /// <returns></returns>
        protected override void CleanUpStateSettings()
        {
            // The base state is cleared first, then the six keys this applet owns.
            base.CleanUpStateSettings();
            this.ClearStateValue(m_STATE_WaterMeterBillingRouteTask);
            this.ClearStateValue(m_STATE_RouteAddrTask);
            this.ClearStateValue(m_STATE_RefreshTree);
            this.ClearStateValue(m_STATE_TransferRouteAddressesKey);
            this.ClearStateValue(m_STATE_ReIndex);
            this.ClearStateValue(m_STATE_GridState);
        }
        
        /// <summary> 
        /// Change the current view to the one given. 
        /// </summary> 
        /// <returns> Result.Success with client side command to set the view, if successful</returns> 
        public override Result InitView()
        {         
            // Resets the reindex flag after setting the view, so the next InitialLoad builds the
            // tree even if an earlier rearrange left "REINDEX" in state.
            Result result = base.SetViewPage(this.PageUrl);
            this.SaveStateValue(m_STATE_ReIndex, "");
            return result;
        }

        /// <summary> 
        /// Initial load of applet's data 
        /// </summary> 
        /// <returns> Result.Success, if successful</returns> 
        protected override Result InitialLoad()
        {
            Result result = base.InitialLoad();
            if (result.IsSuccess)
            {
                
                // The state value goes through CastToString, so a missing value is converted
                // instead of read directly. Only the exact text "REINDEX" skips the tree setup
                // below.
                string sReIndex = Welririx.Core.Converter.CastToString(this.GetStateValue(m_STATE_ReIndex));
                if( sReIndex != "REINDEX" )
                {
                    // The root node gets its context menu first, then the cycle children are
                    // added, then Save is disabled. Each step runs only while the accumulated
                    // result is still a success.
                    result += AddContextMenu(m_RootNodeID);
                    if ( result.IsSuccess)
                        result += AddCycleNodes();
                    if ( result.IsSuccess)
                        result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                }
            }
            return result;
        }

        /// <summary> 
        /// Event Delegate that is called when a node of the tree is clicked 
        /// </summary>
        /// 
        public Result OnClickNode()
        {
            Result result = Result.Success;
            // With no tree selection nothing happens and Success is returned.
            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                // The action node ID decides the branch: the root shows all routes, a cycle node
                // shows a blank panel, and a route node loads that route for editing.
                String sActionNodeID = tss.ActionNodeId;

                IRouteCollection routeCollection = CompList.GetByID(m_RouteCollection) as IRouteCollection;
                if (routeCollection != null)
                {
                    // The route collection is emptied on every click, before the branch is chosen,
                    // so the root list is always loaded fresh. If the collection is missing, the
                    // error Result fails every branch below.
                    result += ((IReadOnlyComponent)routeCollection).Clear();
                }
                else
                {
                    // raise an error, should not happen
                    result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical, "RouteCollection Component is null in OnClickNode");
                }
                if (result.IsSuccess && sActionNodeID.Equals(m_RootNodeID)) // load route collection for given cycle
                {
                    // Loads every route sorted by RouteId ascending for the list view swapped in
                    // next.
                    routeCollection.SetOrderBy(RouteIdPropertyName, OrderByDirection.Ascending);
                    routeCollection.MaxCollectionRecords = 0;
                    result += routeCollection.Load();
                    if (result.IsSuccess)
                    {
                        // The list control is swapped in only after the load succeeds, and Save
                        // stays disabled because nothing is being edited yet.
                        result += SwapView("uccRoute", this.PagePath + "/WaterMeterBillingMainRoute.ascx");
                        result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                    }
                }
                else if (result.IsSuccess && sActionNodeID.StartsWith(m_CycleNodeIDPrefix)) // if cycle node is clicked
                {
                    // clean up current view first
                    result += SwapView("uccRoute", this.PagePath + "/WaterMeterBillingBlank.ascx");
                    // Choosing a cycle clears the detail panel. Route lists for a cycle come from
                    // expanding the node through AddChildNodes, not from this click.
                    result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                }
                else if (result.IsSuccess && sActionNodeID.StartsWith(m_RouteNodeIDPrefix)) // if route node is clicked
                {
                    // get key from route id
                    int iRouteKey = Converter.CastToInt(sActionNodeID.Substring(sActionNodeID.IndexOf("_") + 1));
                    // The key parsed just above ("Route_17" gives 17) is loaded into the shared
                    // CompList Route. That makes this click the point that fixes which route
                    // DefaultSaveRule, the grid handlers and the reindex code work on.
                    IRoute route = this.CompList.GetByID(m_Route) as IRoute;
                    if (route != null)
                    {
                        // The key must be set before LoadByKey, because LoadByKey reads the route
                        // back by that key.
                        route.RouteKey = iRouteKey;
                        result += route.LoadByKey();
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical, "Route Component is null in OnClickNode");
                    }

                    // On a successful load the detail control is swapped in before any of its
                    // controls are looked up or filled.
                    if (result.IsSuccess)
                    {
                        result += SwapView("uccRoute", this.PagePath + "/WaterMeterBillingRouteInformation.ascx");
                        result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                        // Setup the control values
                        CheckBox cb = FindControl("cbIsScheduled") as CheckBox;
                        // The checkbox mirrors IsScheduledForExport of the loaded route; if the
                        // control cannot be found, this step is skipped.
                        if (cb != null)
                        {
                            cb.Checked = route.IsScheduledForExport;
                        }
                        //Setup the averages
                        result += LoadAverages(route);
                        // The grid control and meter positions are loaded only after the averages
                        // succeed.
                        if (result.IsSuccess)
                        {
                            result += LoadRouteInformationForModify();
                        }
                    }
                    else
                    {
                        // clean up current view first
                        result += SwapView("uccRoute", this.PagePath + "/WaterMeterBillingBlank.ascx");
                        // On a failed load the panel is blanked so no data from the previously
                        // selected route stays visible.
                        result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts the route and cycle average consumption into the cycle's unit and writes both
        /// values and their unit labels to the detail panel. Each average is multiplied by the
        /// standard conversion factor and then divided by the unit factor. For example, an average
        /// of 10 with a standard factor of 2 and a unit factor of 4 gives 10 * 2 / 4 = 5.
        /// </summary>
        private Result LoadAverages(IRoute route)
        {
            Result result = Result.Success;
            // Both averages are read through the loaded route, so the route and its ReadingCycle
            // must already be loaded, as OnClickNode ensures.
            double dRouteAverage = route.AverageConsumption;
            double dCycleAverage = route.ReadingCycle.AverageConsumption;
            // Only the Route and Cycle load both of these values
            string sUnitOfMeasure = route.ReadingCycle.UnitOfMeasure != NullDefault.StringDefault ? route.ReadingCycle.UnitOfMeasure : "Cubic Feet";
            // The unit chosen above falls back to the literal "Cubic Feet" when the cycle's
            // UnitOfMeasure equals NullDefault.StringDefault. The factor starts at the double
            // default and is filled through the ref parameter.
            double dStandardConversion = NullDefault.DoubleDefault;
            result += route.ReadingCycle.GetConversionFactor(ref dStandardConversion);

            if (result.IsSuccess)
            {
                // Both averages use the same factor, so the route and cycle values stay
                // comparable.
                dRouteAverage *= dStandardConversion;
                dCycleAverage *= dStandardConversion;

                double dFactor = NullDefault.DoubleDefault;
                // Looks up the factor for the unit picked above, the cycle's own unit or the
                // fallback, and fills it through ref.
                result += route.ReadingCycle.GetUnitConversionFactor(sUnitOfMeasure, ref dFactor);
                if (result.IsSuccess)
                {
                    // Divides only when the unit lookup succeeded.
                    dRouteAverage /= dFactor;
                    dCycleAverage /= dFactor;
                }
                // display the two averages
                result += this.SetControlAttributeContaining("UOMCycleAverage", "Text", sUnitOfMeasure);
                // These display calls sit outside the unit-factor check, so they run whenever the
                // standard conversion succeeded. The controls are found by name fragments, one
                // label and one value per average.
                result += this.SetControlValueContaining("cycleAverage", dCycleAverage);
                result += this.SetControlAttributeContaining("routeAverageUOM", "Text", sUnitOfMeasure);
                result += this.SetControlValueContaining("routeAverage", dRouteAverage);
            }
            return result;
        }

        /// <summary> 
        /// Callback for the button bar to call to see if we can add more children to this tree. 
        /// </summary> 
        /// <returns></returns> 
        public Result AddChildNodes()
        {
            // Called when a node is expanded. The root gets its cycle nodes, and a cycle node gets
            // its routes. Route nodes are created with MightHaveChildren set to false, so they
            // fall through and nothing is added.
            Result result = Result.Success;
            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                // The node being expanded, not the selected one, becomes the parent for the new
                // children.
                String sParentNodeID = tss.ActionNodeId;
                if (sParentNodeID.Equals(m_RootNodeID))
                {
                    result += AddCycleNodes();
                }
                else if (sParentNodeID.StartsWith(m_CycleNodeIDPrefix))
                {
                    result += AddRouteNodes(sParentNodeID);
                }
            }
            return result;
        }

        /// <summary>
        /// Callback for cluster key column. 
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns> 
        public Result OnClickRouteIdColumn(object[] keys)
        {
            // Only the first key is used; it is converted to an int route key and passed as the
            // single argument of the route child applet. With an empty array nothing is opened.
            Result result = Result.Success;
            if (keys.Length >= 1)
            {
                result += this.CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingRouteApplet",
                    new EventDelegate(OnRouteAppletClose),
                    new object[] { Converter.CastToInt(keys[0].ToString()) });
            }
            return result;
        }

        public Result OnRouteRowDeleted()
        {
            // Reads the route list grid under its decorated name; without a grid state nothing is
            // deleted.
            Result result = Result.Success;
            object value = GetControlValue(GetDecoratedName("grWaterMeterRoutes"));
            if (value != null)
            {
                GridState gridState = (GridState)value;
                // The base helper deletes the grid's marked rows from the route collection. The
                // tree is then rebuilt because a cycle's HasRouteChildren flag can change.
                result += base.DeleteGridRows(gridState, m_RouteCollection);
                if (result.IsSuccess == true)
                {
                    result += AddCycleNodes();

                }

            }
            return result;
        }

        public Result OnSelectCreateCycle()
        {
            Result result = Result.Success;

            // Create mode passes an empty cycle code. OnCyclePopupClose receives the task back and
            // rebuilds the tree only for Create.
            result += this.CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingCreateModifyCycleApplet",
                new EventDelegate(OnCyclePopupClose),
                new object[] { WaterMeterBillingCycleTask.Create, "" });
            return result;
        }

        public Result OnSelectModifyCycle()
        {
            Result result = Result.Success;

            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                String sActionNodeID = tss.ActionNodeId;
                // The menu entry exists only on cycle nodes, so the suffix is the cycle code:
                // "Cycle_NORTH" gives "NORTH".
                string sCode = sActionNodeID.Substring(sActionNodeID.IndexOf("_") + 1);
                result += this.CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingCreateModifyCycleApplet",
                    new EventDelegate(OnCyclePopupClose),
                    new object[] { WaterMeterBillingCycleTask.Modify, sCode });
            }
            return result;
        }

        /// <summary>
        /// Open popup to create a new route.
        /// </summary>
        /// <returns></returns>
        public Result OnSelectCreateRoute()
        {
            Result result = Result.Success;

            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                String sActionNodeID = tss.ActionNodeId;
                // Called from a cycle node's menu, so the suffix is the cycle the new route
                // belongs to. The trailing 0 is passed as the third argument in Create mode.
                string sCode = sActionNodeID.Substring(sActionNodeID.IndexOf("_") + 1);
                result += this.CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingRouteApplet",
                    new EventDelegate(OnRouteAppletClose),
                    new object[] { WaterMeterBillingRouteTask.Create, sCode, 0 });
            }
            return result;
        }

        public Result OnSelectEstimateCycle()
        {
            Result result = Result.Success;
            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                String sActionNodeID = tss.ActionNodeId;
                string sCode = sActionNodeID.Substring(sActionNodeID.IndexOf("_") + 1);
                // Opens the estimate applet for the cycle code with no close callback, so nothing
                // is refreshed when it closes. The "1" is passed through unchanged.
                result += this.CallChildApplet("Welririx.MeterManagement.Water.UsageEstimateApplet", null, sCode, "1");
            }
            return result;
        }

        /// <summary>
        /// Open popup to set the next scheduled date
        /// </summary>
        /// <returns></returns>
        public Result OnSelectSetNextScheduledDate()
        {
            Result result = Result.Success;

            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                String sActionNodeID = tss.ActionNodeId;
                string sCode = sActionNodeID.Substring(sActionNodeID.IndexOf("_") + 1);
                // Opens the bulk schedule applet for the cycle code;
                // OnBulkUpdateCycleScheduleClosed handles the close.
                result += this.CallChildApplet("Welririx.MeterManagement.Water.BulkUpdateCycleScheduleApplet", new EventDelegate(OnBulkUpdateCycleScheduleClosed), sCode);
            }
            return result;
        }

        public Result OnBulkUpdateCycleScheduleClosed(params Object[] obj)
        {
            Result result = Result.Success;
            // Only a string first argument triggers a refresh. OnClickNode then re-runs for the
            // current tree selection, and its Result replaces the one here instead of being added
            // to it.
            if (obj.Length > 0 && obj[0] is string)
            {
                result = OnClickNode();
            }
            return result;
        }

        public Result OnSelectEstimateRoute()
        {
            Result result = Result.Success;
            TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
            if (tss != null)
            {
                String sActionNodeID = tss.ActionNodeId;
                string sRouteKey = sActionNodeID.Substring(sActionNodeID.IndexOf("_") + 1);
                // A fresh Route component is used, so loading it here does not change the shared
                // CompList route that the detail panel is editing.
                IRoute route = NewComponent(m_ROUTEMoniker, CurrentUser) as IRoute;
                if (route != null)
                {
                    route.RouteKey = Converter.CastToInt(sRouteKey);
                    result += route.LoadByKey();
                    if (result.IsSuccess)
                    {
                        // The estimate applet gets the cycle code from the loaded route and the
                        // route key as text, the same two-argument form that OnSelectEstimateCycle
                        // uses with a cycle code and "1".
                        result += this.CallChildApplet("Welririx.MeterManagement.Water.UsageEstimateApplet", null, route.ReadingCycle.Code, sRouteKey);
                    }
                    else
                    {
                        // A failed load replaces the accumulated result with a LoadError instead
                        // of adding to it.
                        result = new Result(this, ResultCodesApplet.LoadError, ResultSeverity.Critical, "Failed to load Route Component in OnSelectEstimateRoute().");
                    }
                }
                else
                {
                    result = new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, "Route Component is null in OnSelectEstimateRoute().");
                }
            }
            return result;
        }

        public Result OnRouteAppletClose(params object[] arrInfo)
        {
            Result result = Result.Success;
            if (arrInfo != null)
            {
                // either need to delete the deleted node and call addchildnode to refresh, or simply refresh the whole tree
                if (arrInfo.Length > 0 && arrInfo[0].ToString().Equals("Refresh"))
                {
                    result += AddCycleNodes();
                }
            }
            return result;
        }
        #region Cycle
        /// <summary>
        /// Callback from CreateModifyCycle Popup.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns> 
        public Result OnCyclePopupClose(params object[] keys)
        {
            Result result = Result.Success;

            // Any call whose first argument is not a WaterMeterBillingCycleTask is ignored.
            if (keys.Length > 0 && keys[0] is WaterMeterBillingCycleTask)
            {
                WaterMeterBillingCycleTask enumWaterMeterBillingCycleTask = (WaterMeterBillingCycleTask)keys[0];
                // A new cycle needs a node, so the tree is rebuilt only for Create; after Modify
                // the existing nodes stay as they are.
                if (enumWaterMeterBillingCycleTask == WaterMeterBillingCycleTask.Create)
                {
                    result += AddCycleNodes();
                }
                if (result.IsSuccess)
                {
                    // Both modes blank the detail panel afterwards, as long as the rebuild (if
                    // any) succeeded.
                    result += SwapView("uccRoute", this.PagePath + "/WaterMeterBillingBlank.ascx");
                }
            }
            return result;
        }

        private Result AddCycleNodes()
        {
            Result result = Result.Success;

            // Rebuilds the root's children from a fresh load of the whole cycle collection. The
            // existing children are reset first, and then one node with its context menu is added
            // per cycle.
            IReadingCycleCollection readingCycleCollection = CompList.GetByID(m_CycleCollection) as IReadingCycleCollection;
            if (readingCycleCollection != null)
            {
                // The limit is set before Load.
                readingCycleCollection.MaxCollectionRecords = 0;
                result += readingCycleCollection.Load();
            }
            else
            {
                result = new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical, "CycleCollection Component is null in AddCycleNodes");
            }
            if (result.IsSuccess) // remove all of the existing child nodes
            {
                // Clears the root's existing children so that repeated calls do not add duplicate
                // cycle nodes.
                result += Page.AddCommand(new CmdResetNode(CycleTreeId, m_RootNodeID));
            }
            if (result.IsSuccess) // loop through the cycles
            {
                foreach (IReadingCycle item in readingCycleCollection)
                {
                    // Each cycle is loaded one by one to read HasRouteChildren, and the first
                    // failure stops the loop. Nodes added before that failure stay in the tree.
                    result += item.Load();
                    if (!result.IsSuccess) break;
                    String sCode = item.Code;
                    string sNodeId = m_CycleNodeIDPrefix + sCode;
                    // The node ID carries the code for later parsing, and the node text shows that
                    // same code.
                    TreeNodeWeb newNode = new TreeNodeWeb(sNodeId, sCode);
                    newNode.IconUrl = "folder";

                    // Only cycles with routes show an expander; expanding one calls AddChildNodes,
                    // which calls AddRouteNodes.
                    if (item.HasRouteChildren)
                    {
                        newNode.MightHaveChildren = true;
                    }
                    else
                    {
                        newNode.MightHaveChildren = false;
                    }
                    // The cycle node is added under the root; the context menu is attached only
                    // after the add succeeds.
                    result += Page.AddCommand(new CmdAddTreeNode(CycleTreeId, m_RootNodeID, newNode, true));
                    if (result.IsSuccess)
                    {
                        result += AddContextMenu(sNodeId);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Route
        private Result AddRouteNodes(String sParentNodeId)
        {
            Result result = Result.Success;
            // Builds a direct data query for the keys of the routes in one cycle, then loads each
            // route to create its tree node. The cycle code comes from the parent ID, for example
            // "Cycle_EAST" gives "EAST".
            string sCode = sParentNodeId.Substring(sParentNodeId.IndexOf("_") + 1);
            // build datatable to send
            DBOperativeCollection selectFields = new DBOperativeCollection();
            DBOperativeCollection whereOperatives = new DBOperativeCollection();
            DBOperativeCollection sortOperatives = new DBOperativeCollection();

            // Selects only RouteKey, filters on the cycle code equal to the parsed code, and sorts
            // by RouteId ascending, so child nodes appear in route-ID order.
            selectFields.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route.RouteKey"));
            whereOperatives.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route.ReadingCycle.Code", ComparisonOperator.Equal, sCode));
            sortOperatives.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route.RouteId", OrderByDirection.Ascending));

            CDBSchema cdbSchema = null;
            DataSource oDataSource = new DataSource();

            SchemaLoader schemaLoader = new SchemaLoader(CurrentUser.GetProvider());
            // The schema starts from the Route entity and is then extended with the ReadingCycle
            // relation that the where operative refers to.
            result += schemaLoader.GenerateSchemaByCommonID("MeterManagement.Water", m_Route, ref cdbSchema);
            if (result.IsSuccess)
            {
                result += schemaLoader.AddToSchemaByCommonID("MeterManagement.Water", "Route.ReadingCycle", ref cdbSchema);
            }

            if (result.IsSuccess)
            {
                // The data source is set up only once the schema was built, and Select runs only
                // after that.
                result += oDataSource.Init(cdbSchema, CurrentUser.GetProvider());
            }

            DataSet ds = null;
            if (result.IsSuccess)
            {
                result += oDataSource.Select(selectFields, whereOperatives, sortOperatives, ref ds);
            }
            // A single route component is reused for every row and cleared before each load, so no
            // values carry over from the previous row.
            IRoute route = (IRoute)NewComponent(m_ROUTEMoniker, CurrentUser);
            if (route == null)
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, "Route Component is null in AddRouteNodes");
            }
            if (result.IsSuccess) // remove all of the existing child nodes
            {
                // The cycle's existing children are reset before the new ones are added, so
                // re-expanding does not duplicate routes. If the query returns no rows, the cycle
                // is left with no children.
                result += Page.AddCommand(new CmdResetNode(CycleTreeId, sParentNodeId));
            }

            // A query failure or an empty result skips the loop.
            if (result.IsSuccess && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) // loop through the routes
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    result += route.Clear();

                    // Column 0 is RouteKey, the only selected field.
                    route.RouteKey = Converter.CastToInt(row[0]);
                    result += route.LoadByKey();
                    // The first failed route load stops adding nodes; earlier nodes stay in the
                    // tree.
                    if (!result.IsSuccess) break;
                    String sRouteId = route.RouteId;
                    // The node ID uses the numeric key ("Route_" plus the key), which is what
                    // OnClickNode and OnSelectEstimateRoute parse back. The visible text is the
                    // RouteId.
                    String sNodeId = m_RouteNodeIDPrefix + route.RouteKey;
                    TreeNodeWeb newNode = new TreeNodeWeb(sNodeId, sRouteId);
                    newNode.MightHaveChildren = false;
                    newNode.IconUrl = "none";
                    result += Page.AddCommand(new CmdAddTreeNode(CycleTreeId, sParentNodeId, newNode));
                    if (result.IsSuccess)
                    {
                        result += AddContextMenu(sNodeId);
                    }
                }
            }
            return result;
        }

        private Result AddContextMenu(String sNodeId)
        {
            Result result = Result.Success;
            MenuCommandCollection commands = new MenuCommandCollection();
            // Menus are chosen by ID prefix. The root gets one entry, cycle nodes get five and
            // route nodes get one. Any other ID still gets a command, with an empty collection.
            if (sNodeId.StartsWith(m_RootNodeID))
            {
                MenuCommand menuCommand = new MenuCommand("Create a Reading Cycle", "OnSelectCreateCycle");
                // Only some entries carry a ViewAccessId: the three create/modify entries in this
                // method. The estimate and schedule entries have none.
                menuCommand.ViewAccessId = 33301;  // View Access Keys found in SYSVIEWG
                commands.Add(menuCommand);
            }
            else if (sNodeId.StartsWith(m_CycleNodeIDPrefix))
            {
                MenuCommand menuCommand2 = new MenuCommand("Create a Reading Cycle", "OnSelectCreateCycle");
                menuCommand2.ViewAccessId = 33301;  // View Access Keys found in SYSVIEWG
                commands.Add(menuCommand2);
                MenuCommand menuCommand1 = new MenuCommand("Modify Reading Cycle", "OnSelectModifyCycle");
                menuCommand1.ViewAccessId = 33302;  // View Access Keys found in SYSVIEWG
                commands.Add(menuCommand1);
                MenuCommand menuCommand3 = new MenuCommand("Create a Reading Route", "OnSelectCreateRoute");
                menuCommand3.ViewAccessId = 29254; // View Access Keys found in SYSVIEWG
                commands.Add(menuCommand3);
                // Each menu label is tied to the name of a public handler in this class, so
                // renaming a handler breaks its menu entry.
                commands.Add(new MenuCommand("Estimate Cycle", "OnSelectEstimateCycle"));
                commands.Add(new MenuCommand("Set Next Scheduled Date", "OnSelectSetNextScheduledDate"));
            }
            else if (sNodeId.StartsWith(m_RouteNodeIDPrefix))
            {
                commands.Add(new MenuCommand("Estimate Route", "OnSelectEstimateRoute"));
            }
            // The menu is attached to the node on the client even when the collection is empty.
            result += Page.AddCommand(new CmdAddTreeContextMenuCommands(CycleTreeId, sNodeId, true, commands));
            return result;
        }
        #endregion
        #region Display Messages
        /// <summary>
        /// Shows a localized message by ID. When the string table is missing, or the lookup gives
        /// null or empty text, nothing is shown and the result stays as it was.
        /// </summary>
        private Result DisplayMessage(string sMsgID)
        {
            Result result = Result.Success;
            string sMessage = null;
            if (Welririx.Core.ServerApplication.Strings != null)
            {
                result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sMessage, this, sMsgID);
            }
            if (result.IsSuccess && sMessage != null && sMessage.Length > 0)
            {
                result += OpenMessageBox(sMessage);
            }
            return result;
        }

        private Result DisplayMessage
            (string p_sMsgID, string p_sTitle, string p_sDelegateName, string p_sAppend, string p_sControlId)
        {
            Result result = Result.Success;
            // The message starts as the ID itself. The lookup result replaces, rather than adds
            // to, the initial Success.
            string sMessage = p_sMsgID;
            result = Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sMessage, this, p_sMsgID);

            if (result.IsSuccess)
            {
                // A non-default prefix is put in front of the message with one space between them.
                if (!p_sAppend.Equals(NullDefault.StringDefault))
                {
                    sMessage = p_sAppend + " " + sMessage;
                }

                // With no delegate, the message goes either to a message box with a title or, when
                // a control ID is given, to that control's validation message.
                if (p_sDelegateName.Equals(NullDefault.StringDefault))
                {
                    if (p_sControlId.Equals(NullDefault.StringDefault))
                    {
                        result += OpenMessageBox(p_sTitle, sMessage, Page);
                    }
                    else
                    {
                        result += this.Page.AddCommand(
                            new CmdSetValidationMsg(GetDecoratedName(p_sControlId), sMessage));
                    }
                }
                else

                    if (p_sDelegateName.Equals("OnConfirmTransferOtherMeterPositions"))
                    {
                        result += OpenMessageBox(sMessage, CmdShowMessageBox.MessageBoxType.Question,
                            new EventDelegate(OnConfirmTransferOtherMeterPositions),
                            CmdShowMessageBox.MessageBoxButton.ButtonYesNo);
                    }
                    else
                        if (p_sDelegateName.Equals("OnConfirmOverwriteScheduledRoute"))
                        {
                            result += OpenMessageBox(sMessage, CmdShowMessageBox.MessageBoxType.Question,
                                new EventDelegate(OnConfirmOverwriteScheduledRoute),
                                CmdShowMessageBox.MessageBoxButton.ButtonYesNo);
                        }
            }
            return result;
        }
        #endregion


        /// <summary> 
        /// LoadRouteInformationForModify
        /// </summary> 
        public Result LoadRouteInformationForModify()
        {
            // The grid control is swapped in first, and the grid is filled only after that,
            // because the grid load looks up controls that the swap provides.
            Result result = Result.Success;
            if (result.IsSuccess == true)
            {
                result += OnOpenModifyRoute();
            }
            if (result.IsSuccess)
            {
                result += LoadMeterPositionsGrid();
            }
            return result;
        }

        public override Result DefaultSaveRule()
        {
            Result result = Result.Success;
            // Saves the shared route. The route ID is checked for uniqueness first; then an
            // unscheduled route is modified directly, while a scheduled one only queues a Yes/No
            // confirmation. The route's grid is reloaded afterwards.
            IRoute oRoute = (IRoute)CompList.GetByID(m_Route);
            // Starts as true and is cleared only on a duplicate RouteId; it decides whether
            // OnSaveRoute runs below.
            bool isScheduled = true;
            if (oRoute != null)
            {
                bool isValid;
                // When isValid is false, another route already uses this RouteId.
                result += ValidateRoute(oRoute, out isValid);
                if (result.IsSuccess)
                {
                    if (isValid)
                    {
                        if (!oRoute.IsScheduledForExport)
                        {
                            // After a successful modify, the selected tree node's text is set to
                            // the new RouteId. The node ID is based on RouteKey and stays
                            // unchanged.
                            result += oRoute.ModifyRoute();
                            if (result.IsSuccess)
                            {
                                TreeSelectionState tss = GetControlValue(CycleTreeId) as TreeSelectionState;
                                if (tss != null)
                                {
                                    String sActionNodeID = tss.ActionNodeId;
                                    result += Page.AddCommand(new CmdTreeSetNodeText(CycleTreeId, sActionNodeID, oRoute.RouteId));
                                }
                            }
                        }
                        else if (oRoute.IsScheduledForExport && !oRoute.IsOutForActivity)
                        {// The is scheduled for export is checked and there are no outstanding readers, update computed fields 
                            // Scheduled routes are not modified here. The Yes answer is handled by
                            // OnConfirmOverwriteScheduledRoute; the two message IDs differ only by
                            // whether the route is out for activity.
                            result += DisplayMessage("OVERWRITTENConfirmation", "Update Route", 
                                "OnConfirmOverwriteScheduledRoute", NullDefault.StringDefault, NullDefault.StringDefault);
                        }
                        else if (oRoute.IsScheduledForExport && oRoute.IsOutForActivity)
                        {// The is scheduled for export is checked and there are outstanding readers, update computed fields 
                            result += DisplayMessage("OVERWRITTENOUTSTANDINGConfirmation", "Update Route",
                                 "OnConfirmOverwriteScheduledRoute", NullDefault.StringDefault, NullDefault.StringDefault);
                        }
                    }
                    else
                    {
                        // A duplicate is reported and logged, then the result is reset to Success
                        // so the framework does not treat it as an error. isScheduled set to false
                        // skips the save below.
                        result += DisplayMessage("DuplicateRouteId");
                        Welririx.Core.ServerApplication.LogEntry("DefaultSaveRule", result);
                        result = Result.Success;
                        isScheduled = false;
                    }
                }
            }
            else
            {
                // raise an error, should not happen
                result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical, "Route component is null in DefaultSaveRule");
            }

            if (result.IsSuccess)
            {// Default save rule will only save the route. / Meter positions will not
                if (isScheduled)
                {
                    // Runs in all three valid branches, including the two that only queued a
                    // confirmation. It reloads the grid and sets the RefreshTree flag before the
                    // Save button is disabled.
                    result += OnSaveRoute();
                    if (result.IsSuccess)
                    {
                        this.IsClean = true;
                        result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                    }
                }
            }
            // A concurrent-update code anywhere in the accumulated result becomes the
            // "RecordModified" message, is logged, and the handler then reports Success.
            if (result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad) // Concurrent update
            {
                result += DisplayMessage("RecordModified");
                Welririx.Core.ServerApplication.LogEntry("DefaultSaveRule", result);
                result = Result.Success;
            }
            return result;
        }

        public Result OnAddMeterPosition()
        {
            Result result = Result.Success;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route != null)
            {
                // The search applet gets both the visible RouteId and the RouteKey of the shared
                // route. The grid is reloaded when it closes.
                result += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingMeterPositionUSSearchApplet",
                    new EventDelegate(OnMeterPositionSearchPopupClose), route.RouteId, route.RouteKey);
            }
            else
            {
                // raise an error, should not happen
                result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical,
                    "Route component is null in OnAddMeterPosition");
            }

            return result;
        }


        public Result OnChangeMeterPosition(Object[] arrInfo)
        {
            Result result = Result.Success;

            // The first element is treated as the route-address key to modify. A null or empty
            // array opens nothing.
            if (arrInfo != null && arrInfo.Length > 0)
            {
                result += CallChildApplet("Welririx.MeterManagement.Water.WaterMeterBillingModifyRouteAddressApplet",
                new EventDelegate(OnModifyRouteAddressAppletClose),
                new object[] { Converter.CastToInt(arrInfo[0]) });
            }

            return result;
        }

        public Result OnClickReIndex()
        {
            Result result = Result.Success;

            // Requires a grid state with selected rows before the rearrange modal opens.
            object value = GetControlValue(GetDecoratedName("gridMeterPositions"));
            if (value != null)
            {
                GridState gridState = (GridState)value;
                // Validate 1) Grid events, save any unsaved changes
                //           2) Gridstate is valid
                if (gridState.SelectedRows.Count > NullDefault.IntDefault)
                {                    
                    // The flag and the selected rows are saved before opening the 400 by 200
                    // modal, because OnSaveIndex reads both back after the modal posts. The count
                    // is compared with NullDefault.IntDefault.
                    this.SaveStateValue(m_STATE_ReIndex, "REINDEX");
                    this.SaveStateValue(m_STATE_GridState, gridState.SelectedRows);
                    result += OpenModalWindow(PagePath + "/GridReIndex.aspx", 400, 200, "Move Meter Positions");
                }
                else
                {
                    result += OpenMessageBox("Select grid rows to arrange.");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Critical,
                    "Grid control value is null in OnDeleteMeterPosition");
            }
            return result;
        }

        public Result OnCloseRearrange()
        {
            Result result = Result.Success;

            // Cancelling the modal resets the flag and closes it without a callback, so the grid
            // is not reloaded.
            this.SaveStateValue(m_STATE_ReIndex, "");
            result += CloseModalView(false, null);

            return result;

        }

        public Result OnSaveIndex()
        {
            Result result = Result.Success;

            // Reads the reference index from the modal and the rows saved by OnClickReIndex.
            // rbAbove chooses between placing the rows above the reference or below it.
            int iRefIndex = (int)GetControlValueContaining("refIndexNumber");
            GridState.GridRowCollection selectedRows = (GridState.GridRowCollection)this.GetStateValue(m_STATE_GridState);

            if (selectedRows != null)
            {
                bool isMoveUp = (bool)GetControlValueContaining("rbAbove");
                if (isMoveUp)
                {
                    result += MoveIndexUp(selectedRows, iRefIndex);
                }
                else
                {
                    result += MoveIndexDown(selectedRows, iRefIndex);
                }
            }
            if (result.IsSuccess)
            {
                // Only success resets the flag and closes the modal with LoadMeterPositionsGrid as
                // its callback. On failure the modal stays open and the flag stays "REINDEX".
                this.SaveStateValue(m_STATE_ReIndex, "");
                result += this.CloseModalView("LoadMeterPositionsGrid");
            }

            return result;
        }

        /// <summary>
        /// Builds the new order as a table in three blocks: the unselected rows returned for the
        /// reference, then the selected rows, then the unselected rows returned for reference minus
        /// one. All three are sorted by IndexNumber. ReBuildIndex then renumbers the table rows 1,
        /// 2, 3 in that order. With reference 5, this method passes 5 to LoadRouteAddressAbove and
        /// 4 to LoadRouteAddressBelow.
        /// </summary>
        private Result MoveIndexUp(GridState.GridRowCollection gsMeterPos, int refIndexNumber)
        {
            Result result = Result.Success;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add(new DataColumn("gcRouteAddressKey", typeof(string)));
            dtResult.Columns.Add(new DataColumn("gcIndexKey", typeof(int)));

            IRouteAddressesCollection routeAddressUp = Welririx.Core.ServerApplication.NewComponent
                <IRouteAddressesCollection>();
            IRouteAddressesCollection routeAddressSelected = Welririx.Core.ServerApplication.NewComponent
                <IRouteAddressesCollection>();
            IRouteAddressesCollection routeAddressDown = Welririx.Core.ServerApplication.NewComponent
                <IRouteAddressesCollection>();

            DBOperativeCollection sortOperatives = new DBOperativeCollection();
            // All three loads share this ascending IndexNumber sort, so the order inside each
            // block follows the current index.
            sortOperatives.Add(new IDOperativeByCommonID(route.TablesProductFamily, "RouteAddresses.IndexNumber", OrderByDirection.Ascending));

            List<int> selectedKeys = new List<int>();
            foreach (GridState.GridRow gsRow in gsMeterPos)
            {
                // The selected keys come from the grid's colRouteAddressesKey cells. They are
                // passed to all three loads: the two neighbour loads and the load of the selected
                // rows themselves.
                selectedKeys.Add(Converter.CastToInt(gsRow.Cells["colRouteAddressesKey"].Value));
            }

            result += routeAddressUp.LoadRouteAddressAbove(refIndexNumber, route.RouteKey, sortOperatives, selectedKeys);
            foreach (IRouteAddresses r in routeAddressUp)
            {
                dtResult.Rows.Add(r.RouteAddressesKey, r.IndexNumber);
            }

            result += routeAddressSelected.LoadRouteAddress(selectedKeys, route.RouteKey, sortOperatives);
            foreach (IRouteAddresses r in routeAddressSelected)
            {
                dtResult.Rows.Add(r.RouteAddressesKey, r.IndexNumber);
            }

            result += routeAddressDown.LoadRouteAddressBelow(refIndexNumber - 1, route.RouteKey, sortOperatives, selectedKeys);
            foreach (IRouteAddresses r in routeAddressDown)
            {
                dtResult.Rows.Add(r.RouteAddressesKey, r.IndexNumber);
            }

            // Groups the assembled rows by their current index value. If any value occurs more
            // than once, for example two rows both carrying 3, the message lists "3" and the
            // reindex is refused before anything is saved.
            List<IGrouping<object, DataRow>> duplicates = dtResult.AsEnumerable()
                .GroupBy(r => r["gcIndexKey"])
                .Where(gr => gr.Count() > 1)
                .OrderBy(r => r.Key)
                .ToList();
            if (duplicates.Count > NullDefault.IntDefault)
            {
                result += OpenMessageBox(string.Format
                    ("More than one duplicate Index value found: {0}. Rows cannot be rearranged.",
                    string.Join(", ", duplicates.Select(dupl => dupl.Key))));
                result += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Critical, "Failed to ReIndex");
            }
            else
            {
                result += ReBuildIndex(dtResult);
            }

            return result;
        }

        /// <summary>
        /// Same three-block assembly as MoveIndexUp, but the bounds are shifted so the selected
        /// rows land after the reference. With reference 5, this method passes 6 to
        /// LoadRouteAddressAbove and 5 to LoadRouteAddressBelow.
        /// </summary>
        private Result MoveIndexDown(GridState.GridRowCollection gsMeterPos, int refIndexNumber)
        {
            Result result = Result.Success;
            IRoute route = (IRoute)CompList.GetByID(m_Route);
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add(new DataColumn("gcRouteAddressKey", typeof(string)));
            dtResult.Columns.Add(new DataColumn("gcIndexKey", typeof(int)));

            IRouteAddressesCollection routeAddressUp = Welririx.Core.ServerApplication.NewComponent
                <IRouteAddressesCollection>();
            IRouteAddressesCollection routeAddressSelected = Welririx.Core.ServerApplication.NewComponent
                <IRouteAddressesCollection>();
            IRouteAddressesCollection routeAddressDown = Welririx.Core.ServerApplication.NewComponent
                <IRouteAddressesCollection>();

            DBOperativeCollection sortOperatives = new DBOperativeCollection();
            sortOperatives.Add(new IDOperativeByCommonID(route.TablesProductFamily, "RouteAddresses.IndexNumber", OrderByDirection.Ascending));

            List<int> selectedKeys = new List<int>();
            foreach (GridState.GridRow gsRow in gsMeterPos)
            {
                selectedKeys.Add(Converter.CastToInt(gsRow.Cells["colRouteAddressesKey"].Value));
            }

            // This shifted bound is the only change from MoveIndexUp's reference and reference
            // minus one.
            result += routeAddressUp.LoadRouteAddressAbove(refIndexNumber + 1, route.RouteKey, sortOperatives, selectedKeys);
            foreach (IRouteAddresses r in routeAddressUp)
            {
                dtResult.Rows.Add(r.RouteAddressesKey, r.IndexNumber);
            }

            result += routeAddressSelected.LoadRouteAddress(selectedKeys, route.RouteKey, sortOperatives);
            foreach (IRouteAddresses r in routeAddressSelected)
            {
                dtResult.Rows.Add(r.RouteAddressesKey, r.IndexNumber);
            }

            result += routeAddressDown.LoadRouteAddressBelow(refIndexNumber, route.RouteKey, sortOperatives, selectedKeys);
            foreach (IRouteAddresses r in routeAddressDown)
            {
                dtResult.Rows.Add(r.RouteAddressesKey, r.IndexNumber);
            }

            // The same duplicate-index check as in MoveIndexUp, run on this table before
            // ReBuildIndex is called.
            List<IGrouping<object, DataRow>> duplicates = dtResult.AsEnumerable()
                .GroupBy(r => r["gcIndexKey"])
                .Where(gr => gr.Count() > 1)
                .OrderBy(r => r.Key)
                .ToList();
            if (duplicates.Count > NullDefault.IntDefault)
            {
                result += OpenMessageBox(string.Format
                    ("More than one duplicate Index value found: {0}. Rows cannot be rearranged.",
                    string.Join(", ", duplicates.Select(dupl => dupl.Key))));
                result += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Critical, "Failed to ReIndex");
            }
            else
            {
                result += ReBuildIndex(dtResult);
            }

            return result;
        }

        /// <summary>
        /// Assigns new consecutive index numbers in table order and persists them. For table rows
        /// with keys 12, 7 and 30, they receive IndexNumber 1, 2 and 3. Each route address is
        /// loaded by key and gets its new number before being added to the collection.
        /// </summary>
        private Result ReBuildIndex(DataTable assembledData)
        {
            Result result = Result.Success;
            int iRouteAddressKey = 0;
            IRouteAddressesCollection routeAddressColl =
                (IRouteAddressesCollection)NewComponent("Welririx.MeterManagement.Water.RouteAddressesCollection", CurrentUser);
            if (routeAddressColl != null)
            {
                // Numbering starts at 1 and increases only for rows that loaded successfully; the
                // first failure ends the loop.
                int iReArrangeOrder = 1;
                foreach (DataRow row in assembledData.Rows)
                {
                    if (!result.IsSuccess) break;
                    iRouteAddressKey = Converter.CastToInt(row["gcRouteAddressKey"]);
                    IRouteAddresses routeAddresses = (IRouteAddresses)NewComponent(m_ROUTEADDRESSESMoniker, CurrentUser);
                    if (routeAddresses != null)
                    {
                        routeAddresses.RouteAddressesKey = iRouteAddressKey;
                        result += routeAddresses.LoadByKey();
                        if (result.IsSuccess)
                        {
                            routeAddresses.IndexNumber = iReArrangeOrder;
                            iReArrangeOrder++;
                            result += routeAddressColl.Add(routeAddresses);
                        }
                    }
                    else
                    {
                        // raise an error, should not happen
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical,
                            "RouteAddress component is null in SaveIndices");
                    }
                }
                // Checks the gcIndexKey column again. That column still holds the index values
                // from before this renumbering, not the new ones.
                List<IGrouping<object, DataRow>> duplicates = assembledData.AsEnumerable()
                        .GroupBy(r => r["gcIndexKey"])
                        .Where(gr => gr.Count() > 1)
                        .OrderBy(r => r.Key)
                        .ToList();
                if (duplicates.Count > NullDefault.IntDefault)
                {
                    result += OpenMessageBox(string.Format
                        ("More than one duplicate Index value found: {0}. Rows cannot be rearranged.",
                        string.Join(", ", duplicates.Select(dupl => dupl.Key))));
                    result += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Critical,
                        "Failed to ReIndex");
                }
                if (result.IsSuccess)
                {
                    // The indexes are saved in one collection call and the route is resequenced
                    // afterwards, each step only if the one before succeeded.
                    result += routeAddressColl.UpdateRouteIndexes();
                }
                if (result.IsSuccess)
                {
                    result += ReSequenceRouteMeterPositions();
                }
            }
            else
            {
                // raise an error, should not happen
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical,
                    "RouteAddressCollection component is null in SaveIndices");
            }

            // A concurrent-update code is shown as "RecordModified", logged under
            // "SaveGridIndices", and turned into Success.
            if (result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad) // Concurrent update
            {
                result += DisplayMessage("RecordModified");
                Welririx.Core.ServerApplication.LogEntry("SaveGridIndices", result);
                result = Result.Success;
            }

            return result;
        }

        public Result OnConfirmOverwriteScheduledRoute(params object[] p_objInput)
        {
            Result result = Result.Success;

            // Both scheduled branches of DefaultSaveRule name this callback. Only an answer of
            // "Yes" does anything; other answers leave the route unsaved.
            if (p_objInput != null && p_objInput.Length > 0)
            {// Can only get here if a scheduled route "did not" have any other readers and the route wasnt modified
                if (Converter.CastToString(p_objInput[0]).Equals("Yes"))
                {
                    IRoute route = (IRoute)CompList.GetByID(m_Route);
                    if (route != null)
                    {
                        // The scheduled-route update runs with false, then the same save steps as
                        // DefaultSaveRule follow. On success the checkbox is also unchecked on the
                        // client.
                        result += route.UpdateScheduledRoute(false);
                        if (result.IsSuccess)
                        {
                            result += OnSaveRoute();
                            if (result.IsSuccess)
                            {
                                this.IsClean = true;
                                result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", true));
                                result += this.SetControlAttribute(GetDecoratedName("cbIsScheduled"), "checked", false);
                            }
                        }
                        // The concurrent-update check runs after the save steps and turns that
                        // case into a message and Success.
                        if (result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad) // Concurrent update
                        {
                            result += DisplayMessage("RecordModified");
                            Welririx.Core.ServerApplication.LogEntry("DefaultSaveRule", result);
                            result = Result.Success;
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical,
                            "Route component is NULL in OnConfirmOverwriteScheduledRoute().");
                    }
                }
            }

            return result;
        }

        public Result OnModifyRouteAddressAppletClose(params object[] arrInfo)
        {
            Result result = Result.Success;
            if (arrInfo != null)
            {
                // Equals is called on the first element, so only a value equal to the string
                // "Refresh" reloads the grid.
                if (arrInfo.Length > 0 && arrInfo[0].Equals("Refresh"))
                    result += LoadMeterPositionsGrid();
            }
            return result;
        }

        /// <summary> 
        /// Delete the rows from the map 
        /// </summary> 
        public Result OnDeleteMeterPosition()
        {
            Result result = Result.Success;

            // A missing grid state adds an ObjectIsNull error; the loop checks the accumulated
            // result on every pass.
            object value = GetControlValue(GetDecoratedName("gridMeterPositions"));
            GridState gridState = null;
            if (value != null)
            {
                gridState = (GridState)value;
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Critical,
                    "Grid control value is null in OnDeleteMeterPosition");
            }

            // A single component is cleared and reused for each deleted key.
            IRouteAddresses routeAddr = (IRouteAddresses)NewComponent(m_ROUTEADDRESSESMoniker, CurrentUser);
            if (routeAddr == null)
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical,
                    "RouteAddress componenet is null in OnDeleteMeterPosition");
            }

            foreach (int key in gridState.DeletedKeys)
            {
                if (!result.IsSuccess) break;
                result += routeAddr.Clear();

                routeAddr.RouteAddressesKey = key;
                result += routeAddr.LoadByKey();

                // Only rows that still exist are deleted; a key whose load finds no data is
                // skipped without an error.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    result += routeAddr.DeleteRouteAddress();
                }
            }

            if (result.IsSuccess)
            {
                // The grid is reloaded only after every delete succeeded. A concurrent-update
                // failure is shown as "RecordModified" and then reported as Success.
                result += LoadMeterPositionsGrid();
            }

            else if (result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad) // Concurrent update
            {
                DisplayMessage("RecordModified");
                Welririx.Core.ServerApplication.LogEntry("OnDeleteMeterPosition", result);
                result = Result.Success;
            }
            return result;

        }

        public override Result GridRearrangeClosed(params object[] args)
        {
            Result result = Result.Success;

            // Saves the index values currently held in the grid data, then resequences the route
            // and reloads the grid, each step only if the previous one succeeded.
            result += SaveGridIndices();
            if (result.IsSuccess)
            {
                result += ReSequenceRouteMeterPositions();
            }
            if (result.IsSuccess)
            {
                result += LoadMeterPositionsGrid();
            }

            return result;
        }

        public Result OnMeterPositionSearchPopupClose(params Object[] arrGridInfo)
        {
            Result result = Result.Success;

            // The grid is reloaded whatever the search applet returns.
            result += LoadMeterPositionsGrid();

            return result;
        }

        public Result OnClickModifySeqNum()
        {
            Result result = Result.Success;

            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route == null)
            {
                // raise an error, should not happen
                result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical,
                    "Route component is null in OnClickModifySeqNum");
            }
            else
            {
                // The sequence-number applet gets only the shared route's key.
                result += this.CallChildApplet(
                    "Welririx.MeterManagement.Water.ModifySeqNumbersApplet",
                    new EventDelegate(OnModifySeqNumPopupClose),
                    route.RouteKey);
            }
            return result;
        }
        /// <summary>
        /// Callback for ModifySeqNumbers PopupClose
        /// </summary>
        /// <param name="arrInfo"></param>
        /// <returns></returns>
        public Result OnModifySeqNumPopupClose(params Object[] arrInfo)
        {
            Result result = Result.Success;
            if (arrInfo != null)
            {
                // Only a first argument whose text is "Refresh" reloads the grid.
                if (arrInfo.Length > 0 && arrInfo[0].ToString().Equals("Refresh"))
                    result += LoadMeterPositionsGrid();
            }
            return result;
        }

        public Result OnClickTrasferMeterPositions()
        {
            Result result = Result.Success;

            IRoute route = (IRoute)CompList.GetByID(m_Route);
            if (route == null)
            {
                // raise an error, should not happen
                result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical,
                    "Route component is null in OnClickTrasferMeterPositions");
            }
            else
            {
                object value = GetControlValue(GetDecoratedName("gridMeterPositions"));
                if (value != null)
                {
                    GridState gridState = (GridState)value;
                    // Transfers need selected rows. CheckMeterOutForActivity returns whether any
                    // selected position has a meter out for activity, together with the
                    // route-address keys of the positions that do not.
                    if (gridState.SelectedRows.Count > 0)
                    {
                        // Validate 1) Grid events, save any unsaved changes
                        //           2) Gridstate is valid
                        ArrayList alRouteAddressesKey = new ArrayList();
                        bool bOutForActivity;
                        result += CheckMeterOutForActivity(gridState, out bOutForActivity, ref alRouteAddressesKey);
                        if (result.IsSuccess)
                        {
                            // For example, with rows A, B and C selected and a meter out only at
                            // B, the list holds A and C. Those keys are stored and the user is
                            // asked whether to transfer them. If every selected row is out, only a
                            // message is shown.
                            if (bOutForActivity)
                            {
                                if (alRouteAddressesKey.Count > 0)
                                {
                                    this.SaveStateValue(m_STATE_TransferRouteAddressesKey, alRouteAddressesKey);
                                    result += DisplayMessage("TRANSFEROtherMeters","Transfer meter positions", 
                                        "OnConfirmTransferOtherMeterPositions", NullDefault.StringDefault, 
                                        NullDefault.StringDefault);
                                }
                                else result += DisplayMessage("METERSOutForActivity", "Transfer meter positions",
                                        NullDefault.StringDefault, NullDefault.StringDefault, NullDefault.StringDefault); 
                            }
                            else
                            {
                                // With nothing out for activity, the whole grid state is passed to
                                // the transfer applet instead of a key list.
                                result += this.CallChildApplet(
                                    "Welririx.MeterManagement.Water.WaterMeterBillingTransferMeterPositionsApplet",
                                    new EventDelegate(OnTrasferMeterPositionsPopupClose),
                                    route.RouteId,
                                    gridState);
                            }
                        }
                    }
                    else
                    {
                        result += DisplayMessage("MustSelectMeterPositions");
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Critical,
                        "Grid state NOT FOUND in OnClickTrasferMeterPositions");
                }
                // This return ends the branch where the route exists; the final return covers the
                // null-route path.
                return result;
            }
            return result;
        }

        public Result OnConfirmTransferOtherMeterPositions(params object[] p_objInput)
        {
            Result result = Result.Success;

            if (p_objInput != null && p_objInput.Length > 0)
            {
                // Only a "Yes" answer continues; any other answer leaves the stored key list in
                // state.
                if (Converter.CastToString(p_objInput[0]).Equals("Yes"))
                {
                    object value = GetControlValue(GetDecoratedName("gridMeterPositions"));
                    if (value != null)
                    {
                        GridState gridState = (GridState)value;
                        // The grid must still have a selection. The transfer uses the key list
                        // stored earlier, not the current selection.
                        if (gridState.SelectedRows.Count > 0)
                        {
                            // Validate 1)Gridstate is valid
                            object objValue = this.GetStateValue(m_STATE_TransferRouteAddressesKey);
                            if (objValue != null)
                            {
                                System.Collections.ArrayList arrSelected = objValue as System.Collections.ArrayList;
                                IRoute route = CompList.GetByID(m_Route) as IRoute;
                                if (route != null)
                                {
                                    result += this.CallChildApplet(
                                        "Welririx.MeterManagement.Water.WaterMeterBillingTransferMeterPositionsApplet",
                                        new EventDelegate(OnTrasferMeterPositionsPopupClose),
                                        route.RouteId,
                                        arrSelected);
                                    if (result.IsSuccess)
                                    {// Just a cleanup
                                        // The stored list is cleared only after the child applet
                                        // call succeeded.
                                        this.ClearStateValue(m_STATE_TransferRouteAddressesKey);
                                    }
                                }
                                else
                                {
                                    result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList,
                                        ResultSeverity.Critical, 
                                        "Route component is null in OnConfirmTransferOtherMeterPositions");
                                }
                            }
                            else
                            {
                                result += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Critical,
                                    "MetersOutForActivity state was NOT FOUND in OnConfirmTransferOtherMeterPositions");
                            }
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.FailedOperation, ResultSeverity.Critical,
                            "Grid state NOT FOUND in OnConfirmTransferOtherMeterPositions");
                    }
                }
            }
            return result;
        }

        public Result OnTrasferMeterPositionsPopupClose(params object[] arrInfo)
        {
            Result result = Result.Success;

            // The grid is reloaded only when the transfer applet returns "Refresh".
            if (arrInfo != null
                && arrInfo.Length > 0
                && arrInfo[0].ToString().Equals("Refresh"))
            {
                result += LoadMeterPositionsGrid();
            }
            return result;
        }
        #region OnTextChanged
        /// <summary> 
        /// Fires when a value in a control on the form is changed 
        /// </summary> 
        /// <returns>Result.Success, if it is</returns> 
        public Result OnTextChanged()
        {
            Result result = Result.Success;

            // Save is enabled on a field change only for users who have the modify view access;
            // for others it stays disabled.
            if (CurrentUser.HasAccess((int)WaterMeterBillingViews.ModifyAccess))
            {
                result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("navBar", "nbSave", false));
            }
            return result;
        }
        #endregion


        #region Check "Out For Activity" 
        /// <summary> 
        /// Check "Out For Activity"
        /// </summary> 
        private Result CheckMeterOutForActivity(GridState p_gsMeterPositions, out bool p_bOutForActivity, ref ArrayList p_alRouteAddressesKey)
        {
            // For each selected row, loads the water meters at that row's address key and position
            // and adds the row's route-address key to the list. When a meter is out for activity,
            // the flag is set and that key is removed again. The list therefore ends up with only
            // the rows where no meter is out.
            Result result = Result.Success;
            bool blnTempOutForActivity = Welririx.Core.Business.NullDefault.BoolDefault;
            IWaterMeterCollection waterMeterCollection = NewComponent("Welririx.AssetManagement.Water.WaterMeterCollection", CurrentUser) as IWaterMeterCollection;

            if (waterMeterCollection != null)
            {
                foreach (GridState.GridRow gr in p_gsMeterPositions.SelectedRows)
                {
                    // The collection is emptied before each row so meters from the previous row
                    // are not checked again.
                    waterMeterCollection.Clear();
                    int iAddressKey = Converter.CastToInt(gr.Cells["colAddressKey"].Value);
                    int iPosition = Converter.CastToInt(gr.Cells["colPosition"].Value);
                    p_alRouteAddressesKey.Add(gr.Cells["colRouteAddressesKey"].Value);
                    result += waterMeterCollection.LoadWaterMeters(iAddressKey, iPosition);
                    if (result.IsSuccess && waterMeterCollection.Count > 0)
                    {
                        foreach (IWaterMeter waterMeter in waterMeterCollection)
                        {                            
                            // The first meter that is out for activity decides the row; the
                            // remaining meters at that position are not checked.
                            if (waterMeter.IsOutForActivity)
                            {
                                blnTempOutForActivity = true;
                                if (!p_alRouteAddressesKey.Contains(gr.Cells["colRouteAddressesKey"].Value))
                                    break; // There is no point in continue looping if the colRouteAddressesKey exists

                                p_alRouteAddressesKey.Remove(gr.Cells["colRouteAddressesKey"].Value);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical,
                    "Water Meter Collection component is null in CheckMeterOutForActivity");
            }
            // The out parameter is assigned on every path, including when the collection is null.
            p_bOutForActivity = blnTempOutForActivity;

            return result;
        }
        #endregion

        #region Update Route

        private Result OnSaveRoute()
        {
            Result result = Result.Success;
            if (result.IsSuccess)
            {
                // Reloads the grid and raises the RefreshTree flag in state.
                result += LoadMeterPositionsGrid();
            }
            this.SaveStateValue(m_STATE_RefreshTree, true);
            return result;
        }

        /// <summary> 
        /// Opens the aspx and ascx for modifying Route information
        /// </summary> 
        /// <returns></returns> 
        private Result OnOpenModifyRoute()
        {
            Result result = Result.Success;

            // Need to swap this control first before any grid control manipulation is called
            if (result.IsSuccess)
                result += SwapView(GetDecoratedName("uccRouteGrid"), this.PagePath + "/WaterMeterBillingRouteGrid.ascx");
            return result;
        }
        #endregion

        #region DisplayMessage Method
        /// <summary>
        /// Shows a localized validation message on a control and moves focus to it. The message and
        /// focus commands are sent only if the lookup succeeded.
        /// </summary>
        private Result DisplayValidationMessage(string sMsgID, string sControlID)
        {
            Result result = Result.Success;

            string sMessage = null;
            if (Welririx.Core.ServerApplication.Strings != null)
            {
                result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sMessage, this, sMsgID);
            }
            if (result.IsSuccess)
            {
                result += this.Page.AddCommand(new CmdSetFocus(sControlID));
                result += this.Page.AddCommand(new CmdSetValidationMsg(sControlID, sMessage));
            }

            return result;
        }
        #endregion 
        /// <summary>
        /// Runs after each page the pager fetches and fills a formatted address into a colAddress
        /// column that it adds when missing. For each row, the address fields selected in
        /// GetAddressRouteDataSet are copied into one reusable IAddress, which then formats them
        /// through AsString.
        /// </summary>
        public void MeterRouteDelegate(object o, PagerEventArgs args)
        {
            Result result = Result.Success;
            System.Data.DataTable dtResult = ((FreeFormPager)o).DataTable;
            if (!dtResult.Columns.Contains("colAddress"))
            {
                dtResult.Columns.Add(new DataColumn("colAddress", typeof(string)));
            }
            string resultAddress = null;
            IAddress address = ServerApplication.NewComponent<IAddress>();
            address.AutoLoad = false;
            // These field names match the column names, because GetAddressRouteDataSet selects
            // "addr." plus the same list.
            string[] strFieldNames = address.GetAddressFieldNames();
            foreach (DataRow row in dtResult.Rows)
            {

                // The first failure stops filling; rows after it keep an empty colAddress.
                if (!result.IsSuccess) break;
                if (result.IsSuccess)
                {
                    result += address.Clear();
                    // map the addressKey from the class to datarow at column 4
                    if (result.IsSuccess)
                    {
                        // Index 3 is colAddressKey, the fourth alias in the SELECT after the
                        // route-address key, index number and sequence number.
                        address.AddressKey = Converter.CastToInt(row[3]);
                        foreach (string fieldName in strFieldNames)
                        {
                            address.SetDataValue(fieldName, row[fieldName]);
                        }
                        resultAddress = string.Empty;
                        result += address.AsString(ref resultAddress);
                    }
                    if (result.IsSuccess)
                    {
                        row["colAddress"] = resultAddress;
                    }
                }
            }
            // Accepting the changes and marking the pager clean makes the filled addresses count
            // as loaded data rather than user edits.
            dtResult.AcceptChanges();
            ((FreeFormPager)o).SetClean();
        }
        #region Load Meter Positions 

        public Result LoadMeterPositionsGrid()
        {
            Result result = Result.Success;

            if (result.IsSuccess)
            {
                // Load route information based on route view state
                IRoute route = (IRoute)CompList.GetByID(m_Route);
                // Requires the shared route to hold a key above zero, which OnClickNode sets when
                // a route node is loaded.
                if (route != null && route.RouteKey > 0)
                {
                    FreeFormPager pager = null;
                    result += GetAddressRouteDataSet(route.RouteKey, out pager);

                    // The address handler is attached before the pager is added to the grid, so
                    // the first page already carries colAddress.
                    pager.AfterPage += new EventHandler<PagerEventArgs>(MeterRouteDelegate);

                    object value = GetControlValue(GetDecoratedName("gridMeterPositions"));
                    GridState gridState;
                    // An existing grid state is cleared and refilled. Otherwise the Grid control
                    // itself is found and given the pager.
                    if (value != null)
                    {
                        gridState = (GridState)value;
                        result += gridState.ClearData();
                        if (result.IsSuccess)
                        {
                            result += gridState.AddData(pager);
                        }
                    }
                    else
                    {
                        Grid gridControl = (Grid)FindControl("gridMeterPositions");
                        if (gridControl != null)
                        {
                            result += gridControl.AddData(pager);
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Critical, 
                                "Grid control value is null in LoadMeterPositionsGrid");
                        }
                    }

                    int iCount = 0;
                    // The total row count decides whether the modify and transfer labels are
                    // shown; a count of zero hides them.
                    pager.TryGetTotalCount(true, ref iCount);
                    if (iCount > 0)
                    {
                        ShowHideModifyTransferLabels(true);
                    }
                    else
                        ShowHideModifyTransferLabels(false);
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical,
                        "Route component is null in LoadMeterPositionsGrid");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, 
                    "RouteAddressCollection component is null in LoadMeterPositionsGrid");
            }

            return result;
        }

        public Result GetAddressRouteDataSet(int iRouteKey, out FreeFormPager pager)
        {
            Result result = Result.Success;
            // The pager stays null when the key is not positive, and Success is still returned.
            pager = null;
            // Get the route address records with their meters, registers and address fields
            String strSelect = "";

            if (iRouteKey > 0)
            {
                IAddress address = ServerApplication.NewComponent<IAddress>();
                //setup strSelect
                String strAddressSelectFields = ", addr.";
                // Produces the address columns with a leading comma. For example, fields A and B
                // give ", addr.A, addr.B".
                strAddressSelectFields += string.Join(", addr.", address.GetAddressFieldNames());

                // The aliases are the column names used elsewhere: SaveGridIndices reads
                // colRouteAddressesKey and colIndexNum by position as columns 0 and 1, and the
                // grid handlers read colAddressKey, colPosition and colRouteAddressesKey.
                strSelect = "SELECT RTA.RTADDRKEY AS colRouteAddressesKey, RTA.INDEXNO AS colIndexNum, RTA.SEQNO AS colSeqNumber, RTA.ADDRKEY AS colAddressKey, RTA.POSITION as colPosition, RTA.FIELDCODE as colFieldCode, WM.UNITID as colMeter, RTA.COMMENTS as colComments, WM.COMPKEY as colWaterMeterKey, WM.LOWREG as colLowRegisterKey, WM.HIGHREG as colHighRegisterKey, LREG.UNITID as colLowRegister, HREG.UNITID as colHighRegister " +
                                                  strAddressSelectFields;

                // Outer joins keep route addresses that have no meter, registers or address. A
                // meter matches on both address key and position, and the route key is appended to
                // the WHERE clause as an integer.
                String strFrom = "FROM (((metermanagement_water.rtaddr RTA left outer join assetmanagement_water.compwmtr WM ON (RTA.addrkey = WM.addrkey AND RTA.position = WM.position) ) " +
                    " LEFT OUTER JOIN ASSETMANAGEMENT.COMP LREG ON ( WM.LOWREG = LREG.COMPKEY ) ) " +
                    " LEFT OUTER JOIN ASSETMANAGEMENT.COMP HREG ON ( WM.HIGHREG = HREG.COMPKEY ) ) " +
                    " left join property.address addr on addr.addrkey =  RTA.ADDRKEY WHERE RTA.routekey = " + iRouteKey;

                // Sorting by index number matches the order in which rearranging and
                // SaveGridIndices treat the rows.
                String strOrderBy = "Order By RTA.indexno asc";
                pager = new FreeFormPager(strSelect, strFrom, "", strOrderBy, CurrentUser.GetProvider());
            }
            return result;
        }


        #endregion  	


        #region Re-sequence Route

        /// <summary>
        /// To re-sequence the meter positions within a route. This is an anlogous
        /// operation to renumbering the seq_no within Route_Addr.
        /// </summary>
        /// <returns></returns>
        private Result ReSequenceRouteMeterPositions()
        {
            Result result = Result.Success;
            IRoute route = CompList.GetByID(m_Route) as IRoute;
            if (route != null)
            {
                // A new route-address component is pointed at the shared route's key and asked to
                // resequence the whole route with NullDefault.IntDefault as its argument.
                IRouteAddresses routeAddr = NewComponent(m_ROUTEADDRESSESMoniker, CurrentUser) as IRouteAddresses;
                if (routeAddr != null)
                {
                    routeAddr.Route.RouteKey = route.RouteKey;
                    result += routeAddr.ResequenceRoute(NullDefault.IntDefault);
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, 
                        "RouteAddresses component is NULL in ReSequenceRouteMeterPositions.");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNullFromCompList, ResultSeverity.Critical, 
                    "Route component is NULL in ReSequenceRouteMeterPositions.");
            }
            return result;
        }
        #endregion

        #region Save Gridstate Indices

        /// <summary> 
        /// Save the order of the meter positions
        /// </summary> 
        /// <returns></returns> 
        private Result SaveGridIndices()
        {
            // Persists the index values exactly as they stand in the grid data, unlike
            // ReBuildIndex, which renumbers from 1. Each row is loaded by its key from column 0,
            // gets the index from column 1, and is added to a collection that is saved in one
            // call.
            Result result = Result.Success;
            int iRouteAddressKey = 0;
            int iIndex = 0;
            IRouteAddressesCollection routeAddrColl = (IRouteAddressesCollection)NewComponent("Welririx.MeterManagement.Water.RouteAddressesCollection", CurrentUser);

            if (routeAddrColl != null)
            {
                object value = GetControlValue(GetDecoratedName("gridMeterPositions"));
                if (value != null)
                {
                    GridState gridState = (GridState)value;
                    // The first failed load or missing component stops the loop, and nothing is
                    // saved in that case.
                    foreach (DataRow row in gridState.Data.Table.Rows)
                    {
                        if (!result.IsSuccess) break;

                        iRouteAddressKey = Converter.CastToInt(row[0]);
                        iIndex = Converter.CastToInt(row[1]);
                        IRouteAddresses routeAddr = (IRouteAddresses)NewComponent(m_ROUTEADDRESSESMoniker, CurrentUser);
                        if (routeAddr != null)
                        {
                            routeAddr.RouteAddressesKey = iRouteAddressKey;
                            result += routeAddr.LoadByKey();
                            if (result.IsSuccess)
                            {
                                routeAddr.IndexNumber = iIndex;
                                result += routeAddrColl.Add(routeAddr);
                            }
                        }
                        else
                        {
                            // raise an error, should not happen
                            result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical,
                                "RouteAddress component is null in SaveIndices");
                        }
                    }
                    if (result.IsSuccess)
                    {
                        result += routeAddrColl.UpdateRouteIndexes();
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Critical, 
                        "Grid control value is null in SaveGridIndices");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, 
                    "RouteAddressCollection component is null in SaveIndices");
            }

            // A concurrent-update code becomes the "RecordModified" message, is logged, and then
            // reported as Success.
            if (result.Code == (long)Result.CollectionCodes.CollectionChangedSinceLoad) // Concurrent update
            {
                result += DisplayMessage("RecordModified");
                Welririx.Core.ServerApplication.LogEntry("SaveGridIndices", result);
                result = Result.Success;
            }
            return result;
        }
        #endregion

        /// <summary> 
        /// Show or hide the labels in the grid 
        /// </summary> 
        /// <param name="bShow"></param> 
        private Result ShowHideModifyTransferLabels(bool bShow)
        {
            // The labels control is swapped in when there are rows; otherwise the blank control
            // replaces it.
            return SwapView("uccShowHideLabels", this.PagePath + (bShow ? "/WaterMeterBillingModifyLabels.ascx" :
                "/WaterMeterBillingBlank.ascx"));
        }


        /// <summary> 
        /// Verify that the route id is unique multiple route rows will not be returned since its a load by id.
        /// </summary> 
        /// <param name="p_objRoute"></param>
        /// <param name="p_bValidRoute"></param> 
        /// <returns></returns> 
        private Result ValidateRoute(IRoute p_objRoute, out bool p_bValidRoute)
        {
            // Loads a route by RouteId into a new component. If no route is found, the ID is free.
            // If one is found, the ID is valid only when it belongs to the route being saved. For
            // example, when saving route key 8 with ID "R1", a match on key 8 is valid and a match
            // on key 9 is not.
            Result result = Result.Success;
            bool ValidRoute = true;
            IRoute route = (IRoute)NewComponent(m_ROUTEMoniker, CurrentUser);
            if (route != null)
            {
                route.RouteId = p_objRoute.RouteId;
                // The load result replaces Success, so IsNoDataFound can be read from it below.
                result = route.LoadByID();
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound) // There is a duplicate key value
                    {
                        ValidRoute = false;

                        if (p_objRoute.RouteKey == route.RouteKey) // Found its self
                        {
                            ValidRoute = true;
                        }
                    }
                }
                else
                {
                    // On a load failure, LoadError is added and the out value stays true.
                    result += new Result(this, ResultCodesApplet.LoadError, ResultSeverity.Critical, 
                        "Load of Route FAILED in ValidateRoute");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Critical, 
                    "Route component is NULL in ValidateRoute");
            }
            p_bValidRoute = ValidRoute;

            return result;
        }
    }
}
