<%@ Application Codebehind="Global.asax.cs" Inherits="LansaLix.WebApiApplication" Language="C#" %>
