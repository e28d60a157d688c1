<%@ Control Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingRouteInformation" %>
<wx:GroupArea ID="gaRouteFields" runat="server" Title="Route Information">
	<div>Route ID <wx:EditBox ID="ebRouteId" runat="server" Bind="Route.RouteId" Required="true" OnChange="OnTextChanged" /></div>
	<div>Description <wx:EditBox ID="ebDescription" runat="server" Bind="Route.Description" OnChange="OnTextChanged" /></div>
	<div>Cycle <wx:EditBox ID="ebCycle" runat="server" Bind="Route.ReadingCycle.Code" Enabled="false" /></div>
	<div>Interval <wx:EditBox ID="ebInterval" runat="server" Bind="Route.Interval" DataType="Integer" OnChange="OnTextChanged" />
		<wx:DropDownBox ID="ddUnit" runat="server" Bind="Route.TimeIntervalUnit" OnChange="OnTextChanged">
			<wx:DropDownItem ID="ddUnitDays" runat="server" Text="Days" Value="D" />
			<wx:DropDownItem ID="ddUnitWeeks" runat="server" Text="Weeks" Value="W" />
			<wx:DropDownItem ID="ddUnitMonths" runat="server" Text="Months" Value="M" />
			<wx:DropDownItem ID="ddUnitYears" runat="server" Text="Years" Value="Y" />
		</wx:DropDownBox>
	</div>
	<div>Route Time <wx:EditBox ID="ebRouteTime" runat="server" Bind="Route.RouteTime" OnChange="OnTextChanged" /></div>
	<div>Next Scheduled Date <wx:EditBox ID="ebNextScheduledDate" runat="server" Bind="Route.NextScheduledDateTime" DataType="Date" OnChange="OnTextChanged" /></div>
	<div>Last Completed <wx:EditBox ID="ebLastCompleted" runat="server" Bind="Route.LastCompleted" DataType="Date" Enabled="false" /></div>
	<div><wx:CheckBox ID="cbIsOutForActivity" runat="server" Text="Out for Activity" Bind="Route.IsOutForActivity" Enabled="false" /></div>
	<div><wx:CheckBox ID="cbIsScheduled" runat="server" Text="Scheduled for Export" Bind="Route.IsScheduledForExport" Enabled="false" /></div>
	<div><wx:Label ID="label1" runat="server" Text="Average Consumption" /></div>
	<div>Cycle <wx:Label ID="cycleAverage" runat="server" /> <wx:Label ID="UOMCycleAverage" runat="server" /></div>
	<div>Route <wx:Label ID="routeAverage" runat="server" /> <wx:Label ID="routeAverageUOM" runat="server" /></div>
</wx:GroupArea>
<wx:UserControlContainer ID="uccShowHideLabels" runat="server" />
<wx:UserControlContainer ID="uccRouteGrid" runat="server" />
