<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingTransferMeterPositions" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbOK" runat="server" Text="OK" Command="DefaultOKRule" />
	<wx:Button ID="nbCancel" runat="server" Text="Cancel" Command="DefaultCloseRule" />
</wx:NavigationBar>
<div>Transfer to Route ID <wx:EditBox ID="ebRouteId" runat="server" Required="true" />
	<wx:Button ID="btnRouteIdSearch" runat="server" Text="..." Command="OnSelectRouteIdPopup" /></div>
