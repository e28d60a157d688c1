<%@ Control Language="C#" %>
<wx:Grid ID="gridAddr" runat="server" KeyColumn="gcAddressKeyPosition">
	<wx:GridColumn ID="gcAddressKeyPosition" runat="server" Header="Address Key and Position" Hidden="true" />
	<wx:GridColumn ID="gcAddressKey" runat="server" Header="Address Key" Hidden="true" />
	<wx:GridColumn ID="gcAddress" runat="server" Header="Address" />
	<wx:GridColumn ID="gcPosition" runat="server" Header="Position" />
	<wx:GridColumn ID="gcArea" runat="server" Header="Area" />
	<wx:GridColumn ID="gcSubDiv" runat="server" Header="Subdivision" />
</wx:Grid>
