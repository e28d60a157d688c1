<%@ Control Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingRouteIdPopup" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbOK" runat="server" Text="OK" Command="DefaultOKRule" />
	<wx:Button ID="nbCancel" runat="server" Text="Cancel" Command="DefaultCloseRule" />
</wx:NavigationBar>
<wx:SearchGridLayout ID="SearchGridLayout1" runat="server">
	<div>Route ID <wx:EditBox ID="ebRouteId" runat="server" Bind="Route.RouteId" /></div>
	<div>Description <wx:EditBox ID="ebDescription" runat="server" Bind="Route.Description" /></div>
	<div>Cycle <wx:EditBox ID="ebCycle" runat="server" Bind="Route.ReadingCycle.Code" /></div>
	<div>Next Scheduled Date <wx:EditBox ID="ebNextScheduledDate" runat="server" DataType="Date" /></div>
	<div>Last Completed <wx:EditBox ID="ebLastCompleted" runat="server" DataType="Date" /></div>
	<div><wx:Button ID="btnSearch" runat="server" Text="Search" Command="OnSearch" /></div>
	<wx:Grid ID="gridRoute" runat="server" Bind="Route" KeyColumn="gcRouteKey">
		<wx:GridColumn ID="gcRouteId" runat="server" Header="Route ID" DataField="Route.RouteId" InternalID="Route" />
		<wx:GridColumn ID="gcDescription" runat="server" Header="Description" DataField="Route.Description" />
		<wx:GridColumn ID="gcCycle" runat="server" Header="Cycle" DataField="Route.ReadingCycle.Code" />
		<wx:GridColumn ID="gcLastCompleted" runat="server" Header="Last Completed" DataField="Route.LastCompleted" />
		<wx:GridColumn ID="gcNextScheduled" runat="server" Header="Next Scheduled Date" DataField="Route.NextScheduledDateTime" />
		<wx:GridColumn ID="gcRouteKey" runat="server" Header="Route Key" DataField="Route.RouteKey" Hidden="true" />
	</wx:Grid>
</wx:SearchGridLayout>
