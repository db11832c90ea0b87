<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_BL_StartFitEmail" %>
<!DOCTYPE html>
<html>
<head>
    <title>Start Email Service</title>
    <script type="text/javascript">
        // Fits the frame that holds the page to its content
        function height() {
            if (window.frameElement) {
                window.frameElement.style.height = document.body.scrollHeight + 'px';
            }
        }

        function SignOff() {
            top.location.href = '/stubs/SignIn.aspx';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        Computer Name: <asp:TextBox ID="txtCmpName" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtCmpName" ErrorMessage="*" /><br />
        Windows User: <asp:TextBox ID="txtUser" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtUser" ErrorMessage="*" /><br />
        Password: <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="txtPassword" ErrorMessage="*" /><br />
        <asp:Button ID="btnStart" runat="server" Text="Start" OnClick="btnStart_Click" />
        <asp:Button ID="btnStop" runat="server" Text="Stop" OnClick="btnStop_Click" />
    </form>
</body>
</html>
