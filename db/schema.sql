-- The tables the export jobs read and write, only the columns their SQL names.

-- Statistics of each exported file (Ldcommon.ldclasslibrary.setUserImportFilesstat).
create schema ldclasslibrary;
create table ldclasslibrary.userimportfilesstat (
    exportdate   DATE,
    userid       VARCHAR2(50),
    firmnumber   VARCHAR2(50),
    filetype     VARCHAR2(200),
    filename     VARCHAR2(1000),
    delimiter    VARCHAR2(20),
    qualifier    VARCHAR2(20),
    headerrows   NUMBER,
    totalrecords NUMBER,
    exportedrows NUMBER,
    filesize     NUMBER,
    filedatetime DATE,
    errorrows    NUMBER,
    filevalue    NUMBER
);

-- Productenabled
create table apcustomerinformation (
    lccdscheckdate    DATE,
    lccdsclient1      VARCHAR2(50),
    lccdsstatus       VARCHAR2(10),
    lccustomerid      VARCHAR2(50),
    lccdslocation     VARCHAR2(50),
    lccdstype         VARCHAR2(10),
    lccdssubtype      VARCHAR2(10),
    lccusalaccount    VARCHAR2(1),
    lccdsdqdata       NUMBER,
    lccdscustomerno   NUMBER,
    lccdscountrycode  VARCHAR2(10)
);
create table lffirm (
    llfirmid      NUMBER,
    llactive      VARCHAR2(1),
    ldsectypeid   NUMBER,
    llaccountgrp  VARCHAR2(50),
    llaccounttype VARCHAR2(50),
    llprideren    VARCHAR2(1),
    llprovider    VARCHAR2(50)
);

-- InvBoholding
create schema gmft;
create schema onesystem;
create table gmft.mastersec_full (
    cusip VARCHAR2(20)
);
create table gmft.now_prodmapping (
    oncode VARCHAR2(20),
    cvip   VARCHAR2(20)
);
create table gmft.firmcode (
    frm     NUMBER,
    product VARCHAR2(50)
);
create table gmft.code (
    keyname VARCHAR2(50),
    keyval1 VARCHAR2(50),
    txt     VARCHAR2(100)
);
create table onesystem.positions (
    page_code             VARCHAR2(20),
    active_flag           VARCHAR2(1),
    account               VARCHAR2(20),
    br                    VARCHAR2(10),
    os                    VARCHAR2(10),
    salesman              VARCHAR2(20),
    cusip                 VARCHAR2(20),
    gnumber               VARCHAR2(20),
    sold_desc             VARCHAR2(100),
    quantity_left         NUMBER,
    settlementdate        DATE,
    years_to_maturity_yr  NUMBER,
    trtype                VARCHAR2(1),
    sponsor               VARCHAR2(1),
    ref_price_object_code VARCHAR2(20),
    fee_basis             VARCHAR2(20),
    cfuturereffecttime    DATE,
    firm                  NUMBER,
    contract              VARCHAR2(20),
    certificate           VARCHAR2(20),
    cstatus               VARCHAR2(1),
    region                VARCHAR2(10),
    agent                 VARCHAR2(20),
    resellprice           NUMBER,
    resellpriceunit       VARCHAR2(20),
    offeror_price         NUMBER,
    au_fee_percntage      NUMBER,
    round1                NUMBER,
    rd                    VARCHAR2(20),
    crctype               VARCHAR2(10),
    roundingfactor        NUMBER,
    acctname              VARCHAR2(100),
    frctype               VARCHAR2(10),
    procfee               NUMBER,
    frcypercent           NUMBER,
    frcydollar            NUMBER,
    yield                 NUMBER,
    dpercent              NUMBER,
    cfd                   NUMBER,
    mincfd                NUMBER,
    abortfactor           NUMBER,
    closeoutfactor        NUMBER,
    crcinvestorprice      NUMBER,
    crcgmfpart            NUMBER,
    crcdealerprice        NUMBER,
    cputype               VARCHAR2(10),
    provider              VARCHAR2(50),
    lockedby1             VARCHAR2(20),
    lockedby2             VARCHAR2(20),
    lockedby3             VARCHAR2(20),
    lockedby4             VARCHAR2(20),
    locknr                NUMBER,
    lockprice             NUMBER,
    operationstype        VARCHAR2(1)
);
create table onesystem.owners (
    cnumber      VARCHAR2(20),
    emailaddress VARCHAR2(100),
    personp12nr  VARCHAR2(20),
    companyp12nr VARCHAR2(20),
    p12          VARCHAR2(20),
    p12a         VARCHAR2(20)
);
create table onesystem.prices (
    cusip      VARCHAR2(20),
    region     VARCHAR2(10),
    cpriceunit VARCHAR2(20),
    cprice     NUMBER
);
create table onesystem.protectedsec (
    cnumber        VARCHAR2(20),
    snumber        VARCHAR2(20),
    forsafekeeping VARCHAR2(50),
    sponsorcnumber VARCHAR2(20)
);
create table onesystem.entities (
    entity            NUMBER,
    primarypricebasis VARCHAR2(1)
);
create table onesystem.entityaccountofficerdetails (
    entity         NUMBER,
    accountofficer VARCHAR2(20),
    accounttype    NUMBER
);
create table onesystem.accounts (
    cnumber VARCHAR2(20),
    account VARCHAR2(20),
    login   VARCHAR2(50)
);

-- Dealerclmapping
create table ldclasslibrary.cl_structure (
    chdealernumber         VARCHAR2(20),
    chestintdealer         VARCHAR2(20),
    chclasscode            VARCHAR2(20),
    chdealerfile           VARCHAR2(50),
    chfirmno               VARCHAR2(10),
    chfirmname             VARCHAR2(100),
    chclientname           VARCHAR2(100),
    chclientcardno         VARCHAR2(20),
    ndlstupddt             DATE,
    chcode                 VARCHAR2(20),
    chproductlevel4        VARCHAR2(20),
    chcaid                 VARCHAR2(20),
    caid                   VARCHAR2(20),
    chbranchcode           VARCHAR2(20),
    chdepartmentcode       VARCHAR2(20),
    chmemoid1              VARCHAR2(50),
    chmemoid2              VARCHAR2(50),
    chclientactivestatusyn VARCHAR2(1)
);

-- ClientDealermapping
create table lddealerxref (
    firm_id    VARCHAR2(10),
    custno     VARCHAR2(20),
    userid     VARCHAR2(20),
    userdef2   VARCHAR2(20),
    userdef3   VARCHAR2(20),
    updated_at DATE
);
create table dealerassignment (
    dealerid     VARCHAR2(40),
    role         VARCHAR2(10),
    entiredealer NUMBER,
    start_date   DATE,
    end_date     DATE
);
create table client (
    firm_id       VARCHAR2(10),
    custno        VARCHAR2(20),
    acctid        VARCHAR2(20),
    userid        VARCHAR2(20),
    record_status VARCHAR2(1),
    updated_at    DATE
);
create table firmacct (
    firm_id        VARCHAR2(10),
    acctid         VARCHAR2(20),
    acctno         VARCHAR2(20),
    masteracct     VARCHAR2(20),
    account_value1 VARCHAR2(50)
);
