<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingMain" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbSave" runat="server" Text="Save" Command="DefaultSaveRule" />
</wx:NavigationBar>
<wx:Splitter ID="spWaterMeterRoute" runat="server">
	<wx:GroupBox ID="gbCycle" runat="server" Title="Reading Cycles">
		<wx:Tree ID="trCycle" runat="server" RootText="Reading Cycles" OnNodeClick="OnClickNode" OnExpand="AddChildNodes">
			<wx:MenuCommand ID="menuCommand1" runat="server" Text="Create a Reading Cycle" Handler="OnSelectCreateCycle" ViewAccessId="33301" />
		</wx:Tree>
	</wx:GroupBox>
	<wx:GroupBox ID="gbRoute" runat="server" Title="Routes">
		<wx:UserControlContainer ID="uccRoute" runat="server" />
	</wx:GroupBox>
</wx:Splitter>
