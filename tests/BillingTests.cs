/*
 * Drives BillingInfo.aspx over HTTP against a running server and checks both the returned HTML and
 * the rows left in PostgreSQL. Each test builds its own visit and contact through Db, opens the
 * page with an encrypted vid, then posts the form back with the hidden fields scraped from the
 * last response. Html holds the latest response body, and the shared HttpClient keeps cookies, so
 * one instance is one browser session; tests create another BillingTests when they need a fresh
 * one. Redirects are not followed, so a test reads the Location header itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Npgsql;
using Xunit;

// End-to-end tests of BillingInfo.aspx as served by ./run.sh on 127.0.0.1:8080.
public class BillingTests
{
    const string Page = "http://127.0.0.1:8080/BillingInfo.aspx";
    readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
    string Html = "";

    /// <summary>
    /// This runs one statement on its own connection and returns the first column of the first row,
    /// or null when there is none. count(*) comes back as a long, hence the 1L and 0L expectations.
    /// </summary>
    static object Db(string sql, params object[] values)
    {
        using var conn = new NpgsqlConnection("Host=127.0.0.1;Database=backend;Username=backend;Password=backend");
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i]);
        return cmd.ExecuteScalar();
    }

    // A visit with its contact, as the earlier funnel pages leave them
    static int NewVisit(string email)
    {
        int visit = (int)Db("INSERT INTO visits (pid, versionid, affid, ipaddress) VALUES ('RK1', '1', '100', '127.0.0.1') RETURNING visitid");
        Db("INSERT INTO contacts (visitid, fname, lname, email, phone, billingaddress1, city, county, zip)"
            + " VALUES (@p0, 'Jane', 'Doe', @p1, '5550100', '1 Main St', 'Springfield', 'Greene', '12345')", visit, email);
        return visit;
    }

    /// <summary>
    /// A fresh GUID address each time means no earlier order makes the duplicate check refuse the
    /// visit.
    /// </summary>
    static string NewEmail() => Guid.NewGuid() + "@example.com";

    /// <summary>
    /// The visit ID is encrypted as the page expects and URL-encoded, since Base64 can contain +, /
    /// and =.
    /// </summary>
    static string Vid(int visit) => HttpUtility.UrlEncode(new Encryption64().Encrypt(visit.ToString(), "YOUR_ENCRYPTION_KEY"));

    HttpResponseMessage Send(HttpRequestMessage request)
    {
        var response = Http.Send(request);
        // Reading Result blocks until the body has arrived, so Html always holds the latest page
        // before the next step.
        Html = response.Content.ReadAsStringAsync().Result;
        return response;
    }

    HttpResponseMessage Open(string query, string referrer = null, object cookieVisit = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Page + query);
        if (referrer != null) request.Headers.Referrer = new Uri(referrer);
        if (cookieVisit != null) request.Headers.Add("Cookie", "rplp_c_v_ID=" + cookieVisit);
        return Send(request);
    }

    // Posts the form back with the page's hidden fields and the card given
    HttpResponseMessage Submit(string query, string number, int month, int year, string cvv2)
    {
        var fields = new Dictionary<string, string>();
        // This picks up every hidden input whose attributes come in the order name, id, value,
        // such as the view state and hVisitID. Values are HTML-decoded because the page encodes
        // them.
        foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            fields[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
        // These fields are set after the scrape, so they win over any hidden field of the same
        // name. Posting btnSubmit is what makes the page run the button's click.
        fields["saleprocessdetailid"] = "1";
        fields["NameOnCard"] = "Jane Doe";
        fields["CCNumber"] = number;
        fields["month"] = month.ToString();
        fields["year"] = year.ToString();
        fields["CVV2"] = cvv2;
        fields["btnSubmit"] = "Complete my order";
        return Send(new HttpRequestMessage(HttpMethod.Post, Page + query) { Content = new FormUrlEncodedContent(fields) });
    }

    /// <summary>
    /// This gives the inner text of the errormsg span, or an empty string when no span matches.
    /// </summary>
    string ErrorMsg() => Regex.Match(Html, "<span id=\"errormsg\"[^>]*>(.*?)</span>").Groups[1].Value;

    /// <summary>
    /// Expected messages are read from the same errormessages table the page uses, so no wording is
    /// hard-coded.
    /// </summary>
    static string Message(string key) => (string)Db("SELECT message FROM errormessages WHERE msgkey = @p0", key);

    [Fact]
    public void OpenWithEncryptedVidFillsNameShowsPixelAndRecordsTheVisit()
    {
        int visit = NewVisit(NewEmail());
        Assert.Equal(HttpStatusCode.OK, Open("?vid=" + Vid(visit) + "&tm=pixel").StatusCode);
        Assert.Contains("value=\"Jane Doe\"", Html);
        Assert.Contains("Almost done, Jane!", Html);
        Assert.Contains("https://affiliate.example/pixel?vid=" + visit + "\"", Html);
        Assert.Equal(1L, Db("SELECT count(*) FROM pagevisits WHERE visitid = @p0 AND pageid = 197", visit));
    }

    [Fact]
    public void SubmitGoodCardInTestModeStoresOrderCardAndTrialThenGoesToUpsale()
    {
        int visit = NewVisit(NewEmail());
        string query = "?vid=" + Vid(visit) + "&tm=1";
        Open(query);
        // This is a Luhn-valid number expiring in December next year.
        var response = Submit(query, "4111111111111111", 12, DateTime.Today.Year + 1, "123");

        // Found (302) is the redirect to the upsale page.
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        int order = (int)Db("SELECT orderid FROM orders WHERE visitid = @p0", visit);
        var enc = new Encryption64();
        // DES with a fixed key and IV always gives the same text, so the test can rebuild the
        // exact URL, including the encrypted empty external order ID.
        Assert.Equal("/upsale.aspx?fpid=197&vid=" + Vid(visit) + "&spid=1&oid=" + HttpUtility.UrlEncode(enc.Encrypt(order.ToString(), "YOUR_ENCRYPTION_KEY"))
            + "&eoid=" + HttpUtility.UrlEncode(enc.Encrypt("", "YOUR_ENCRYPTION_KEY")) + "&tm=1", response.Headers.Location.OriginalString);
        // The stored number must be 32 hex characters, and the row must have no cvv2 column:
        // to_jsonb gives null for a key that is absent.
        Assert.Equal("411111 VC 1", Db("SELECT firstsix || ' ' || cctype || ' ' || status FROM creditcards WHERE visitid = @p0 AND ccnumber ~ '^[0-9A-F]{32}$'"
            + " AND to_jsonb(creditcards) ->> 'cvv2' IS NULL", visit));
        Assert.Equal("with free TropiCleanse trial", Db("SELECT description FROM invoicedetails WHERE orderid = @p0 AND saleprocessdetailid = 2", order));
    }

    [Fact]
    public void TheVisitComesFromTheCookieElseTheVisitorGoesBackToDefault()
    {
        // A session keeps its visit, so each case starts a session of its own
        Assert.EndsWith("/default.aspx", new BillingTests().Open("?tm=1").Headers.Location.OriginalString);

        int visit = NewVisit(NewEmail());
        Assert.Equal(HttpStatusCode.OK, Open("?tm=1", cookieVisit: visit).StatusCode);
        // The visit ID taken from the cookie is echoed in the hidden hVisitID field.
        Assert.Contains("name=\"hVisitID\" value=\"" + visit + "\"", Html);
        // A cookie that is not a number redirects just as no visit does.
        Assert.EndsWith("/default.aspx", new BillingTests().Open("?tm=1", cookieVisit: "abc").Headers.Location.OriginalString);

        // Outside test mode a visitor must come from this site
        Assert.EndsWith("/default.aspx", new BillingTests().Open("", cookieVisit: visit).Headers.Location.OriginalString);
    }

    [Fact]
    public void ABadCardFormShowsEachMessageMarksEachFieldAndOrdersNothing()
    {
        int visit = NewVisit(NewEmail());
        string query = "?vid=" + Vid(visit) + "&tm=1";
        Open(query);
        DateTime lastMonth = DateTime.Today.AddMonths(-1);
        // All three fields fail: the Luhn sum is 31, the expiry is last month, and the code has
        // only two digits.
        Assert.Equal(HttpStatusCode.OK, Submit(query, "4111111111111112", lastMonth.Month, lastMonth.Year, "12").StatusCode);

        Assert.Equal(Message("ValidationCCNumber") + "<br />" + Message("ValidationExpDate") + "<br />" + Message("ValidationCVV2") + "<br />", ErrorMsg());
        foreach (string label in new[] { "lbCardNumber", "lbExpDate", "lbCVV2" })
            Assert.Contains("<label id=\"" + label + "\" class=\"error\">", Html);
        Assert.Equal(0L, Db("SELECT count(*) FROM orders WHERE visitid = @p0", visit));
    }

    [Fact]
    public void APostbackForAVisitNoLongerInTheDatabaseShowsTheTimeOut()
    {
        int visit = NewVisit(NewEmail());
        string query = "?vid=" + Vid(visit) + "&tm=1";
        Open(query);
        // The visit is deleted between the load and the postback, so the postback finds no visit
        // row.
        Db("DELETE FROM visits WHERE visitid = @p0", visit);
        Submit(query, "4111111111111111", 12, DateTime.Today.Year + 1, "123");
        Assert.Equal(Message("ValidationSessionTimeOut"), ErrorMsg());
    }

    [Fact]
    public void LiveModeRefusesADuplicateAndCountsDeclinedTries()
    {
        string email = NewEmail();
        Db("INSERT INTO orders (visitid, saleprocessdetailid, total) VALUES (@p0, 1, 4.95)", NewVisit(email));
        // The uppercase address is still found by the case-insensitive email match, so this visit
        // counts as a repeat buyer.
        int visit = NewVisit(email.ToUpper());
        string query = "?vid=" + Vid(visit);
        // Passing the page itself as the referrer satisfies CheckReferrer, which applies outside
        // test mode.
        Open(query, Page);
        Submit(query, "5555555555554444", 12, DateTime.Today.Year + 1, "123");
        Assert.Equal(Message("ValidationDuplicate"), ErrorMsg());

        var buyer = new BillingTests();
        visit = NewVisit(NewEmail());
        query = "?vid=" + Vid(visit);
        buyer.Open(query, Page);
        // The stub declines every order. The first two declines ask the buyer to try again; later
        // ones say no tries are left.
        foreach (string key in new[] { "ValidationTryAgain", "ValidationTryAgain", "ValidationNoTries", "ValidationNoTries" })
        {
            buyer.Submit(query, "5555555555554444", 12, DateTime.Today.Year + 1, "123");
            Assert.Equal(Message(key), buyer.ErrorMsg());
        }
        // Every declined try, including those after the tries ran out, is stored as a card row
        // with status 0 and an error message.
        Assert.Equal(4L, Db("SELECT count(*) FROM creditcards WHERE visitid = @p0 AND status = 0 AND errormsg <> ''", visit));
        Assert.Equal(0L, Db("SELECT count(*) FROM orders WHERE visitid = @p0", visit));
    }
}
