/*
 * Runs the billing step of a checkout flow: the first load works out which visit is in progress,
 * and a submit validates the card, places the order and moves on to the upsale page. On first load
 * the visit ID is taken from session, then from an encrypted "vid" query value, then from a
 * cookie, and the page redirects home when none of them yields one. The ID is kept in ViewState
 * because Page_Load does nothing on postback, so btnSubmit_Click reads it from there. A submit
 * runs a chain of checks that all write into one error string and stop at the first failure.
 * Outside test mode it creates the order through the remote order service, then records the card
 * and a local order, and either redirects or shows the error.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using Microsoft.VisualBasic;
using api.orderpro.com.services._2011._04.types;


/// <summary>
/// Holds session state (IRequiresSessionState) because the visit ID, the referring-page flag and
/// the visit lookup all go through Session.
/// </summary>
public class BillingInfo : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Hidden fields carry visit, session and page identifiers into the rendered form; only
    /// saleprocessdetailid and hPromoCode are read back when the form is submitted.
    /// </summary>
    protected HiddenField hVisitID;
    protected HiddenField hSessionID;
    protected HiddenField hPageID;
    protected HiddenField hCCType;
    protected HiddenField hNameOnCard;
    protected HiddenField hCCNumber;
    protected HiddenField hCVV2;
    protected HiddenField hExpMonth;
    protected HiddenField hExpYear;
    protected HiddenField bNewBillingAddress;
    /// <summary>
    /// Parsed with int.Parse on submit, so an empty or non-numeric value throws and is reported as
    /// the general error by the catch block.
    /// </summary>
    protected HiddenField saleprocessdetailid;
    protected HiddenField OptionalSaleProcessDetail;
    protected HiddenField hPromoCode;
    protected HiddenField hPromoDiscount;
    protected Label errormsg;
    protected HtmlGenericControl lbNameOnCard;
    protected TextBox NameOnCard;
    protected HtmlGenericControl dvHolderName;
    protected HtmlGenericControl lbCardNumber;
    protected TextBox CCNumber;
    protected HtmlGenericControl lbExpDate;
    protected DropDownList month;
    protected DropDownList year;
    protected HtmlGenericControl lbCVV2;
    protected TextBox CVV2;
    protected Button btnSubmit;
    protected HtmlForm frmBilling;
    protected Literal ltrPixel;

    /// <summary>
    /// Page identifier used for visit tracking, as the fpid of the next page and when storing card
    /// records.
    /// </summary>
    public int iPageID = 197;
    /// <summary>
    /// Filled on first load with the contact's first name followed by "!".
    /// </summary>
    public string strUName = string.Empty;
    /// <summary>
    /// Typed view of the request's profile object.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(Context.Profile));
        }
    }

    /// <summary>
    /// Gives access to the HttpApplication that serves the current request.
    /// </summary>
    protected HttpApplication ApplicationInstance
    {
        get
        {
            return this.Context.ApplicationInstance;
        }
    }

    #region Event Handlers
    /// <summary>
    /// Does all its work on the first GET only; on postback the values it stored in ViewState and
    /// Session are what btnSubmit_Click relies on.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (!Page.IsPostBack)
        {
			// The referrer check is skipped in test mode so the page can be opened directly.
			if (!Functions.IsTestMode(Request))
			{
				Functions.CheckReferrer(Request, Response);
			}
			
            // The session ID is copied into ViewState first and then into the hidden field from
            // there.
            ViewState["SessionID"] = Session.SessionID;
            hSessionID.Value = ViewState["SessionID"].ToString();
            // An existing session visit ID wins over the query string and the cookie.
            if (Session["VisitID"] != null)
            {
                ViewState["VisitID"] = Session["VisitID"];
                hVisitID.Value = Session["VisitID"].ToString();
            }
            else
            {
                // Starts from 0 as a "not found" marker; the later checks compare the ViewState
                // value as the string "0".
                Session["VisitID"] = 0;
                ViewState["VisitID"] = 0;
                hVisitID.Value = "0";

                string HexValue = "";
                string DecryptedVisitID = "";
                // A missing or empty "vid" leaves HexValue empty, so no decryption is tried.
                if (Request.QueryString["vid"] != null && Request.QueryString["vid"].Length > 0)
                {
                    HexValue = Request.QueryString["vid"];
                }

                if (HexValue.Length > 0)
                {
                    Encryption64 Enc = new Encryption64();
                    DecryptedVisitID = Enc.Decrypt(HexValue, "YOUR_ENCRYPTION_KEY");
                    int result = 0;
                    // A decrypted value is accepted only if it parses as an Int32; otherwise the
                    // ID stays 0 and the cookie is tried next.
                    if (Int32.TryParse(DecryptedVisitID, out result))
                    {
                        Session["VisitID"] = DecryptedVisitID;
                        ViewState["VisitID"] = DecryptedVisitID;
                        hVisitID.Value = DecryptedVisitID;
                    }
                }

                // Falls back to the cookie only when the query string gave no usable ID.
                if (ViewState["VisitID"].ToString() == "0")
                {
                    string CookieVID = Functions.GetCookieValue(Request, "rplp_c_v_ID");
                    int CookieResult = 0;
                    if (CookieVID != string.Empty && Int32.TryParse(CookieVID, out CookieResult))
                    {
                        Session["VisitID"] = CookieVID;
                        ViewState["VisitID"] = CookieVID;
                        hVisitID.Value = CookieVID;
                    }
                }

                // Still 0 after all three sources, so there is no visit to bill.
                if (ViewState["VisitID"].ToString() == "0")
                {                   
                    // This Redirect overload ends the response, so tracking and pixel code below
                    // does not run for a visit ID of 0.
                    Response.Redirect("./default.aspx");
                }
            }

            // Puts the page ID into the form, then logs this visit against it together with the
            // query string.
            hPageID.Value = iPageID.ToString();
            Functions.TrackPageVisit(Convert.ToInt32(ViewState["VisitID"]), iPageID, Request.QueryString);

            //Get visitor information and place information in textboxes for convenience
            DataTable Contact = Functions.GetContactByVisit(Convert.ToInt32(ViewState["VisitID"]));
			
            // Prefills the cardholder name with first and last name joined by a space, for example
            // "Ann" and "Lee" become "Ann Lee".
            if (Contact.Rows.Count > 0)
            {
                NameOnCard.Text = Contact.Rows[0]["Fname"].ToString() + " " + Contact.Rows[0]["Lname"].ToString();
				strUName = Contact.Rows[0]["Fname"].ToString() + "!";
            }

            DataTable Visit = new DataTable();
            // Skips the lookup for visit 0 and leaves an empty table, so the pixel block is not
            // entered.
            if(ViewState["VisitID"].ToString()!="0")
            {
                Visit = Functions.GetVisitInfo(Convert.ToInt32(ViewState["VisitID"]));
            }
            // The pixel is rendered only when the visit has a non-empty PID.
            if (Visit.Rows.Count > 0 && !string.IsNullOrEmpty(Visit.Rows[0]["PID"].ToString()))
            {
                // In test mode the pixel fires only when the "tm" query value is "pixel" (any
                // case); outside test mode it always fires.
                if (Functions.IsTestMode(Request))
                {
                    if (Request.QueryString["tm"].ToLower() == "pixel")
                    {
                        string PixelURL = Functions.CallPixel(Visit.Rows[0]["PID"].ToString(), "Billing", Visit.Rows[0]["VersionID"].ToString(), Convert.ToInt32(ViewState["VisitID"]), Visit.Rows[0]["AffID"].ToString());
                        ltrPixel.Text = PixelURL;
                    }
                }
                else
                {
                    string PixelURL = Functions.CallPixel(Visit.Rows[0]["PID"].ToString(), "Billing", Visit.Rows[0]["VersionID"].ToString(), Convert.ToInt32(ViewState["VisitID"]), Visit.Rows[0]["AffID"].ToString());
                    ltrPixel.Text = PixelURL;
                }
            }
        }

    }

    /// <summary>
    /// Each check below runs only while ErrorMsg is still empty, so the first failure wins and
    /// later steps are skipped. On success it redirects to the upsale page, otherwise it shows the
    /// message in errormsg.
    /// </summary>
    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        // ValidateCCForm also receives the label controls along with the inputs; an empty result
        // means the form passed.
        string ErrorMsg = Functions.ValidateCCForm(errormsg, CCNumber, lbCardNumber, month, year, lbExpDate, CVV2, lbCVV2);

        //***** Insert Credit Card data
        //Determine which credit card type was entered
        string NewPage = "upsale.aspx?fpid=" + iPageID.ToString() + "&vid=" + HttpUtility.UrlEncode(Request.QueryString["vid"]) + "&spid=" + saleprocessdetailid.Value;
        // NewPage has already been started as the upsale URL with fpid, the URL-encoded vid and
        // spid; order IDs are appended to it later. A visit that is no longer found is treated as
        // a session timeout.
        DataTable Visit = Functions.GetVisitInfo(Convert.ToInt32(ViewState["VisitID"]));
        if (Visit.Rows.Count == 0)
        {
            ErrorMsg = Functions.GetErrorMsg("ValidationSessionTimeOut");
        }

        // This fixed text is passed to the local order insert as its CCType argument; the detected
        // card type goes into EGPCCType instead.
        string CCType = "Raspberry Ketone";
        try
        {
            int BinID = 0;
            // The first six digits (BIN) are stored with every card record, whether the attempt
            // succeeded or failed.
            string firstSixdigists = Strings.Left(CCNumber.Text, 6);
            string EGPCCType = "";
            DataTable objCS = new DataTable();
            // The BIN table is queried only for input that passed validation; otherwise objCS
            // stays empty and the fallback below sets the type.
            if (ErrorMsg.Length == 0)
                objCS = Functions.CreditCardTypeDB(CCNumber.Text) ;

            if (objCS.Rows.Count > 0)
            {
                BinID = Convert.ToInt32(objCS.Rows[0]["BinID"]);
                EGPCCType = objCS.Rows[0]["EGPCCType"].ToString();
            }
            else
            {
                // Fallback when there is no BIN match: a number starting with "5" becomes "MC" and
                // any other becomes "VC", e.g. "4111..." gives "VC".
                if (Strings.Left(CCNumber.Text, 1) == "5")
                    EGPCCType = "MC";
                else
                    EGPCCType = "VC";
            }     
            //Get Visitors Contact information for later
            DataTable Contact = new DataTable();
            // Reloads the contact because its email and billing fields are needed for the
            // duplicate check and for the order request.
            if(ErrorMsg.Length == 0)
            {
                Contact = Functions.GetContactByVisit(Convert.ToInt32(ViewState["VisitID"]));

                if (Contact.Rows.Count == 0)
                {
                    ErrorMsg = Functions.GetErrorMsg("ValidationSessionTimeOut");
                }

            }
            

            //Check for Duplicate Purchase
            if (!Functions.IsTestMode(Request) && ErrorMsg.Length == 0 && !Functions.CheckDuplicatePurchase(Contact.Rows[0]["Email"].ToString(), CCNumber.Text))
            {
                // CheckDuplicatePurchase returning false for this email and card number leads to
                // the duplicate message; the check is skipped in test mode.
                ErrorMsg = Functions.GetErrorMsg("ValidationDuplicate");
            }

            if (ErrorMsg.Length == 0)
            {
                // Prices the selected sale process detail with the promo code; no rows means the
                // price could not be resolved.
                DataTable dtSProcessDetail = Functions.GetSalePriceWithSaleProcessDetail(int.Parse(saleprocessdetailid.Value), hPromoCode.Value);
                if (dtSProcessDetail.Rows.Count <= 0)
                {
                    ErrorMsg = Functions.GetErrorMsg("ValidationGenaralError");
                }

                // Stays empty in test mode because no remote order is created; the later local
                // inserts and the "eoid" value then use the empty string.
                string orderIdValue = string.Empty;
                // The remote order is created only outside test mode, so in test mode a submit
                // that passes validation goes straight to the local inserts.
                if (!Functions.IsTestMode(Request))
                {
                    //check if tries over three time
                    if (ErrorMsg.Length == 0 &&( this.ViewState["TriesOverLimit"] != null))
                    {
                        // Once the retry limit has been reached, every later submit in this page's
                        // ViewState fails here with the stored message.
                        ErrorMsg = this.ViewState["TriesOverLimit"].ToString();
                    }

                    //Get SaleProcess ID from App Settings
                    string SPID = Functions.GetAppSettingValue("NormalSPID");
                    // The sale process ID must come from the "NormalSPID" app setting; an empty
                    // setting and a value that parses to 0 both give the general error and report
                    // an exception.
                    int SaleProcessID = 0;
                    if (ErrorMsg.Length == 0)
                    {
                        if (!string.IsNullOrEmpty(SPID))
                        {
                            Int32.TryParse(SPID, out SaleProcessID);
                        }
                        else
                        {
                            ErrorMsg = Functions.GetErrorMsg("ValidationGenaralError");
                            Functions.SendException(System.IO.Path.GetFileName(System.Web.HttpContext.Current.Request.Url.AbsolutePath), 0, new Exception(), "Wrong Sale Process ID from config file!");
                        }

                        if (ErrorMsg.Length == 0 && SaleProcessID == 0)
                        {
                            ErrorMsg = Functions.GetErrorMsg("ValidationGenaralError");
                            Functions.SendException(System.IO.Path.GetFileName(System.Web.HttpContext.Current.Request.Url.AbsolutePath), 0, new Exception(), "Cannot parse Sale Process ID value");
                        }
                    }
                    

                    if (ErrorMsg.Length == 0)
                    {
                                // The same contact columns (address, phone, city, email, names,
                                // county, zip) are passed for both sets of address parameters,
                                // followed by the card details, expiry month and year, the sale
                                // process ID and 1.
                                OrderResponse orderResponse = OMS.WCFExtensions.CreateNewOrder(
                                                Convert.ToInt32(this.ViewState["VisitID"]),
                                                Visit.Rows[0]["PID"].ToString(), //ProductID - as defined by OrderPro API
                                                Visit.Rows[0]["IPAddress"].ToString(),
                                                Contact.Rows[0]["BillingAddress1"].ToString(),
                                                Contact.Rows[0]["Phone"].ToString(),
                                                Contact.Rows[0]["City"].ToString(),
                                                Contact.Rows[0]["Email"].ToString(),
                                                Contact.Rows[0]["Fname"].ToString(),
                                                Contact.Rows[0]["Lname"].ToString(),
                                                Contact.Rows[0]["County"].ToString(),
                                                Contact.Rows[0]["Zip"].ToString(),
                                                Contact.Rows[0]["BillingAddress1"].ToString(),
                                                Contact.Rows[0]["Phone"].ToString(),
                                                Contact.Rows[0]["City"].ToString(),
                                                Contact.Rows[0]["Email"].ToString(),
                                                Contact.Rows[0]["Fname"].ToString(),
                                                Contact.Rows[0]["Lname"].ToString(),
                                                Contact.Rows[0]["County"].ToString(),
                                                Contact.Rows[0]["Zip"].ToString(),
                                                CCNumber.Text,
                                                CVV2.Text,
                                                NameOnCard.Text,
                                                int.Parse(month.SelectedValue), int.Parse(year.SelectedValue),
                                                SaleProcessID,1);



                                // Any status other than Success sets an error; only Success leads
                                // on to the local order records.
                                if (orderResponse.Status != OrderRequestStatusEnum.Success)
                                {
                                    // A Failure status shows the service's error message as it is;
                                    // other statuses are compared with the configured retry
                                    // messages first.
                                    if (orderResponse.Status == OrderRequestStatusEnum.Failure)
                                    {
                                        ErrorMsg = orderResponse.ErrorMessage;
                                    }
                                    else
                                    {
                                        // The service reports that no tries remain, so the message
                                        // is stored to block later submits.
                                        if (orderResponse.ErrorMessage == Functions.GetErrorMsg("ValidationNoTries"))
                                        {
                                            this.ViewState["TriesOverLimit"] = orderResponse.ErrorMessage;
                                        }
                                        else if (orderResponse.ErrorMessage == Functions.GetErrorMsg("ValidationTryAgain"))
                                        {
                                            // Counts "try again" responses in ViewState; e.g.
                                            // counts 1 and 2 show the try-again message, and at 3
                                            // the message becomes the no-tries one and blocks
                                            // further submits.
                                            byte numOfTries = 0;
                                            if (this.ViewState["NumOfTries"] != null)
                                            {
                                                numOfTries = System.Convert.ToByte(this.ViewState["NumOfTries"]);
                                            }
                                            numOfTries++;
                                            this.ViewState["NumOfTries"] = numOfTries;
                                            if (numOfTries >= 3)
                                            {
                                                orderResponse.ErrorMessage = Functions.GetErrorMsg("ValidationNoTries");
                                                this.ViewState["TriesOverLimit"] = orderResponse.ErrorMessage;
                                            }
                                        }
                                        
                                        ErrorMsg = orderResponse.ErrorMessage;
                                    }

                                    // Guards against a non-success response with an empty message,
                                    // which would otherwise fall through as a success.
                                    if (string.IsNullOrEmpty(ErrorMsg))
                                    {
                                        ErrorMsg = Functions.GetErrorMsg("ValidationGenaralError");
                                    }
                                }
                                else
                                {

                                    // Saves the service's customer external ID against the visit
                                    // before moving on.
                                    Functions.SaveCustGUIDInfo(Convert.ToInt32(this.ViewState["VisitID"]), orderResponse.CustomerExternalId.ToString());

                                    orderIdValue = orderResponse.OrderId;

                                }
                    }
                }

                //Encrypt the CCNumber and CVV2
                if (ErrorMsg.Length == 0)
                {
                    // On success the card number and CVV2 are RC4-encrypted and stored with
                    // success flag 1 and an empty error before the local order is inserted.
                    string EncryptedCCNum = "";
                    if (Strings.Len(CCNumber.Text) > 0)
                    {
                        EncryptionRC4 RC4 = new EncryptionRC4();
                        EncryptedCCNum = RC4.Encrypt(CCNumber.Text, RC4.EncKey);
                    }

                    string EncryptedCVV2 = "";
                    if (Strings.Len(CVV2.Text) > 0)
                    {
                        EncryptionRC4 RC4 = new EncryptionRC4();
                        EncryptedCVV2 = RC4.Encrypt(CVV2.Text, RC4.EncKey);
                    }

                    //Store the credit card info based on Transaction result
                    Functions.InsertCreditCardInfoWithBIN(Convert.ToInt32(this.ViewState["VisitID"]), iPageID, EncryptedCCNum, EGPCCType, EncryptedCVV2, NameOnCard.Text, firstSixdigists, month.SelectedValue, year.SelectedValue, true, 1, "", BinID);


                    // Creates the local order from the sale process detail, promo code and
                    // external order ID; its OrderID is encrypted into the "oid" parameter.
                    DataTable Order = Functions.InsertOrderUsingSaleProcessDetailWithPromo(Convert.ToInt32(ViewState["VisitID"]), int.Parse(saleprocessdetailid.Value), hPromoCode.Value, CCType, orderIdValue);

                    if (Order.Rows.Count > 0)
                    {
                        Encryption64 Enc = new Encryption64();
                        string strOrderID = Order.Rows[0]["OrderID"].ToString();
                        NewPage = NewPage + "&oid=" + HttpUtility.UrlEncode(Enc.Encrypt(strOrderID, "YOUR_ENCRYPTION_KEY"));
                    }
                    else
                    {
                        ErrorMsg += Functions.GetErrorMsg("ValidationGenaralError");
                    }
                    //***** Order free Trapduce if need
                    string strTrapDuceID = Functions.GetAppSettingValue("OptionalSaleProcessDetail");
                    // Parsed before the "0" check, so the "OptionalSaleProcessDetail" setting must
                    // always be a number, even when the feature is off; "0" means no extra detail
                    // line is added.
                    int TrapDuceID = int.Parse(strTrapDuceID);
                    // Order.Rows[0] is safe to read here because an empty Order table has already
                    // made ErrorMsg non-empty.
                    if ((strTrapDuceID != "0") && (ErrorMsg.Length == 0))
                    {
                        string strOrderID = Order.Rows[0]["OrderID"].ToString();
                        int iOrderID = int.Parse(strOrderID);
                        string strDetailDesc = "with free TropiCleanse trial";
                        

                        // Adds the optional detail as an invoice line on the local order; a result
                        // of 0 or less shows a message in the label and reports an exception but
                        // does not change ErrorMsg.
                        Int64 iResult = Functions.InsertNewInvoiceDetail(iOrderID, TrapDuceID, strDetailDesc, orderIdValue);
                        if (iResult <= 0)
                        {
                            errormsg.Text = "An error occurred while trying to process your order. Please try again.";
                            Functions.SendException(System.IO.Path.GetFileName(System.Web.HttpContext.Current.Request.Url.AbsolutePath), 0, new Exception(), "Insert invoice detail not success!");
                        }

                    }
                    if (ErrorMsg.Length == 0)
                    {
                        Encryption64 Enc = new Encryption64();

                        // The external order ID from the service is also passed on, encrypted, as
                        // "eoid".
                        NewPage = NewPage + "&eoid=" + HttpUtility.UrlEncode(Enc.Encrypt(orderIdValue, "YOUR_ENCRYPTION_KEY"));
                    }
                    //***** End order free Trapduce if need
                    if (ErrorMsg.Length > 0)
                    {
                        //store the failed attempt
                        EncryptedCCNum = "";
                        // When the local order steps failed, a second card record is written with
                        // flag 0 and the error text, so the attempt is logged as failed.
                        if (Strings.Len(CCNumber.Text) > 0)
                        {
                            EncryptionRC4 RC4 = new EncryptionRC4();
                            EncryptedCCNum = RC4.Encrypt(CCNumber.Text, RC4.EncKey);
                        }

                        EncryptedCVV2 = "";
                        if (Strings.Len(CVV2.Text) > 0)
                        {
                            EncryptionRC4 RC4 = new EncryptionRC4();
                            EncryptedCVV2 = RC4.Encrypt(CVV2.Text, RC4.EncKey);
                        }
                        Functions.InsertCreditCardInfoWithBIN(Convert.ToInt32(this.ViewState["VisitID"]), iPageID, EncryptedCCNum, EGPCCType, EncryptedCVV2, NameOnCard.Text, firstSixdigists, month.SelectedValue, year.SelectedValue, true, 0, ErrorMsg, BinID);
                    }
                }
                else
                {
                    // Reached when validation, duplicate, pricing, configuration or order-service
                    // checks failed; the card is still stored, encrypted, as a failed attempt with
                    // the error message.
                    string EncryptedCCNum = "";
                    if (Strings.Len(CCNumber.Text) > 0)
                    {
                        EncryptionRC4 RC4 = new EncryptionRC4();
                        EncryptedCCNum = RC4.Encrypt(CCNumber.Text, RC4.EncKey);
                    }

                    string EncryptedCVV2 = "";
                    if (Strings.Len(CVV2.Text) > 0)
                    {
                        EncryptionRC4 RC4 = new EncryptionRC4();
                        EncryptedCVV2 = RC4.Encrypt(CVV2.Text, RC4.EncKey);
                    }
                    Functions.InsertCreditCardInfoWithBIN(Convert.ToInt32(this.ViewState["VisitID"]), iPageID, EncryptedCCNum, EGPCCType, EncryptedCVV2, NameOnCard.Text, firstSixdigists, month.SelectedValue, year.SelectedValue, true, 0, ErrorMsg, BinID);
                }

            }
        }
        catch (Exception ex)
        {
            // Any exception in the checks or inserts becomes the general error, and no
            // failed-attempt card record is written for it.
            ErrorMsg = Functions.GetErrorMsg("ValidationGenaralError");
            Functions.SendException(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), 0, ex, "Sub : btnSubmit_Click");
        }

        //Append Any QueryString Variables
        for (int i = 0; i <= Request.QueryString.Count - 1; i++)
        {
            // Every other query value is passed on to the next page; "vid" and "fpid" are skipped
            // because NewPage already has them, e.g. "?vid=X&fpid=5&c=1" adds only "&c=1".
            if ((Request.QueryString.GetKey(i) != "vid") && (Request.QueryString.GetKey(i) != "fpid"))
            {
                NewPage = NewPage + "&" + Request.QueryString.GetKey(i) + "=" + HttpUtility.UrlEncode(Request.QueryString.Get(i));
            }
        }

        //***** Redirect to new page
        if (ErrorMsg.Length == 0)
        {
            // Marks in session that the visitor came from this page before moving on.
            Session["RefPage"] = 1;
            // The false argument keeps the response running instead of ending it, so the rest of
            // the page lifecycle still runs after the redirect header is set.
            Response.Redirect(NewPage, false);
        }
        else
        {
            // The label is made visible through inline style only when there is an error to show.
            errormsg.Text = ErrorMsg;
            errormsg.Style["visibility"] = "visible";
        }
    }
    #endregion

}
