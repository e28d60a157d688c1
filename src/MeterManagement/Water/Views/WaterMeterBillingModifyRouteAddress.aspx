<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingModifyRouteAddress" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbSave" runat="server" Text="Save" Command="DefaultSaveRule" />
	<wx:Button ID="nbCancel" runat="server" Text="Cancel" Command="DefaultCloseRule" />
</wx:NavigationBar>
<div>Sequence Number <wx:EditBox ID="ebSequenceNumber" runat="server" Bind="RouteAddresses.SequenceNumber" DataType="Integer" Required="true" /></div>
<div>Field Code <wx:EditBox ID="ebFieldCode" runat="server" Bind="RouteAddresses.FieldCode.Code" /></div>
<div><wx:CheckBox ID="chkManualReviewFlag" runat="server" Text="Manual Review" Bind="RouteAddresses.ManualReviewFlag" /></div>
<div><wx:Label ID="lblComments" runat="server" Text="Comments" /> <wx:TextTemplate ID="ttCommentsLink" runat="server" Text="Add/View Comments" /></div>
<wx:UserControlContainer ID="uccComments" runat="server">
	<wx:EditBox ID="ebComments" runat="server" Bind="RouteAddresses.Comments" />
</wx:UserControlContainer>
