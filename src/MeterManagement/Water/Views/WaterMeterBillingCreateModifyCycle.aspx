<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterMeterBillingCreateModifyCycle" %>
<wx:NavigationBar ID="navBar" runat="server">
	<wx:Button ID="nbSave" runat="server" Text="Save" Command="DefaultSaveRule" />
</wx:NavigationBar>
<div>Code <wx:EditBox ID="ebCode" runat="server" Bind="ReadingCycle.Code" Required="true" /></div>
<div>Description <wx:EditBox ID="ebDescription" runat="server" Bind="ReadingCycle.Description" /></div>
<div>Effective Date <wx:EditBox ID="ebEffectiveDate" runat="server" Bind="ReadingCycle.EffectiveDate" DataType="Date" /></div>
<div>Expire Date <wx:EditBox ID="ebExpireDate" runat="server" Bind="ReadingCycle.ExpireDate" DataType="Date" /></div>
<div>Unit of Measure <wx:DropDownBox ID="ddUnitOfMeasure" runat="server" Bind="ReadingCycle.UnitOfMeasure" /></div>
