<%@ Page Language="C#" %>
<%-- Stand-in for the sign-in of the larger program, which isn't here: it puts the user id asked for into Session["userid"] and goes on to the page. --%>
<%
    if (!string.IsNullOrEmpty(Request.Form["userid"]))
    {
        Session["userid"] = Request.Form["userid"];
        Response.Redirect("~/Admin/BL/StartFitEmail.aspx");
    }
%>
<html>
<body>
    <form method="post">User id: <input name="userid" /> <input type="submit" value="Sign in" /></form>
</body>
</html>
