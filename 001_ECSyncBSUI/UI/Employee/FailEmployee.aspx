<%@ Page Language="C#" Inherits="ECSyncBS.UI.Employee.FailEmployee" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>未同步职员</h3>
    <p>编号：<asp:TextBox ID="kpno" runat="server" /> 名称：<asp:TextBox ID="keyname" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /></p>
    <table border="1"><tr><th>编号</th><th>名称</th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><%# Eval("EUserCode") %></td><td><%# Eval("EFullName") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
