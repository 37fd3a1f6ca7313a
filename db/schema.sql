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

-- btstinfo
create schema mfdata;
create table mfdata.mcm_client (
    ta_userid VARCHAR2(50), tc_userid VARCHAR2(50), tc_clientid VARCHAR2(50), tc_clientname VARCHAR2(50),
    tc_memcl VARCHAR2(50), tc_mempb VARCHAR2(50), tc_mempk VARCHAR2(50), tc_memag VARCHAR2(50),
    tc_memsw VARCHAR2(50), tc_memfin VARCHAR2(50), tc_memplf VARCHAR2(50), tc_memetc VARCHAR2(50),
    tc_setclient VARCHAR2(50), tc_setpb VARCHAR2(50), tc_setpk VARCHAR2(50), tc_setag VARCHAR2(50),
    tc_setsw VARCHAR2(50), tc_setfin VARCHAR2(50), tc_setplf VARCHAR2(50), tc_setetc VARCHAR2(50),
    tc_taxbizr VARCHAR2(50), tc_taxbizk VARCHAR2(50), tc_taxbizk1 VARCHAR2(50), tc_taxbizk2 VARCHAR2(50),
    tc_taxbizk3 VARCHAR2(50), tc_taxbizj VARCHAR2(50), tc_taxbizj1 VARCHAR2(50), tc_taxbizj2 VARCHAR2(50),
    tc_taxbizj3 VARCHAR2(50), tc_taxbizp VARCHAR2(50), tc_taxbizp1 VARCHAR2(50), tc_taxbizp2 VARCHAR2(50),
    tc_taxhomet VARCHAR2(50), tc_taxhometelno VARCHAR2(50), tc_taxhomezip VARCHAR2(50),
    tc_taxhomeaddr1 VARCHAR2(50), tc_taxhomeaddr2 VARCHAR2(50), tc_taxhomeaddr3 VARCHAR2(50),
    tc_taxhomeeml VARCHAR2(50), tc_taxbizctt VARCHAR2(50), tc_taxbizctt_telno VARCHAR2(50),
    tc_taxbizctt_eml VARCHAR2(50), tc_taxbizctt_mobileno VARCHAR2(50), tc_taxbizctt_zip VARCHAR2(50),
    tc_taxbizctt_addr1 VARCHAR2(50), tc_taxbizctt_addr2 VARCHAR2(50), tc_taxbizctt_addr3 VARCHAR2(50),
    tc_stddt_issueimpossible DATE, tc_stddt_issueimpossibleyn VARCHAR2(50), tc_grd_etcchk00_cd VARCHAR2(50),
    tc_grd_etcchk01_cd VARCHAR2(50), tc_grd_etcchk02_cd VARCHAR2(50), tc_grd_etcchk03_cd VARCHAR2(50),
    tc_grd_etcchk04_cd VARCHAR2(50), tc_grd_etcchk05_cd VARCHAR2(50), tc_grd_etcchk06_cd VARCHAR2(50),
    tc_grd_etcchk07_cd VARCHAR2(50), tc_grd_etcchk08_cd VARCHAR2(50), tc_generalin1c1 VARCHAR2(50),
    tc_generalin1c2 VARCHAR2(50), tc_generalin1c3 VARCHAR2(50), tc_generalin1c4 VARCHAR2(50),
    tc_generalin1c5 VARCHAR2(50), tc_generalin1etcc1 VARCHAR2(50), tc_generalin1etcc2 VARCHAR2(50),
    tc_generalin1etcc3 VARCHAR2(50), tc_generalin1etcc4 VARCHAR2(50), tc_generalin2c1 VARCHAR2(50),
    tc_generalin2c2 VARCHAR2(50), tc_generalin2c3 VARCHAR2(50), tc_generalin2c4 VARCHAR2(50),
    tc_generalin2c5 VARCHAR2(50), tc_generalin2etcc1 VARCHAR2(50), tc_generalin2etcc2 VARCHAR2(50),
    tc_generalin2etcc3 VARCHAR2(50), tc_generalin2etcc4 VARCHAR2(50), tc_generalin3c1 VARCHAR2(50),
    tc_generalin3c2 VARCHAR2(50), tc_generalin3c3 VARCHAR2(50), tc_generalin3c4 VARCHAR2(50),
    tc_generalin3c5 VARCHAR2(50), tc_generalin3etcc1 VARCHAR2(50), tc_generalin3etcc2 VARCHAR2(50),
    tc_generalin3etcc3 VARCHAR2(50), tc_generalin3etcc4 VARCHAR2(50), tc_generalin4c1 VARCHAR2(50),
    tc_generalin4c2 VARCHAR2(50), tc_generalin4c3 VARCHAR2(50), tc_generalin4c4 VARCHAR2(50),
    tc_generalin4c5 VARCHAR2(50), tc_generalin4etcc1 VARCHAR2(50), tc_generalin4etcc2 VARCHAR2(50),
    tc_generalin4etcc3 VARCHAR2(50), tc_generalin4etcc4 VARCHAR2(50), tc_generalin5c1 VARCHAR2(50),
    tc_generalin5c2 VARCHAR2(50), tc_generalin5c3 VARCHAR2(50), tc_generalin5c4 VARCHAR2(50),
    tc_generalin5c5 VARCHAR2(50), tc_generalin5etcc1 VARCHAR2(50), tc_generalin5etcc2 VARCHAR2(50),
    tc_generalin5etcc3 VARCHAR2(50), tc_generalin5etcc4 VARCHAR2(50), tc_generalin6c1 VARCHAR2(50),
    tc_generalin6c2 VARCHAR2(50), tc_generalin6c3 VARCHAR2(50), tc_generalin6c4 VARCHAR2(50),
    tc_generalin6c5 VARCHAR2(50), tc_generalin6etcc1 VARCHAR2(50), tc_generalin6etcc2 VARCHAR2(50),
    tc_generalin6etcc3 VARCHAR2(50), tc_generalin6etcc4 VARCHAR2(50), tc_taxcorpagmt_stplandt VARCHAR2(50),
    tc_taxcorpagmt_endplandt VARCHAR2(50), tc_ebill_yn_yesorno VARCHAR2(50), tc_blockyn VARCHAR2(50)
);
create table mfdata.min4429 (
    tn_clientkey NUMBER, tc_userid VARCHAR2(50), tc_clientid VARCHAR2(50), tc_name VARCHAR2(50), tc_taxbizt VARCHAR2(50),
    tc_taxbizk VARCHAR2(50), tc_taxbizsttax VARCHAR2(50), tc_taxbizsttaxetc VARCHAR2(50), tc_taxbizdocu VARCHAR2(50),
    tc_taxbizdocuetc VARCHAR2(50), tc_taxbizaddr VARCHAR2(50), td_date DATE
);
create table mfdata.mbm_client (
    tc_userid VARCHAR2(50), tc_clientid VARCHAR2(50), tc_clienttpkey VARCHAR2(50), tc_bizr VARCHAR2(50),
    tc_taxbiz VARCHAR2(50), tc_carrier VARCHAR2(50), tc_carriersupp VARCHAR2(50), tc_meclid VARCHAR2(50),
    tc_meclfrdt VARCHAR2(50), tc_mecltodt VARCHAR2(50), tc_meclacct VARCHAR2(50), tc_billcycle VARCHAR2(50),
    tc_billbasisdt VARCHAR2(50), tc_logofile VARCHAR2(50), tc_setdef VARCHAR2(50), tc_duanamt VARCHAR2(50),
    tc_duanamt_maxyy VARCHAR2(50), tc_duanamt_maxmm VARCHAR2(50), tc_duanamt_maxdd VARCHAR2(50),
    tc_payplanstdt VARCHAR2(50), tc_billseqcbasic VARCHAR2(50), tc_billseqcdua VARCHAR2(50),
    tc_billseqe VARCHAR2(50), tc_tax VARCHAR2(50), tc_taxbillimp VARCHAR2(50), tc_taxbilltpl VARCHAR2(50),
    tc_taxbilltype VARCHAR2(50), tc_taxbasisdt VARCHAR2(50), tc_etcchk00 VARCHAR2(50),
    tc_etcchk00yn VARCHAR2(50), tc_etcchk01 VARCHAR2(50), tc_etcchk01yn VARCHAR2(50),
    tc_etcchk02 VARCHAR2(50), tc_etcchk02yn VARCHAR2(50), tc_etcchk03 VARCHAR2(50),
    tc_etcchk03yn VARCHAR2(50), tc_etcchk04 VARCHAR2(50), tc_etcchk04yn VARCHAR2(50),
    tc_etcchk05 VARCHAR2(50), tc_etcchk05yn VARCHAR2(50), tc_etcchk06 VARCHAR2(50),
    tc_etcchk06yn VARCHAR2(50), tc_etcchk07 VARCHAR2(50), tc_etcchk07yn VARCHAR2(50), tc_mem1 VARCHAR2(50),
    tc_mem2 VARCHAR2(50), tc_mem3 VARCHAR2(50), tc_mem4 VARCHAR2(50), tc_mem5 VARCHAR2(50),
    tc_mem6 VARCHAR2(50), tc_mem7 VARCHAR2(50), tc_memetc VARCHAR2(50), tc_set1 VARCHAR2(50),
    tc_set2 VARCHAR2(50), tc_set3 VARCHAR2(50), tc_set4 VARCHAR2(50), tc_set5 VARCHAR2(50),
    tc_set6 VARCHAR2(50), tc_set7 VARCHAR2(50), tc_etcno VARCHAR2(50), tn_duanamt NUMBER,
    tn_duanamt_mon NUMBER, tn_duanamt_tue NUMBER, tn_duanamt_wed NUMBER, tn_duanamt_thu NUMBER,
    tn_duanamt_fri NUMBER, tn_duanamt_sat NUMBER, tn_duanamt_sun NUMBER, tn_chargeamt_qty NUMBER,
    tn_chargeamt_yr NUMBER, tn_chargeamt_mm NUMBER, tn_chargeamt_dd NUMBER, tn_chargeamt_mon NUMBER,
    tn_chargeamt_tue NUMBER, tn_chargeamt_wed NUMBER, tn_chargeamt_thu NUMBER, tn_chargeamt_fri NUMBER,
    tn_chargeamt_sat NUMBER, tn_chargeamt_sun NUMBER, tc_define1 VARCHAR2(50), tc_define2 VARCHAR2(50),
    tc_define3 VARCHAR2(50), tc_define4 VARCHAR2(50), tc_define5 VARCHAR2(50), tc_define6 VARCHAR2(50),
    tc_define7 VARCHAR2(50), tc_define8 VARCHAR2(50), tn_definerate1 NUMBER, tn_definerate2 NUMBER,
    tn_definerate3 NUMBER, tn_definerate4 NUMBER, tn_definerate5 NUMBER, tn_definerate6 NUMBER,
    tn_definerate7 NUMBER, tn_definerate8 NUMBER, tc_feepayno VARCHAR2(50), tc_docu VARCHAR2(50),
    tc_docuetc VARCHAR2(50), tc_acttrrpt VARCHAR2(50), tc_acttrrptetc VARCHAR2(50),
    tc_taxbillrcv VARCHAR2(50), tc_taxbilletc VARCHAR2(50), tc_addr1 VARCHAR2(50), tc_addr2 VARCHAR2(50),
    tc_addr3 VARCHAR2(50), tc_billstdt VARCHAR2(50), tc_setetc VARCHAR2(50), tc_taxbizsttax VARCHAR2(50),
    tc_taxbizsttaxetc VARCHAR2(50)
);
create table mfdata.mbm_client_etc (
    tn_providerkey NUMBER, tn_providerno NUMBER, tn_regel3not52in22 NUMBER, tn_regel3not5225ger40 NUMBER,
    tn_regel5not524030 NUMBER, tn_regel8not0112229 NUMBER, tn_regel10not1129 NUMBER, tc_userid VARCHAR2(50),
    tc_clientid VARCHAR2(50), tc_bizr VARCHAR2(50), tc_docunumber VARCHAR2(50), td_taxdate DATE
);
