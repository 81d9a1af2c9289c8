<%@ Page Language="C#" Inherits="ECSyncBS.UI.Order.FailOrders" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>下载失败订单</h3>
    <p>订单编号：<asp:TextBox ID="kpno" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /></p>
    <asp:Repeater ID="Repeater1" runat="server">
    <HeaderTemplate><table border="1"><tr><asp:Repeater runat="server" DataSource="<%# ((System.Data.DataTable)Repeater1.DataSource).Columns %>"><ItemTemplate><th><%# Container.DataItem %></th></ItemTemplate></asp:Repeater></tr></HeaderTemplate>
    <ItemTemplate><tr><asp:Repeater runat="server" DataSource="<%# ((System.Data.DataRowView)Container.DataItem).Row.ItemArray %>"><ItemTemplate><td><%# HttpUtility.HtmlEncode(Container.DataItem.ToString()) %></td></ItemTemplate></asp:Repeater></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
