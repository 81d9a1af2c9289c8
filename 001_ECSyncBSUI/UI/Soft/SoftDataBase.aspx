<%@ Page Language="C#" Inherits="ECSyncBS.UI.Soft.SoftDataBase" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>数据库信息</h3>
    <p>软件版本：<%=softname %></p>
    <p>服务器：<%=serverip %></p>
    <p>用户名：<%=serveruid %></p>
    <p>密码：<input type="password" readonly="readonly" value="<%=serverpwd %>" /></p>
    <p>数据库：<%=serverdb %></p>
</asp:Content>
