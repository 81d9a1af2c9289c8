<%@ Page Language="C#" Inherits="ECSyncBS.UI.User.UserBalanceMoney" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>会员余额</h3>
    <p>会员：<asp:TextBox ID="userName" runat="server" /> 来源：<asp:DropDownList ID="Comment" runat="server"><asp:ListItem Value="2" Text="全部" /><asp:ListItem Value="1" Text="ERP" /><asp:ListItem Value="0" Text="商城" /></asp:DropDownList> 成功：<asp:DropDownList ID="IsSuccess" runat="server"><asp:ListItem Value="2" Text="全部" /><asp:ListItem Value="1" Text="是" /><asp:ListItem Value="0" Text="否" /></asp:DropDownList> <asp:Button ID="search" runat="server" Text="搜索" OnClick="btn_Click" /> 合计：<asp:Label ID="SumMoney" runat="server" /></p>
    <asp:Repeater ID="Repeater1" runat="server">
    <HeaderTemplate><table border="1"><tr><asp:Repeater runat="server" DataSource="<%# ((System.Data.DataTable)Repeater1.DataSource).Columns %>"><ItemTemplate><th><%# Container.DataItem %></th></ItemTemplate></asp:Repeater></tr></HeaderTemplate>
    <ItemTemplate><tr><asp:Repeater runat="server" DataSource="<%# ((System.Data.DataRowView)Container.DataItem).Row.ItemArray %>"><ItemTemplate><td><%# HttpUtility.HtmlEncode(Container.DataItem.ToString()) %></td></ItemTemplate></asp:Repeater></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
