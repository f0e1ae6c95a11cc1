<%@ Page Language="C#" Inherits="BillingInfo" %>
<!DOCTYPE html>
<html>
<head><title>Billing Information</title></head>
<body>
<form id="frmBilling" runat="server">
    <p>Almost done, <%= strUName %></p>
    <asp:Label ID="errormsg" runat="server" style="visibility:hidden" />
    <asp:HiddenField ID="hVisitID" runat="server" />
    <asp:HiddenField ID="hSessionID" runat="server" />
    <asp:HiddenField ID="hPageID" runat="server" />
    <asp:HiddenField ID="hCCType" runat="server" />
    <asp:HiddenField ID="hNameOnCard" runat="server" />
    <asp:HiddenField ID="hCCNumber" runat="server" />
    <asp:HiddenField ID="hCVV2" runat="server" />
    <asp:HiddenField ID="hExpMonth" runat="server" />
    <asp:HiddenField ID="hExpYear" runat="server" />
    <asp:HiddenField ID="bNewBillingAddress" runat="server" />
    <asp:HiddenField ID="saleprocessdetailid" runat="server" Value="1" />
    <asp:HiddenField ID="OptionalSaleProcessDetail" runat="server" />
    <asp:HiddenField ID="hPromoCode" runat="server" />
    <asp:HiddenField ID="hPromoDiscount" runat="server" />
    <div id="dvHolderName" runat="server">
        <label id="lbNameOnCard" runat="server">Name on card</label>
        <asp:TextBox ID="NameOnCard" runat="server" />
    </div>
    <label id="lbCardNumber" runat="server">Card number</label>
    <asp:TextBox ID="CCNumber" runat="server" MaxLength="16" />
    <label id="lbExpDate" runat="server">Expiration date</label>
    <asp:DropDownList ID="month" runat="server">
        <asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem>
        <asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem>
        <asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem>
    </asp:DropDownList>
    <asp:DropDownList ID="year" runat="server">
        <asp:ListItem>2025</asp:ListItem><asp:ListItem>2026</asp:ListItem><asp:ListItem>2027</asp:ListItem><asp:ListItem>2028</asp:ListItem>
        <asp:ListItem>2029</asp:ListItem><asp:ListItem>2030</asp:ListItem><asp:ListItem>2031</asp:ListItem><asp:ListItem>2032</asp:ListItem>
        <asp:ListItem>2033</asp:ListItem><asp:ListItem>2034</asp:ListItem><asp:ListItem>2035</asp:ListItem><asp:ListItem>2036</asp:ListItem>
    </asp:DropDownList>
    <label id="lbCVV2" runat="server">Security code</label>
    <asp:TextBox ID="CVV2" runat="server" MaxLength="4" />
    <asp:Button ID="btnSubmit" runat="server" Text="Complete my order" OnClick="btnSubmit_Click" />
    <asp:Literal ID="ltrPixel" runat="server" />
</form>
</body>
</html>
