<%@ Page Language="C#" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbClose" runat="server" Text="Close" Command="OnClickClose" />
</wx:NavigationBar>
<div>Cycle Estimate <wx:Label ID="lblCycleEstimate" runat="server" /></div>
<div>Route Estimate <wx:Label ID="lblRouteEstimate" runat="server" /></div>
<div>Unit <wx:Label ID="lblUnit" runat="server" /></div>
