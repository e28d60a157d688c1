<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.ModifySeqNumbers" %>
<wx:NavigationBar ID="NavigationBar1" runat="server">
	<wx:Button ID="btnSave" runat="server" Text="Save" Enabled="false" />
	<wx:Button ID="btnSpacer" runat="server" Text="" Enabled="false" />
	<wx:Button ID="btnClose" runat="server" Text="Close" Command="DefaultCloseRule" />
</wx:NavigationBar>
<wx:GroupArea ID="grpIndex" runat="server" Title="Set Sequence Numbers Equal to Index Numbers">
	<wx:GroupArea ID="grpImageIndex" runat="server" />
	<div>From Index <wx:EditBox ID="ebFromIndexNumIndex" runat="server" DataType="Integer" />
		To Index <wx:EditBox ID="ebToIndexNumIndex" runat="server" DataType="Integer" />
		<wx:Button ID="btnIndexAll" runat="server" Text="All" Command="OnClickIndexAll" /></div>
	<div><wx:TextTemplate ID="ttIndexLink" runat="server" Text="Index" Command="OnIndexClick" /></div>
</wx:GroupArea>
<wx:GroupArea ID="grpIncrement" runat="server" Title="Increment Sequence Numbers">
	<wx:GroupArea ID="grpImageIncrement" runat="server" />
	<div>From Index <wx:EditBox ID="ebFromIndexNumIncrement" runat="server" DataType="Integer" />
		To Index <wx:EditBox ID="ebToIndexNumIncrement" runat="server" DataType="Integer" />
		<wx:Button ID="btnIncrementAll" runat="server" Text="All" Command="OnClickIndexAll" /></div>
	<div>Increment By <wx:EditBox ID="ebIncrementSeqBy" runat="server" DataType="Integer" /></div>
	<div><wx:TextTemplate ID="ttIncrement" runat="server" Text="Increment" Command="OnIncrementClick" /></div>
</wx:GroupArea>
<wx:GroupArea ID="grpResequence" runat="server" Title="Resequence">
	<wx:GroupArea ID="grpImageResequence" runat="server" />
	<div>From Index <wx:EditBox ID="ebFromIndexNumResequence" runat="server" DataType="Integer" />
		To Index <wx:EditBox ID="ebToIndexNumResequence" runat="server" DataType="Integer" />
		<wx:Button ID="btnResequenceAll" runat="server" Text="All" Command="OnClickIndexAll" /></div>
	<div>Start Sequence At <wx:EditBox ID="ebStartSeqAt" runat="server" DataType="Integer" />
		Interval <wx:EditBox ID="ebIncrementReSeqBy" runat="server" DataType="Integer" /></div>
	<div><wx:TextTemplate ID="ttResequence" runat="server" Text="Resequence" Command="OnResequenceClick" /></div>
</wx:GroupArea>
