<%@ Page Language="C#" Inherits="ECSyncBS.logout" %>
