-- Database of the app (SQL Server, T-SQL): the tables, columns and stored procedures its SQL uses.
-- Money columns hold fen (1/100 yuan) unless noted. Batches are separated by GO.

-- WeChat mini-program payments (PayLogic.SaveWXOrder, UpdateWXOrderRefundFee; joined by order history).
CREATE TABLE lco_wxorder (
    transaction_id  NVARCHAR(64)  NOT NULL PRIMARY KEY,
    mch_id          NVARCHAR(32),
    stationid       NVARCHAR(32),
    openid          NVARCHAR(128),
    nickname        NVARCHAR(64),
    orderid         NVARCHAR(64),
    devicecode      NVARCHAR(64),
    out_trade_no    NVARCHAR(64),
    totalfee        INT,
    refundfee       INT,
    time_end        BIGINT,            -- yyyyMMddHHmmss as a number
    appname         NVARCHAR(32)
);

-- UnionPay (UMS) payments (PayLogic.SaveUMSOrder).
CREATE TABLE lco_umsorder (
    merOrderId      NVARCHAR(64)  NOT NULL PRIMARY KEY,
    mid             NVARCHAR(32),
    stationid       NVARCHAR(32),
    openid          NVARCHAR(128),
    nickname        NVARCHAR(64),
    devicecode      NVARCHAR(64),
    targetOrderId   NVARCHAR(64),
    totalfee        INT,
    time_end        BIGINT,
    paymentType     INT,               -- Common.EnumPaymentType
    companyid       NVARCHAR(16),
    tid             NVARCHAR(32)
);

-- Finished charging orders with their costs (yuan); written by ManualCloseOrder.
CREATE TABLE histroy_order_cost (
    id              INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    userid          NVARCHAR(128),
    orderid         NVARCHAR(64),
    stationid       NVARCHAR(32),
    stationname     NVARCHAR(100),
    devicecode      NVARCHAR(64),
    starttime       DATETIME,
    endtime         DATETIME,
    paymenttype     INT,
    power           DECIMAL(18,4),     -- kWh
    chargecost      DECIMAL(18,2),
    servicecost     DECIMAL(18,2),
    orderduration   DECIMAL(18,4),     -- hours
    endreasondesc   NVARCHAR(200),
    startsoc        INT,
    endsoc          INT,
    cardid          NVARCHAR(32),
    guid            NVARCHAR(64),
    chargeway       INT
);

-- Finished charging orders as the charger reported them (ManualCloseOrder; WxPayAPI.Models.HistoryOrder).
CREATE TABLE histroy_order (
    devicecode        NVARCHAR(64),
    ordertype         INT,             -- 3 = closed by hand
    orderid           NVARCHAR(64),
    userid            NVARCHAR(128),
    connecttime       DATETIME,
    commandtime       DATETIME,
    starttime         DATETIME,
    endtime           DATETIME,
    startsoc          INT,
    endsoc            INT,
    forwardpower      FLOAT,
    reversepower      FLOAT,
    stationcode       NVARCHAR(32),
    canid             INT,
    cardid            NVARCHAR(32),
    vin               NVARCHAR(32),
    chargetype        INT,
    limitpower        FLOAT,
    chargeway         INT,
    endreason         INT,
    power             FLOAT,
    chargestrategy    NVARCHAR(MAX),
    chargepower       NVARCHAR(MAX),
    dischargestrategy NVARCHAR(MAX),
    dischargepower    NVARCHAR(MAX),
    dispower          FLOAT,
    chargecost        DECIMAL(18,2),
    dischargecost     DECIMAL(18,2),
    servicecost       DECIMAL(18,2)
);

-- Stored-value cards; the first 9 characters of cardid are the company code.
CREATE TABLE cfg_card (
    cardid          NVARCHAR(32)  NOT NULL PRIMARY KEY,
    customerid      NVARCHAR(64),
    overmoney       INT,
    frozenMoney     INT,
    createtime      DATETIME,
    paymodel        INT,
    type            INT,
    password        NVARCHAR(32),
    discount        DECIMAL(9,4),
    OneMore         INT
);

CREATE TABLE lco_customer (
    customerid      NVARCHAR(64),
    customername    NVARCHAR(100),
    phone           NVARCHAR(20),
    email           NVARCHAR(100),
    idnumber        NVARCHAR(32),
    birthday        DATETIME,
    credit          INT,
    type            NVARCHAR(16),      -- company id
    deleteOrUser    INT,
    money           INT,
    frozenMoney     INT
);

-- Business cards and the phones allowed to use them (a list in one text).
CREATE TABLE cfg_card_usablephone (
    cardid          NVARCHAR(32),
    usablePhone     NVARCHAR(500)
);

