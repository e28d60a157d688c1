<%@ Control Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingRouteGrid" %>
<wx:GroupBox ID="gaRouteAddresses" runat="server" Title="Meter Positions">
	<div>
		<wx:TextTemplate ID="ttAddMeterPositions" runat="server" Text="Add meter positions" Command="OnAddMeterPosition" />
		<wx:TextTemplate ID="ttMoveMeterPositions" runat="server" Text="Move selected meter positions" Command="OnClickReIndex" />
		<wx:TextTemplate ID="ttModifySequenceNumbers" runat="server" Text="Modify sequence numbers" Command="OnClickModifySeqNum" />
		<wx:TextTemplate ID="ttTransferSelected" runat="server" Text="Transfer selected meter positions" Command="OnClickTrasferMeterPositions" />
	</div>
	<wx:Grid ID="gridMeterPositions" runat="server" KeyColumn="colRouteAddressesKey" OnRowsDeleted="OnDeleteMeterPosition" OnRearrange="GridRearrangeClosed">
		<wx:GridColumn ID="colRouteAddressesKey" runat="server" Header="Route Address Key" Hidden="true" />
		<wx:GridColumn ID="colIndexNum" runat="server" Header="Index" OnClick="OnChangeMeterPosition" />
		<wx:GridColumn ID="colSeqNumber" runat="server" Header="Sequence" />
		<wx:GridColumn ID="colAddressKey" runat="server" Header="Address Key" Hidden="true" />
		<wx:GridColumn ID="colAddress" runat="server" Header="Address" />
		<wx:GridColumn ID="colPosition" runat="server" Header="Position" />
		<wx:GridColumn ID="colFieldCode" runat="server" Header="Field Code" />
		<wx:GridColumn ID="colMeter" runat="server" Header="Meter" />
		<wx:GridColumn ID="colLowRegister" runat="server" Header="Low Register" />
		<wx:GridColumn ID="colHighRegister" runat="server" Header="High Register" />
		<wx:GridColumn ID="colComments" runat="server" Header="Comments" />
		<wx:GridColumn ID="colWaterMeterKey" runat="server" Header="Water Meter Key" Hidden="true" />
		<wx:GridColumn ID="colLowRegisterKey" runat="server" Header="Low Register Key" Hidden="true" />
		<wx:GridColumn ID="colHighRegisterKey" runat="server" Header="High Register Key" Hidden="true" />
	</wx:Grid>
</wx:GroupBox>
