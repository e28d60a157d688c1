<%@ Control Language="C#" %>
<div>
	<wx:Label ID="lblStNum" runat="server" Text="Street No." />
	<wx:EditBox ID="ebStNum" runat="server" />
	<wx:Label ID="lblStName" runat="server" Text="Street Name" />
	<wx:EditBox ID="ebStName" runat="server" />
</div>
