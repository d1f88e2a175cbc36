<%@ Application Inherits="ClothMarketApplication.MvcApplication" %>
