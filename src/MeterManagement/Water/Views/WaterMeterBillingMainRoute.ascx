<%@ Control Language="C#" %>
<wx:Grid ID="grWaterMeterRoutes" runat="server" Bind="RouteCollection" KeyColumn="gcRouteKey" OnRowsDeleted="OnRouteRowDeleted">
	<wx:GridColumn ID="gcRouteKey" runat="server" Header="Route Key" DataField="RouteKey" Hidden="true" />
	<wx:GridColumn ID="gcRouteId" runat="server" Header="Route ID" DataField="RouteId" OnClick="OnClickRouteIdColumn" />
	<wx:GridColumn ID="gcDescription" runat="server" Header="Description" DataField="Description" />
	<wx:GridColumn ID="gcCycle" runat="server" Header="Cycle" DataField="ReadingCycle.Code" />
	<wx:GridColumn ID="gcNextScheduled" runat="server" Header="Next Scheduled Date" DataField="NextScheduledDateTime" />
	<wx:GridColumn ID="gcLastCompleted" runat="server" Header="Last Completed" DataField="LastCompleted" />
</wx:Grid>
