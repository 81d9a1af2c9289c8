<%@ Page Language="C#" Inherits="ECSyncBS.UI.User.StypePage" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>分支机构</h3>
    <p>编号：<asp:TextBox ID="stypeCode" runat="server" /> 名称：<asp:TextBox ID="stypeName" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /></p>
    <asp:Repeater ID="Repeater1" runat="server">
    <HeaderTemplate><table border="1"><tr><asp:Repeater runat="server" DataSource="<%# ((System.Data.DataTable)Repeater1.DataSource).Columns %>"><ItemTemplate><th><%# Container.DataItem %></th></ItemTemplate></asp:Repeater></tr></HeaderTemplate>
    <ItemTemplate><tr><asp:Repeater runat="server" DataSource="<%# ((System.Data.DataRowView)Container.DataItem).Row.ItemArray %>"><ItemTemplate><td><%# HttpUtility.HtmlEncode(Container.DataItem.ToString()) %></td></ItemTemplate></asp:Repeater></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
