-- Tables of the billing page and the seed it needs. Visits and contacts come from the earlier funnel pages.
CREATE TABLE visits (visitid serial PRIMARY KEY, pid varchar(20), versionid varchar(20), affid varchar(20),
    ipaddress varchar(45), custguid varchar(36), created timestamp DEFAULT now());
CREATE TABLE contacts (contactid serial PRIMARY KEY, visitid int, fname varchar(50), lname varchar(50),
    email varchar(100), phone varchar(20), billingaddress1 varchar(100), city varchar(50), county varchar(50), zip varchar(10));
CREATE TABLE pagevisits (pagevisitid serial PRIMARY KEY, visitid int, pageid int, querystring text, created timestamp DEFAULT now());
CREATE TABLE pixels (pixelid serial PRIMARY KEY, pid varchar(20), pagename varchar(50), versionid varchar(20), affid varchar(20), pixelhtml text);
CREATE TABLE errormessages (msgkey varchar(50) PRIMARY KEY, message text);
CREATE TABLE bins (binid serial PRIMARY KEY, bin char(6) UNIQUE, egpcctype varchar(10));
CREATE TABLE saleprocesses (saleprocessid serial PRIMARY KEY, name varchar(100));
CREATE TABLE saleprocessdetails (saleprocessdetailid serial PRIMARY KEY, saleprocessid int REFERENCES saleprocesses,
    description varchar(100), price numeric(10,2));
CREATE TABLE promocodes (promocode varchar(20) PRIMARY KEY, discount numeric(10,2));
CREATE TABLE creditcards (creditcardid serial PRIMARY KEY, visitid int, pageid int, ccnumber varchar(64), cctype varchar(10),
    nameoncard varchar(100), firstsix varchar(6), expmonth varchar(2), expyear varchar(4), active boolean,
    status int, errormsg text, binid int, created timestamp DEFAULT now());
CREATE TABLE orders (orderid serial PRIMARY KEY, visitid int, saleprocessdetailid int, promocode varchar(20), cctype varchar(50),
    externalorderid varchar(50), total numeric(10,2), created timestamp DEFAULT now());
CREATE TABLE invoicedetails (invoicedetailid bigserial PRIMARY KEY, orderid int REFERENCES orders, saleprocessdetailid int,
    description varchar(100), externalorderid varchar(50), price numeric(10,2));
CREATE TABLE exceptions (exceptionid serial PRIMARY KEY, pagename varchar(100), errorcode int, message text, note text,
    created timestamp DEFAULT now());

INSERT INTO errormessages VALUES
    ('ValidationCCNumber', 'Please enter a valid credit card number.'),
    ('ValidationExpDate', 'Please select an expiration date that has not passed.'),
    ('ValidationCVV2', 'Please enter the 3 or 4 digit security code (CVV2).'),
    ('ValidationSessionTimeOut', 'Your session has timed out. Please start again.'),
    ('ValidationDuplicate', 'Our records show that you have already ordered this product.'),
    ('ValidationGenaralError', 'An error occurred while trying to process your order. Please try again.'),
    ('ValidationTryAgain', 'Your card was declined. Please check your card details and try again.'),
    ('ValidationNoTries', 'Your card was declined too many times. Please contact customer service.');
INSERT INTO saleprocesses (name) VALUES ('Raspberry Ketone');
INSERT INTO saleprocessdetails (saleprocessid, description, price) VALUES
    (1, 'Raspberry Ketone 30 day supply', 4.95), (1, 'TropiCleanse free trial', 0);
INSERT INTO bins (bin, egpcctype) VALUES ('411111', 'VC'), ('555555', 'MC'), ('378282', 'AX');
INSERT INTO pixels (pid, pagename, versionid, affid, pixelhtml) VALUES
    ('RK1', 'Billing', '1', '100', '<img src="https://affiliate.example/pixel?vid={VisitID}" width="1" height="1" />');
