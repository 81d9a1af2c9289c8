<%@ Control Language="C#" Inherits="ECSyncBS.UI.Common.pager" %>
<div class="pager"><%=GetPagerHtml() %>
<asp:TextBox ID="numtext" runat="server" Width="40" /><asp:Button ID="goo" runat="server" Text="跳转" OnClick="goo_Click" />
<asp:HiddenField ID="hidpagecount" runat="server" /><asp:HiddenField ID="hidParams" runat="server" /><asp:HiddenField ID="hidBaseURL" runat="server" /></div>
