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

-- Invclientsegmentenabled
create table codetail (
    firmid             NUMBER,
    afsfirmid          NUMBER,
    ctc_fcclsno        VARCHAR2(20),
    ctc_custcode       VARCHAR2(30),
    ctc_custname       VARCHAR2(100),
    ctc_glrefno        VARCHAR2(20),
    refcgl             VARCHAR2(20),
    ctc_dbassign       DATE,
    ctc_revpaystatus   VARCHAR2(10),
    ctc_selopt         NUMBER,
    ctc_note           VARCHAR2(100),
    ctc_sectype        VARCHAR2(20),
    ctc_secsubtyp      VARCHAR2(20),
    ctc_fsrlno         VARCHAR2(20),
    ctc_fcptmno        VARCHAR2(20),
    ctc_ratever        VARCHAR2(20),
    ctc_fcsstt         VARCHAR2(20),
    ctc_exbr_code      VARCHAR2(10),
    ctc_usercoded      NUMBER,
    ctc_othclsno       VARCHAR2(20),
    ctc_fuudid         VARCHAR2(20),
    ctc_tstamp         DATE,
    usesrvdtl          NUMBER,
    xfiledate          DATE,
    cgr_date           DATE,
    cgr_internalstatus NUMBER,
    cgr_billcategory   NUMBER,
    cgr_commeddate     DATE
);
create table feed_prideren (
    prideren_lastdatecode   DATE,
    prideren_lastdateclient DATE
);
create table usrlinkclient (
    ulc_fcclsno   VARCHAR2(20),
    ulc_active    NUMBER,
    ulc_startdate DATE,
    ulc_enddate   DATE
);
create table afssrv (
    service_firmid          NUMBER,
    service_servicetypeid   NUMBER,
    service_servicestatusid NUMBER
);
create table firmcode (
    firmid      NUMBER,
    firm_number VARCHAR2(10),
    firm_name   VARCHAR2(100)
);
create table svctypecode (
    servicetype_id NUMBER
);
create table client (
    cfcl_primarykey VARCHAR2(20),
    ctcl_dbassign   DATE
);
create table sectype (
    sectype_primarykey VARCHAR2(20),
    sectype_omnesis    NUMBER
);
create table secsubtyp (
    secsubtyp_primarykey    VARCHAR2(20),
    sectype_id              VARCHAR2(20),
    strtype_id              VARCHAR2(20),
    secsubtyp_admissiontype VARCHAR2(20)
);
create table strtypes (
    strtype_id   VARCHAR2(20),
    strtype_code VARCHAR2(30)
);
create table cgraph (
    cgr_primarykey VARCHAR2(20),
    cgr_fcintno    VARCHAR2(20)
);
create table srvmilesvcdet (
    sro_link  VARCHAR2(20),
    fcsrvtype VARCHAR2(20)
);
create table srvtype (
    srvt_primarykey VARCHAR2(20),
    srvt_descr      VARCHAR2(50)
);
create table fsrcode (
    fsrc_primarykey       VARCHAR2(20),
    fsrccode              VARCHAR2(30),
    fsrc_firmid           VARCHAR2(20),
    fsrc_principal3party1 VARCHAR2(30),
    fsrc_fmscode          VARCHAR2(20)
);
create table contsrdetail (
    csd_primarykey VARCHAR2(20),
    csd_fcsrlno    VARCHAR2(20)
);
create table conrates (
    con_primarykey   VARCHAR2(20),
    fccon_primarykey VARCHAR2(20)
);
create table contract (
    con_primarykey VARCHAR2(20)
);
create table conmostsrv (
    fccon_primarykey VARCHAR2(20)
);
create table sredet (
    fcsro_primarykey   VARCHAR2(20),
    afsfirmid          NUMBER,
    sro_version        DATE,
    sro_status         NUMBER,
    sro_ditemid        VARCHAR2(20),
    sro_firstquotedate DATE,
    sro_lastquotedate  DATE
);
create table srohdr_extlnk (
    fcsro_primarykey VARCHAR2(20)
);
create table srohdr_comdet (
    fcsro_primarykey VARCHAR2(20)
);
create table ssttype (
    sstt_primarykey VARCHAR2(20),
    sst_code        VARCHAR2(10),
    sstt_strathput  VARCHAR2(20)
);
create table consrprogchg (
    fccon_primarykey VARCHAR2(20),
    ll_start         VARCHAR2(5),
    ll_end           VARCHAR2(5)
);
create table mostxref (
    con_primarykey VARCHAR2(20),
    commost        VARCHAR2(20)
);
create table ptmcode (
    ptmc_primarykey VARCHAR2(20)
);
create table ptmsrv (
    ord_fcptmno VARCHAR2(20),
    ord_fcsrvty VARCHAR2(20)
);
create table codetail_ext (
    xffirc_fcclsno      VARCHAR2(50),
    xffsr_fccge         VARCHAR2(20),
    xffsr_branch        VARCHAR2(20),
    xffsr_fsrlno        VARCHAR2(20),
    xffirm_number       VARCHAR2(10),
    xfsrc_fmscode       VARCHAR2(20),
    xffsr_lastquotedate DATE,
    ctc_exbr_code       VARCHAR2(10),
    ctc_usercoded       NUMBER,
    ctc_othclsno        VARCHAR2(20),
    cgr_internalstatus  NUMBER
);
create table contsrrates (
    cfsr_fcfsrno    VARCHAR2(20),
    cfsr_fcsecsubty VARCHAR2(20)
);