-- Operators; cardInfo holds the company code.
CREATE TABLE lco_manufacturer (
    cardInfo        NVARCHAR(16),
    name            NVARCHAR(100),
    logoImageUrl    NVARCHAR(256),
    phone           NVARCHAR(32)
);

CREATE TABLE lco_users (
    CompanyID       NVARCHAR(16),
    phone           NVARCHAR(32),
    roleid          INT,
    denylogin       INT
);

-- Station ratings.
CREATE TABLE lco_faults (
    stationid       NVARCHAR(32),
    rate            INT,
    Auditing        INT,
    iscompany       INT,
    state           INT,
    isexist         INT
);

CREATE TABLE cfg_timestamp (
    stamptype       INT           NOT NULL PRIMARY KEY,
    updatetime      DATETIME
);

-- WeChat users.
CREATE TABLE lco_wxcustomer (
    openid          NVARCHAR(64)  NOT NULL PRIMARY KEY,
    nickname        NVARCHAR(64),
    phone           NVARCHAR(20),
    avatarurl       NVARCHAR(256),
    gender          INT,
    country         NVARCHAR(64),
    province        NVARCHAR(64),
    city            NVARCHAR(64),
    language        NVARCHAR(32),
    carType         NVARCHAR(100),
    plate           NVARCHAR(20),
    endurance       INT,
    productionDate  NVARCHAR(32)
);

CREATE TABLE cfg_devicegroup (
    keycode         NVARCHAR(64),
    layer           NVARCHAR(8)
);

-- Favourite stations.
-- Favourites: a station (station_id) or a gun (device_code) of a user (openid).
CREATE TABLE lco_collect (
    user_id         NVARCHAR(64),
    station_id      NVARCHAR(32),
    device_code     NVARCHAR(64)
);

CREATE TABLE lco_InvoiceAddress (
    UserID          NVARCHAR(64),
    PostAddress     NVARCHAR(200),
    PostName        NVARCHAR(64),
    PostPhone       NVARCHAR(32),
    Title           NVARCHAR(200),
    TaxNumber       NVARCHAR(32),
    Email           NVARCHAR(100),
    PostArea        NVARCHAR(200)
);

-- Invoice requests (TotalFee in yuan).
CREATE TABLE lco_Invoice (
    UserID             NVARCHAR(64),
    GoodsName          NVARCHAR(100),
    TotalFee           DECIMAL(18,2),
    APPID              NVARCHAR(32),
    Type               NVARCHAR(16),
    Title              NVARCHAR(200),
    TaxNumber          NVARCHAR(32),
    Email              NVARCHAR(100),
    AddressAndPhone    NVARCHAR(200),
    Remark             NVARCHAR(500),
    BankNameAndAccount NVARCHAR(200),
    CompanyAddress     NVARCHAR(200),
    PostAddress        NVARCHAR(200),
    PostName           NVARCHAR(64),
    PostPhone          NVARCHAR(32),
    OrderID            NVARCHAR(4000),  -- comma-joined order ids
    InvoiceType        INT,
    nickname           NVARCHAR(64),
    state              INT,
    AddTime            DATETIME,
    companyId          NVARCHAR(16),
    FetchAddress       NVARCHAR(200),
    RefuseAnswer       NVARCHAR(500)
);

-- Orders that have been invoiced.
CREATE TABLE histroy_order_invoice (
    orderid         NVARCHAR(64),
    state           INT
);

-- Card ledger (type 1 = recharge).
CREATE TABLE cardlog (
    id              INT           NOT NULL PRIMARY KEY,
    customerid      NVARCHAR(64),
    cardid          NVARCHAR(32),
    record          INT,
    recordtime      DATETIME,
    type            INT
);

CREATE TABLE ev_brand (
    brand           NVARCHAR(64),
    brandpicture    NVARCHAR(256)
);

CREATE TABLE ev_dictionary (
    itemid          INT,
    itemname        NVARCHAR(64),
    classid         INT
);

CREATE TABLE ev_typeinformation (
    brand           INT,
    version         NVARCHAR(64),
    picture         NVARCHAR(256)
);

-- APP users (loginid = the login phone); read by APP_GetUser, written by APP_UpdateUser.
CREATE TABLE app_user (
    loginid         NVARCHAR(32)  NOT NULL PRIMARY KEY,
    nickname        NVARCHAR(64),
    profile         NVARCHAR(256),
    sex             INT,
    birthday        NVARCHAR(32),
    notes           NVARCHAR(500),
    Balance         INT,
    [Timestamp]     DATETIME,
    DeviceID        NVARCHAR(64)
);

-- Recharges of APP users; written by ChargeLogic.SaveRechargeRecord, read by APP_GetRecharge.
CREATE TABLE app_recharge (
    id              INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    loginid         NVARCHAR(32),
    nickname        NVARCHAR(64),
    payerid         NVARCHAR(64),
    userid          NVARCHAR(64),
    fee             INT,               -- fen
    transaction_id  NVARCHAR(64),
    out_trade_no    NVARCHAR(64),
    time_end        NVARCHAR(32),
    paymenttype     INT
);
GO

