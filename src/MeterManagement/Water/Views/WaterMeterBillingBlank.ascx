<%@ Control Language="C#" %>
<div></div>
