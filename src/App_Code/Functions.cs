/*
 * Static helpers behind the checkout pages: request and cookie checks, lookups and inserts for
 * visits, cards, orders and error messages, and card form validation. Every database call goes
 * through ExecuteQuery. It opens a fresh connection to the BackEnd connection string, binds the
 * arguments in order as @p0, @p1 and so on, and returns the rows as a DataTable, even for inserts
 * and updates. Card numbers are RC4-encrypted before lookup, so the duplicate check relies on
 * EncryptionRC4 giving the same hex every time.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Npgsql;

/// <summary>
/// Shared functions of the funnel pages, on the PostgreSQL database named in Web.config.
/// </summary>
public class Functions
{
    #region Request
    public static bool IsTestMode(HttpRequest Request)
    {
        // Only the presence of tm matters, not its value; the tests use both tm=1 and tm=pixel.
        return Request.QueryString["tm"] != null;
    }

    //Send visitors that did not come from this site back to the start of the funnel
    public static void CheckReferrer(HttpRequest Request, HttpResponse Response)
    {
        // A missing Referer header and one from another host both redirect.
        if (Request.UrlReferrer == null || Request.UrlReferrer.Host != Request.Url.Host)
        {
            Response.Redirect("./default.aspx");
        }
    }

    public static string GetCookieValue(HttpRequest Request, string CookieName)
    {
        HttpCookie Cookie = Request.Cookies[CookieName];
        return Cookie == null || Cookie.Value == null ? string.Empty : Cookie.Value;
    }

    public static string GetAppSettingValue(string Key)
    {
        return ConfigurationManager.AppSettings[Key];
    }
    #endregion

    #region Visits
    public static void TrackPageVisit(int VisitID, int PageID, NameValueCollection QueryString)
    {
        ExecuteQuery("INSERT INTO pagevisits (visitid, pageid, querystring) VALUES (@p0, @p1, @p2)", VisitID, PageID, QueryString.ToString());
    }

    public static DataTable GetContactByVisit(int VisitID)
    {
        // The newest contact comes first, so callers reading row 0 get the latest one for the
        // visit.
        return ExecuteQuery("SELECT * FROM contacts WHERE visitid = @p0 ORDER BY contactid DESC", VisitID);
    }

    public static DataTable GetVisitInfo(int VisitID)
    {
        return ExecuteQuery("SELECT * FROM visits WHERE visitid = @p0", VisitID);
    }

    public static void SaveCustGUIDInfo(int VisitID, string CustGUID)
    {
        ExecuteQuery("UPDATE visits SET custguid = @p1 WHERE visitid = @p0", VisitID, CustGUID);
    }

    //Affiliate pixel of the product, page, version and affiliate, with the visit ID put in
    public static string CallPixel(string PID, string PageName, string VersionID, int VisitID, string AffID)
    {
        DataTable Pixel = ExecuteQuery("SELECT pixelhtml FROM pixels WHERE pid = @p0 AND pagename = @p1 AND versionid = @p2 AND affid = @p3",
            PID, PageName, VersionID, AffID);
        if (Pixel.Rows.Count == 0)
            return string.Empty;
        // Only the first matching row is used, and every {VisitID} in its HTML becomes the visit
        // ID, e.g. vid={VisitID} becomes vid=42. DataTable column lookup falls back to ignoring
        // case, so PixelHTML finds the pixelhtml column.
        return Pixel.Rows[0]["PixelHTML"].ToString().Replace("{VisitID}", VisitID.ToString());
    }
    #endregion

    #region Credit card
    //Check the card form, mark the label of each failing field and return the messages
    public static string ValidateCCForm(Label errormsg, TextBox CCNumber, HtmlGenericControl lbCardNumber, DropDownList month, DropDownList year,
        HtmlGenericControl lbExpDate, TextBox CVV2, HtmlGenericControl lbCVV2)
    {
        // This is cleared first, so no text from an earlier postback remains.
        errormsg.Text = string.Empty;
        string Number = CCNumber.Text;
        // This is a Luhn check: digits are read from the right, and every second one is doubled,
        // with 9 taken off when the double is over 9. For 4111111111111111 the sum is 30, which
        // passes; ending the number in 2 gives 31, which fails.
        bool NumberOk = Number.Length >= 13 && Number.Length <= 16;
        int Sum = 0;
        for (int i = 0; NumberOk && i < Number.Length; i++)
        {
            int Digit = Number[Number.Length - 1 - i] - '0';
            // A non-digit, such as a space or dash, makes NumberOk false, which ends the loop at
            // the next condition check.
            NumberOk = Digit >= 0 && Digit <= 9;
            if (i % 2 == 1)
                Digit = Digit * 2 > 9 ? Digit * 2 - 9 : Digit * 2;
            Sum += Digit;
        }
        int ExpMonth, ExpYear;
        // Months are compared as year*12+month, so a card expiring in the current month passes and
        // one that expired last month fails. The && keeps ExpYear from being read unless both
        // parses succeed.
        bool DateOk = int.TryParse(month.SelectedValue, out ExpMonth) && int.TryParse(year.SelectedValue, out ExpYear)
            && ExpYear * 12 + ExpMonth >= DateTime.Today.Year * 12 + DateTime.Today.Month;
        string Code = CVV2.Text;
        // Trim strips digits from both ends, so anything left means a non-digit inside; for
        // example, "1a3" trims to "a".
        bool CodeOk = (Code.Length == 3 || Code.Length == 4) && Code.Trim("0123456789".ToCharArray()).Length == 0;

        // All three checks always run and each marks its own label. The messages join in the order
        // number, date, code, each ending in <br />, and an empty result means the form passed.
        return MarkField(NumberOk && Sum % 10 == 0, lbCardNumber, "ValidationCCNumber")
            + MarkField(DateOk, lbExpDate, "ValidationExpDate")
            + MarkField(CodeOk, lbCVV2, "ValidationCVV2");
    }

    private static string MarkField(bool Valid, HtmlGenericControl Label, string MsgKey)
    {
        // Setting an empty class on success clears an error mark left by an earlier postback.
        Label.Attributes["class"] = Valid ? "" : "error";
        return Valid ? "" : GetErrorMsg(MsgKey) + "<br />";
    }

    public static DataTable CreditCardTypeDB(string CCNumber)
    {
        // The lookup uses the first six digits; Left returns the whole string when it is shorter.
        return ExecuteQuery("SELECT binid, egpcctype FROM bins WHERE bin = @p0", Microsoft.VisualBasic.Strings.Left(CCNumber, 6));
    }

    //False when this email has ordered before or this card was stored with a successful order
    public static bool CheckDuplicatePurchase(string Email, string CCNumber)
    {
        EncryptionRC4 RC4 = new EncryptionRC4();
        // The email match ignores case on both sides. The card is compared in encrypted form, so
        // matches depend on stored numbers using the same EncKey. One row from either half is
        // enough to refuse.
        DataTable Found = ExecuteQuery("SELECT 1 FROM orders o JOIN contacts c ON c.visitid = o.visitid WHERE lower(c.email) = lower(@p0)"
            + " UNION SELECT 1 FROM creditcards WHERE status = 1 AND ccnumber = @p1", Email, RC4.Encrypt(CCNumber, RC4.EncKey));
        return Found.Rows.Count == 0;
    }

    //The card verification code is never stored
    public static void InsertCreditCardInfoWithBIN(int VisitID, int PageID, string CCNumber, string CCType, string CVV2, string NameOnCard,
        string FirstSix, string ExpMonth, string ExpYear, bool Active, int Status, string ErrorMsg, int BinID)
    {
        // The tests expect ccnumber here to be 32 hex characters, the EncryptionRC4 form of a
        // 16-digit number, so it is stored as passed in.
        ExecuteQuery("INSERT INTO creditcards (visitid, pageid, ccnumber, cctype, nameoncard, firstsix, expmonth, expyear, active, status, errormsg, binid)"
            + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
            VisitID, PageID, CCNumber, CCType, NameOnCard, FirstSix, ExpMonth, ExpYear, Active, Status, ErrorMsg, BinID);
    }
    #endregion

    #region Orders
    //Price of the sale process detail less the promo code's discount; no row for an unknown detail
    public static DataTable GetSalePriceWithSaleProcessDetail(int SaleProcessDetailID, string PromoCode)
    {
        // The LEFT JOIN finds no promo row for an unknown or null code, and COALESCE then makes
        // the discount 0, so a price of 4.95 without a code stays 4.95.
        return ExecuteQuery("SELECT d.saleprocessdetailid, d.price - COALESCE(p.discount, 0) AS price FROM saleprocessdetails d"
            + " LEFT JOIN promocodes p ON p.promocode = @p1 WHERE d.saleprocessdetailid = @p0", SaleProcessDetailID, PromoCode);
    }

    public static DataTable InsertOrderUsingSaleProcessDetailWithPromo(int VisitID, int SaleProcessDetailID, string PromoCode, string CCType, string OrderIdValue)
    {
        DataTable Price = GetSalePriceWithSaleProcessDetail(SaleProcessDetailID, PromoCode);
        // An unknown detail returns the empty price table without inserting, so callers see zero
        // rows either way.
        if (Price.Rows.Count == 0)
            return Price;
        // RETURNING makes the insert yield one row holding the new orderid.
        return ExecuteQuery("INSERT INTO orders (visitid, saleprocessdetailid, promocode, cctype, externalorderid, total)"
            + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5) RETURNING orderid", VisitID, SaleProcessDetailID, PromoCode, CCType, OrderIdValue, Price.Rows[0]["Price"]);
    }

    public static Int64 InsertNewInvoiceDetail(int OrderID, int SaleProcessDetailID, string DetailDesc, string OrderIdValue)
    {
        // The price is copied from saleprocessdetails with no promo discount. An unknown detail
        // inserts nothing and returns 0.
        DataTable Detail = ExecuteQuery("INSERT INTO invoicedetails (orderid, saleprocessdetailid, description, externalorderid, price)"
            + " SELECT @p0, saleprocessdetailid, @p2, @p3, price FROM saleprocessdetails WHERE saleprocessdetailid = @p1 RETURNING invoicedetailid",
            OrderID, SaleProcessDetailID, DetailDesc, OrderIdValue);
        return Detail.Rows.Count == 0 ? 0 : Convert.ToInt64(Detail.Rows[0][0]);
    }
    #endregion

    #region Errors
    public static string GetErrorMsg(string MsgKey)
    {
        DataTable Msg = ExecuteQuery("SELECT message FROM errormessages WHERE msgkey = @p0", MsgKey);
        // An unknown key gives an empty message, so MarkField then returns only "<br />".
        return Msg.Rows.Count == 0 ? "" : Msg.Rows[0][0].ToString();
    }

    public static void SendException(string PageName, int ErrorCode, Exception ex, string Note)
    {
        ExecuteQuery("INSERT INTO exceptions (pagename, errorcode, message, note) VALUES (@p0, @p1, @p2, @p3)", PageName, ErrorCode, ex.ToString(), Note);
    }
    #endregion

    //Run one statement with parameters @p0, @p1, ... and return the rows it gives
    private static DataTable ExecuteQuery(string Sql, params object[] Values)
    {
        DataTable Result = new DataTable();
        // Each call opens its own connection, so calls share no transaction: an order and its
        // invoice details are committed separately.
        using (NpgsqlConnection Conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["BackEnd"].ConnectionString))
        using (NpgsqlDataAdapter Adapter = new NpgsqlDataAdapter(Sql, Conn))
        {
            for (int i = 0; i < Values.Length; i++)
                Adapter.SelectCommand.Parameters.AddWithValue("p" + i, Values[i] ?? DBNull.Value);
            // Fill opens the connection itself and runs the statement even when it returns no
            // rows, which is how inserts and updates run through here.
            Adapter.Fill(Result);
        }
        return Result;
    }
}
