<%@ WebHandler Language="C#" Class="ECSyncBS.UI.Product.productclass" %>
