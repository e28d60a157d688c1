<%@ Control Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingModifyLabels" %>
<div>
	<wx:TextTemplate ID="ttTransferMeterPositions" runat="server" Text="Transfer Meter Positions" Command="OnClickTrasferMeterPositions" />
	<wx:Label ID="lblTransfer" runat="server" Text="|" />
	<wx:TextTemplate ID="ttModifySeqNum" runat="server" Text="Modify Sequence Numbers" Command="OnClickModifySeqNum" />
</div>
