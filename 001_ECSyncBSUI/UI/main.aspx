<%@ Page Language="C#" Inherits="ECSyncBS.UI.main" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <p>欢迎使用全程通，请从左边菜单选择功能。</p>
</asp:Content>
