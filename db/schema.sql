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

-- Nowinactiveclient
create table zalvolin_active_inactive_client (
    firmnumber       NUMBER,
    ldclient_info    VARCHAR2(50),
    email            VARCHAR2(100),
    expoperactionflg VARCHAR2(20),
    updatedate       DATE
);

-- Nowclexchmapping
create table zalvolin_clexchmapping (
    firmnumber   NUMBER,
    ldclientcode VARCHAR2(50),
    eclientcode  VARCHAR2(50),
    exchangecode VARCHAR2(50),
    providercode VARCHAR2(50),
    userdefined  VARCHAR2(50),
    updatedate   DATE
);
create table ukkid2 (
    fieldflow VARCHAR2(50),
    appcode   VARCHAR2(50),
    groupcode VARCHAR2(50)
);

-- Nowclearassign
create table offmasterdata (
    name          VARCHAR2(50),
    parameter     VARCHAR2(50),
    value         VARCHAR2(100),
    firmachange_v VARCHAR2(50),
    accnt_v       VARCHAR2(50),
    upd_datetime  DATE,
    active_l      NUMBER,
    accnt         VARCHAR2(50),
    scode         VARCHAR2(50),
    maildate      DATE,
    mailaddress   VARCHAR2(100),
    hydrakey      VARCHAR2(50)
);
create table firmen03 (
    firmnumber VARCHAR2(50),
    firmentrie VARCHAR2(50)
);
