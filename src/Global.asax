<%@ Application Codebehind="Global.asax.cs" Inherits="BILLING.API.WebApiApplication" Language="C#" %>