-- InvclientParticipantcode
create schema nci;
create schema bond;
create table nci.cimconnectinfo (
    client_id        VARCHAR2(20),
    mainuse_gubun    VARCHAR2(2),
    agreement_status VARCHAR2(1),
    create_date_time DATE
);
create table bond.sfbnclientparticipantcode (
    client_id        VARCHAR2(7),
    participant_code VARCHAR2(20),
    primary_blm_code VARCHAR2(10)
);
create table nd8x010t (
    idx                  NUMBER,
    primary_blm_no       VARCHAR2(20),
    valid_start_date     DATE,
    valid_end_date       DATE,
    exchange_mkt_code    VARCHAR2(10),
    proddt_mkt_code      VARCHAR2(10),
    new_primary_blm_code VARCHAR2(10),
    old_primary_blm_code VARCHAR2(10),
    main_use_acct_gubun  VARCHAR2(2),
    disabled_po_yn       VARCHAR2(1),
    oper_no              VARCHAR2(20)
);
create table bond.sfbnfirmbranch (
    firm_number       VARCHAR2(10),
    client_group_code NUMBER,
    idx               NUMBER
);
create table bond.client (
    primary_firm_number VARCHAR2(7),
    account_status      NUMBER
);
create table bond.scfnautosweep (
    client_id VARCHAR2(7)
);

-- Invexchangeenabled
-- The price logs; ACCESS is an Oracle reserved word, so that column is named in quotes.
create table atgexpinvtranloginv (
    systemkey     VARCHAR2(20),
    branchnum     NUMBER,
    detailnum     VARCHAR2(20),
    custid        VARCHAR2(20),
    pbar          VARCHAR2(20),
    upc           VARCHAR2(20),
    pbarbuy       NUMBER,
    pbarsell      NUMBER,
    pbarprc       NUMBER,
    pbarsellp     NUMBER,
    srtotal       NUMBER,
    srtotalp      NUMBER,
    "ACCESS"      VARCHAR2(10),
    datejoined    DATE,
    userjoined    VARCHAR2(20),
    now           DATE
);
create table atginvtranloginv (
    systemkey     VARCHAR2(20),
    branchnum     NUMBER,
    detailnum     VARCHAR2(20),
    custid        VARCHAR2(20),
    pbar          VARCHAR2(20),
    upc           VARCHAR2(20),
    pbarbuy       NUMBER,
    pbarsell      NUMBER,
    pbarprc       NUMBER,
    pbarsellp     NUMBER,
    srtotal       NUMBER,
    srtotalp      NUMBER,
    "ACCESS"      VARCHAR2(10),
    datejoined    DATE,
    userjoined    VARCHAR2(20)
);
create table atgnvtranloginv (
    systemkey     VARCHAR2(20),
    branchnum     NUMBER,
    detailnum     VARCHAR2(20),
    custid        VARCHAR2(20),
    pbar          VARCHAR2(20),
    upc           VARCHAR2(20),
    pbarbuy       NUMBER,
    pbarsell      NUMBER,
    pbarprc       NUMBER,
    pbarsellp     NUMBER,
    srtotal       NUMBER,
    srtotalp      NUMBER,
    "ACCESS"      VARCHAR2(10),
    datejoined    DATE,
    userjoined    VARCHAR2(20)
);
create table aepinvtranlog (
    systemkey     VARCHAR2(20),
    branchnum     NUMBER,
    detailnum     VARCHAR2(20),
    custid        VARCHAR2(20),
    pbar          VARCHAR2(20),
    upc           VARCHAR2(20),
    pbarbuy       NUMBER,
    pbarsell      NUMBER,
    pbarprc       NUMBER,
    pbarsellp     NUMBER,
    srtotal       NUMBER,
    srtotalp      NUMBER,
    "ACCESS"      VARCHAR2(10),
    datejoined    DATE,
    userjoined    VARCHAR2(20),
    now           DATE,
    onetimerecord NUMBER
);
create table pbcont1 (
    pbar      VARCHAR2(20),
    custid    VARCHAR2(20),
    obuycost  NUMBER,
    osellcost NUMBER,
    objprice  NUMBER,
    osrtotal  NUMBER,
    osrtotalp NUMBER,
    srtotal   NUMBER,
    srtotalp  NUMBER,
    dateexp   NUMBER
);
-- The product database's own function, named by the job's SQL; its body is not in this repository.
-- Written here for PostgreSQL, as a stand-in that gives the branch number back as the firm number.
create function fgetfirmnum(tnBranchnum NUMBER) returns VARCHAR2 language sql stable
    as $$ select tnBranchnum::VARCHAR2 $$;

