<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.GridReIndex" %>
<form id="Form1" runat="server">
	<div><wx:Label ID="lblMove" runat="server" Text="Move the selected meter positions" /></div>
	<div>
		<wx:RadioButton ID="rbAbove" runat="server" Text="Above" GroupName="MoveDirection" Checked="true" />
		<wx:RadioButton ID="rbBelow" runat="server" Text="Below" GroupName="MoveDirection" />
	</div>
	<div>Index Number <wx:EditBox ID="refIndexNumber" runat="server" DataType="Integer" Required="true" /></div>
	<wx:NavigationBar ID="nbreindex" runat="server">
		<wx:Button ID="nbOK" runat="server" Text="OK" Command="OnSaveIndex" />
		<wx:Button ID="nbCancel" runat="server" Text="Cancel" Command="OnCloseRearrange" />
	</wx:NavigationBar>
</form>
