<%@ Application Inherits="TeldeLix.Global" Language="C#" %>
