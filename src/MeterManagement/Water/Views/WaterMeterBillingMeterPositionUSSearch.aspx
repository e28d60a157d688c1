<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingMeterPositionSearch" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbClose" runat="server" Text="Close" Command="DefaultCloseRule" />
</wx:NavigationBar>
<wx:GroupArea ID="GroupArea1" runat="server" Title="Search Addresses">
	<wx:UserControlContainer ID="AddressSearchControl" runat="server" Applet="Welririx.Property.AddressSearchApplet" />
	<div>Area <wx:EditBox ID="ebArea" runat="server" /></div>
	<div>Subdivision <wx:EditBox ID="ebSubDivisionCode" runat="server" /></div>
	<div><wx:Label ID="Label1" runat="server" Text="Street Numbers" />
		<wx:DropDownBox ID="ddLoadStreetNo" runat="server" SelectedValue="">
			<wx:DropDownItem ID="dropDownItem1" runat="server" Text="All" Value="" />
			<wx:DropDownItem ID="dropDownItem2" runat="server" Text="Even" Value="Even" />
			<wx:DropDownItem ID="dropDownItem3" runat="server" Text="Odd" Value="Odd" />
		</wx:DropDownBox>
	</div>
	<div><wx:Button ID="btnSearch" runat="server" Text="Search" Command="OnClickSearch" /></div>
</wx:GroupArea>
<div>
	<wx:TextTemplate ID="ttSelectAll" runat="server" Text="Select All" Command="OnClickSelectAll" />
	<wx:Label ID="lblSelectAll" runat="server" Text="Select every address found." />
	<wx:TextTemplate ID="ttClearAll" runat="server" Text="Clear All" Command="OnClickClearAll" />
	<wx:Label ID="lblClearAll" runat="server" Text="Clear the selection." />
</div>
<wx:UserControlContainer ID="uccAddressSearchGrid" runat="server" />
<div>
	<wx:GridColumn ID="gcAddressKey" runat="server" Header="Address Key" Hidden="true" />
	<wx:GridColumn ID="gcAddress" runat="server" Header="Address" />
	<wx:GridColumn ID="gcPosition" runat="server" Header="Position" />
	<wx:GridColumn ID="gcArea" runat="server" Header="Area" />
	<wx:GridColumn ID="gcSubDiv" runat="server" Header="Subdivision" />
</div>
<div><wx:Button ID="btnAppendToRoute" runat="server" Text="Append to Route" Command="OnClickAppendToRoute" /></div>
