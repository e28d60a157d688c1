<%@ Page Language="C#" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbOK" runat="server" Text="OK" Command="OnUpdateCycleScheduleDate" />
</wx:NavigationBar>
<div>Next Scheduled Date <wx:EditBox ID="ebNextScheduledDate" runat="server" Bind="Route.NextScheduledDateTime" DataType="Date" Required="true" /></div>
