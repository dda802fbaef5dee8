<%@ Application Codebehind="Global.asax.cs" Inherits="wxWebAPI.WebApiApplication" Language="C#" %>