-- InvautoSqroffenabled
create table login_m (
    now_userid       VARCHAR2(20),
    firmid           NUMBER,
    settlorid        VARCHAR2(20),
    original_firmid  NUMBER,
    mtftransid       VARCHAR2(20),
    interbranch_code VARCHAR2(20),
    our_ref_no       VARCHAR2(20),
    buysell          VARCHAR2(1),
    status           VARCHAR2(2),
    exchange_code    VARCHAR2(10),
    modified_date    DATE
);
create table phy_order_upload (
    order_clientcode         VARCHAR2(20),
    firmid                   NUMBER,
    order_nopadd             VARCHAR2(20),
    order_date               DATE,
    order_settno             VARCHAR2(20),
    order_insttype           VARCHAR2(10),
    order_qnty               NUMBER,
    remaining_qnty           NUMBER,
    order_delv_type          VARCHAR2(10),
    order_bsflag             VARCHAR2(1),
    transfer_status          VARCHAR2(2),
    upload_insttype          VARCHAR2(10),
    upload_delv_exchangecode VARCHAR2(10),
    upload_delv_scripcode    VARCHAR2(20),
    modified_date            DATE
);
create table instrument_type_master (
    instrument_type_code  VARCHAR2(10),
    settlement_type_value VARCHAR2(10),
    now_userid            VARCHAR2(20),
    firmid                NUMBER,
    modified_date         DATE
);
create table order_book (
    order_no         VARCHAR2(20),
    order_k          VARCHAR2(20),
    order_date       DATE,
    order_settor     VARCHAR2(20),
    order_clientcode VARCHAR2(20),
    order_status     VARCHAR2(2),
    client_orderid   VARCHAR2(20),
    nate_sent        DATE,
    current_mkt_rate VARCHAR2(20),
    firmid           NUMBER,
    modified_date    DATE
);
create table order_master (
    exchange_code         VARCHAR2(10),
    exchange_code_value   VARCHAR2(10),
    upload_exchange_code  VARCHAR2(10),
    now_userid            VARCHAR2(20),
    firmid                NUMBER,
    modified_date         DATE
);
create table stk_allocation (
    order_no      VARCHAR2(20),
    now_userid    VARCHAR2(20),
    firmid        NUMBER,
    modified_date DATE
);
create table order_upload (
    order_clientcode VARCHAR2(20),
    firmid           NUMBER,
    modified_date    DATE
);
create table amlt_rsm_trns (
    amlt_userid   VARCHAR2(20),
    firmid        NUMBER,
    modified_date DATE
);
create table account_m (
    cln_no        VARCHAR2(20),
    firmid        NUMBER,
    modified_date DATE
);
-- The product database's own function, named by the job's SQL; its body is not in this repository.
-- Written here for PostgreSQL, as a stand-in that gives the user id back for either kind of value.
create function getbillonaffectedacc(tcKind VARCHAR2, tcUserid VARCHAR2) returns VARCHAR2 language sql stable
    as $$ select tcUserid $$;
