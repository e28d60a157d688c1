<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingTransferRouteAddress" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbClose" runat="server" Text="Close" Command="OnCloseTransferMeterPosition" />
</wx:NavigationBar>
<div><wx:Label ID="Label2" runat="server" Text="The meter position is already on another route." /></div>
<div><wx:Label ID="lblMeterExists" runat="server" /></div>
<div><wx:Label ID="lblTransfer" runat="server" Text="Transfer" /> <wx:Label ID="lblTransferMeter" runat="server" /></div>
<div><wx:Label ID="Label3" runat="server" Text="What do you want to do?" /></div>
<div><wx:Button ID="Button1" runat="server" Text="Transfer" Command="OnClickTransfer" />
	<wx:TextTemplate ID="ttTransfer" runat="server" Text="Move this meter position to the new route and continue." /></div>
<div><wx:Button ID="Button2" runat="server" Text="Skip" Command="OnClickSkip" />
	<wx:TextTemplate ID="ttSkip" runat="server" Text="Leave this meter position on its route and continue with the next one." /></div>
<div><wx:Button ID="Button3" runat="server" Text="Stop" Command="OnClickStop" />
	<wx:TextTemplate ID="ttStop" runat="server" Text="Leave this meter position on its route and add no more meter positions." /></div>
