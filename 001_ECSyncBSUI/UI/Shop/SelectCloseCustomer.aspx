<%@ Page Language="C#" Inherits="ECSyncBS.UI.Shop.SelectCloseCustomer" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>已提供给商城的客户</h3>
    <p>客户编号：<asp:TextBox ID="kpno" runat="server" /> 客户名称：<asp:TextBox ID="keyname" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /> <asp:Button ID="btn_Delete" runat="server" Text="删除选中客户" OnClick="btn_Delete_Click" /></p>
    <table border="1"><tr><th><input type="checkbox" onclick="$('input[name=selectid]').prop('checked', this.checked)" /></th><th>客户编号</th><th>客户名称</th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><input type="checkbox" name="selectid" value="<%# Eval("UserID") %>" /></td><td><%# Eval("UserCode") %></td><td><%# Eval("UserName") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