-- The APP user with the car of its WeChat record and the integral and card counts of ChargeLogic.GetAPPUser.
CREATE PROCEDURE APP_GetUser
    @loginid NVARCHAR(32)
AS
SELECT A.loginid, A.nickname, A.profile, A.sex, A.birthday, A.notes, A.Balance, A.[Timestamp], A.DeviceID,
       W.carType, W.plate, W.endurance, W.productionDate,
       (SELECT isnull(sum(chargecost+servicecost),0) FROM histroy_order_cost WHERE userid = @loginid) AS integral,
       (SELECT count(*) FROM lco_customer B, cfg_card C WHERE B.customerid = C.customerid AND B.phone = @loginid AND B.deleteOrUser = 0 AND C.OneMore = 1 AND C.type = 1)
       + (SELECT count(*) FROM cfg_card_usablephone WHERE usablePhone LIKE '%' + @loginid + '%') AS card
FROM app_user A LEFT JOIN lco_wxcustomer W ON W.openid = A.loginid
WHERE A.loginid = @loginid
GO

-- Creates or updates the APP user.
CREATE PROCEDURE APP_UpdateUser
    @loginid NVARCHAR(32),
    @nickname NVARCHAR(64),
    @profile NVARCHAR(256),
    @sex INT,
    @birthday NVARCHAR(32)
AS
IF NOT EXISTS (SELECT 1 FROM app_user WHERE loginid = @loginid)
    INSERT INTO app_user (loginid, nickname, profile, sex, birthday, Balance, [Timestamp])
    VALUES (@loginid, @nickname, @profile, @sex, @birthday, 0, GETDATE())
ELSE
    UPDATE app_user SET nickname = @nickname, profile = @profile, sex = @sex, birthday = @birthday, [Timestamp] = GETDATE()
    WHERE loginid = @loginid
GO

-- One page (20, newest first) of the APP user's recharges below id @minid.
CREATE PROCEDURE APP_GetRecharge
    @loginid NVARCHAR(32),
    @minid INT
AS
SELECT TOP 20 id, fee, transaction_id, out_trade_no, time_end, paymenttype FROM app_recharge WHERE loginid = @loginid AND id < @minid ORDER BY id DESC
GO

-- Closes an order by hand: the order record plus its cost record (2 rows affected).
CREATE PROCEDURE ManualCloseOrder
    @devicecode NVARCHAR(64), @ordertype INT, @orderid NVARCHAR(64), @userid NVARCHAR(128),
    @connecttime DATETIME, @commandtime DATETIME, @starttime DATETIME, @endtime DATETIME,
    @startsoc INT, @endsoc INT, @forwardpower FLOAT, @reversepower FLOAT, @stationcode NVARCHAR(32),
    @canid INT, @cardid NVARCHAR(32), @vin NVARCHAR(32), @chargetype INT, @limitpower FLOAT,
    @chargeway INT, @endreason INT, @power FLOAT, @chargestrategy NVARCHAR(MAX), @chargepower NVARCHAR(MAX),
    @dischargestrategy NVARCHAR(MAX), @dischargepower NVARCHAR(MAX), @dispower FLOAT,
    @chargecost DECIMAL(18,2), @dischargecost DECIMAL(18,2), @servicecost DECIMAL(18,2)
AS
INSERT INTO histroy_order (devicecode, ordertype, orderid, userid, connecttime, commandtime, starttime, endtime,
    startsoc, endsoc, forwardpower, reversepower, stationcode, canid, cardid, vin, chargetype, limitpower,
    chargeway, endreason, power, chargestrategy, chargepower, dischargestrategy, dischargepower, dispower,
    chargecost, dischargecost, servicecost)
VALUES (@devicecode, @ordertype, @orderid, @userid, @connecttime, @commandtime, @starttime, @endtime,
    @startsoc, @endsoc, @forwardpower, @reversepower, @stationcode, @canid, @cardid, @vin, @chargetype, @limitpower,
    @chargeway, @endreason, @power, @chargestrategy, @chargepower, @dischargestrategy, @dischargepower, @dispower,
    @chargecost, @dischargecost, @servicecost);
INSERT INTO histroy_order_cost (userid, orderid, stationid, devicecode, starttime, endtime, power,
    chargecost, servicecost, orderduration, startsoc, endsoc, cardid, chargeway)
VALUES (@userid, @orderid, @stationcode, @devicecode, @starttime, @endtime, @power,
    @chargecost, @servicecost, DATEDIFF(second, @starttime, @endtime) / 3600.0, @startsoc, @endsoc, @cardid, @chargeway);
GO
