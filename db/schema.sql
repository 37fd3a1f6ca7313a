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
-- ZalvoLindealerinfo
create table stxchggs_comx (
    acctnum   VARCHAR2(50),
    alphasrt  VARCHAR2(50),
    firmname  VARCHAR2(100),
    firmnum   VARCHAR2(20)
);
create table glcust_depo (
    acct108         VARCHAR2(50),
    name            VARCHAR2(100),
    alphasrt        VARCHAR2(50),
    termsname       VARCHAR2(100),
    acct3189creditb VARCHAR2(20),
    a_city          VARCHAR2(50),
    mailto108       VARCHAR2(50),
    faxnum          VARCHAR2(50)
);

-- OnlineOffline
create table acctabc (
    account         VARCHAR2(50),
    acctcode        VARCHAR2(50),
    activedate      VARCHAR2(50),
    agentcode       VARCHAR2(50),
    agreementdate   VARCHAR2(50),
    bank            VARCHAR2(50),
    blockacct       VARCHAR2(50),
    blocklist       VARCHAR2(50),
    blockquan       NUMBER,
    branchcode      VARCHAR2(50),
    broker          VARCHAR2(50),
    browse          VARCHAR2(50),
    callmode        VARCHAR2(50),
    caseref         VARCHAR2(50),
    cashbal         NUMBER,
    cashgl          VARCHAR2(50),
    cbroutstkmode   VARCHAR2(50),
    cbssmsno        VARCHAR2(50),
    celatr          VARCHAR2(50),
    cinvestorty     VARCHAR2(50),
    ckyc            NUMBER,
    clitype         VARCHAR2(50),
    closedon        DATE,
    commission      VARCHAR2(50),
    convfactor      NUMBER,
    corabove        NUMBER,
    coramount       NUMBER,
    corrperc        NUMBER,
    custlevel       VARCHAR2(50),
    cutorderinstr   VARCHAR2(50),
    dalstupdt       VARCHAR2(50),
    datein          DATE,
    datestr         DATE,
    dauthcurr       VARCHAR2(50),
    dearnsoap       VARCHAR2(50),
    debtor          VARCHAR2(50),
    distrules       VARCHAR2(50),
    divclose        NUMBER,
    dkycupdate      VARCHAR2(50),
    damlupdate      VARCHAR2(50),
    dopenearnings   VARCHAR2(50),
    douserdef1      VARCHAR2(50),
    douserdef2      VARCHAR2(50),
    douserdef3      VARCHAR2(50),
    douserdef4      VARCHAR2(50),
    douserdef5      VARCHAR2(50),
    dvatproc        VARCHAR2(50),
    dvatsum         VARCHAR2(50),
    dwebsite        VARCHAR2(50),
    email           VARCHAR2(50),
    entryperc       NUMBER,
    forpoint        VARCHAR2(50),
    groupallocation VARCHAR2(50),
    groupcode       VARCHAR2(50),
    groupname       VARCHAR2(50),
    grpctrltyp      NUMBER,
    grpfinlimt      NUMBER,
    gsttax          VARCHAR2(50),
    idno            VARCHAR2(50),
    idtype          VARCHAR2(50),
    ikycscore       VARCHAR2(50),
    investprofile   VARCHAR2(50),
    knockoff        NUMBER,
    kycstatus       VARCHAR2(50),
    lastrem         VARCHAR2(50),
    lbalearnings    NUMBER,
    lbilch          NUMBER,
    lcalcearnings   VARCHAR2(50),
    lcashact        VARCHAR2(50),
    lconsigned      NUMBER,
    ldiscount       NUMBER,
    lfonline        NUMBER,
    lgroup          VARCHAR2(50),
    lreference1     NUMBER,
    lsharebonus     VARCHAR2(50),
    lvatnet         NUMBER,
    memocode        VARCHAR2(50),
    mktval          NUMBER,
    name            VARCHAR2(100),
    ncallmode       VARCHAR2(50),
    ndpsrate        VARCHAR2(50),
    nolptranfee     VARCHAR2(50),
    nounits         VARCHAR2(50),
    novatproc       NUMBER,
    nvatrate        VARCHAR2(50),
    openedon        DATE,
    openuser        VARCHAR2(50),
    orderid         VARCHAR2(50),
    paccount        VARCHAR2(50),
    pamount         NUMBER,
    pbranch         VARCHAR2(50),
    position        VARCHAR2(50),
    price           NUMBER,
    printamount     NUMBER,
    printdate       DATE,
    priority        VARCHAR2(50),
    profitloss      NUMBER,
    promotion       VARCHAR2(50),
    promptpermit    VARCHAR2(50),
    ptaxperc        NUMBER,
    quantity        NUMBER,
    rationalenotes  VARCHAR2(50),
    riskprof        VARCHAR2(50),
    sacctcode       VARCHAR2(50),
    scode           VARCHAR2(50),
    sname           VARCHAR2(50),
    speccust        VARCHAR2(50),
    statewith       VARCHAR2(50),
    statktkbai      VARCHAR2(50),
    staxperc        VARCHAR2(50),
    streetname      VARCHAR2(50),
    suite           VARCHAR2(50),
    totvalue        NUMBER,
    tranmode        NUMBER,
    transamount     NUMBER,
    udf1            VARCHAR2(50),
    udf2            VARCHAR2(50),
    udf3            VARCHAR2(50),
    udf4            VARCHAR2(50),
    udf5            VARCHAR2(50),
    udf6            VARCHAR2(50),
    udf7            VARCHAR2(50),
    undercorr       VARCHAR2(50)
);
create table acttxt (
    account VARCHAR2(50)
);
create table sectran (
    account   VARCHAR2(50),
    createdby VARCHAR2(50),
    tranmode  VARCHAR2(10),
    scode     VARCHAR2(50),
    sname     VARCHAR2(100)
);
create table sysconfig (
    id   NUMBER,
    udf1 VARCHAR2(50),
    udf2 VARCHAR2(50)
);
create table spectxt (
    speccode VARCHAR2(50)
);
create table secmaster (
    scode VARCHAR2(50)
);

-- Omnenowderivativesbanned
create table scripenom (
    lsegmentcode      VARCHAR2(20),
    cinstrument       VARCHAR2(20),
    ctradingsymbol    VARCHAR2(50),
    strikeprice       VARCHAR2(20),
    coptiontype       VARCHAR2(10),
    lmultiplier       VARCHAR2(20),
    nvolumefreezesize VARCHAR2(20),
    lvalidgtt         VARCHAR2(10),
    coe               VARCHAR2(20),
    cdpr              VARCHAR2(20),
    d__rate_r         NUMBER,
    c_rate            NUMBER,
    l_rate            NUMBER,
    vol_rate          NUMBER,
    lcom              NUMBER,
    qty_froz          VARCHAR2(20)
);
-- The exchange parameters read by LdAddon.ldclasslibrary.getExchangeparameter.
create table exchangeparameter (
    ntype         NUMBER,
    lactive       NUMBER,
    cexchangecode VARCHAR2(20),
    coperation    VARCHAR2(20),
    cmarket       VARCHAR2(20),
    csegment      VARCHAR2(20),
    cparameter    VARCHAR2(50),
    cflag         VARCHAR2(1),
    lmarkettype   VARCHAR2(20)
);

-- NowomneRisklimit
create table risklimit_current (
    firmname           VARCHAR2(50),
    finyear            NUMBER,
    equityexchange     VARCHAR2(20),
    companyname        VARCHAR2(100),
    clientname         VARCHAR2(50),
    cons_type          VARCHAR2(1),
    portfolio_code     VARCHAR2(20),
    from_date          DATE,
    to_cond_date       DATE,
    cons_mon           VARCHAR2(20),
    collateral_type    VARCHAR2(20),
    trigger_percentage NUMBER,
    call_percentage    NUMBER,
    stop_percentage    NUMBER,
    active             NUMBER,
    last_change        DATE,
    userid             VARCHAR2(50),
    risklimit_type     VARCHAR2(20),
    mainid             NUMBER
);
create table multi_master_tran_data (
    firmname         VARCHAR2(50),
    primary_exchange VARCHAR2(20),
    clientname       VARCHAR2(50),
    portfolio_code   VARCHAR2(20)
);
create table tran_position_current (
    firmname         VARCHAR2(50),
    primary_exchange VARCHAR2(20),
    clientname       VARCHAR2(50),
    portfolio_code   VARCHAR2(20),
    tran_status      NUMBER,
    tran_date        DATE,
    tr_amount        NUMBER,
    margin           NUMBER,
    dp               NUMBER,
    settlement       VARCHAR2(20),
    wac_cost         NUMBER,
    selling_price    NUMBER,
    cost_price       NUMBER,
    user_def_int_1   NUMBER,
    user_def_int_2   NUMBER,
    user_def_int_3   NUMBER,
    user_def_int_4   NUMBER,
    user_def_int_8   NUMBER
);
create table temp_margin_current (
    firmname          VARCHAR2(50),
    primary_exchange  VARCHAR2(20),
    clientname        VARCHAR2(50),
    portfolio_code    VARCHAR2(20),
    cons_type         VARCHAR2(1),
    tran_type         VARCHAR2(20),
    market_value      NUMBER,
    wef_user_def_date DATE
);
create table tran_recoverable_summary (
    firmname           VARCHAR2(50),
    primary_exchange   VARCHAR2(20),
    clientname         VARCHAR2(50),
    portfolio_code     VARCHAR2(20),
    cons_type          VARCHAR2(1),
    recoverable_amount NUMBER
);
create table riskoption (
    firmname         VARCHAR2(50),
    primary_exchange VARCHAR2(20),
    clientname       VARCHAR2(50),
    portfolio_code   VARCHAR2(20),
    riskoption_type  VARCHAR2(20),
    cons_type        VARCHAR2(1),
    end_date         DATE,
    allowoverdraw    NUMBER
);
create table client_master (
    firmname             VARCHAR2(50),
    clientname           VARCHAR2(50),
    ho_branch_code       VARCHAR2(20),
    branch_code          VARCHAR2(20),
    sub_branch           VARCHAR2(20),
    dealer_id            VARCHAR2(20),
    current_dealer       VARCHAR2(20),
    team_leader          VARCHAR2(20),
    introducer           VARCHAR2(20),
    relationship_manager VARCHAR2(20)
);
-- RMSlimitscombinedlimits
create schema nowservices;
create table nowservices.now_translationdata (
    entityid        NUMBER,
    thefilename     VARCHAR2(100),
    tablecode       VARCHAR2(20),
    tabletype       VARCHAR2(20),
    input_data      VARCHAR2(100),
    translationdata VARCHAR2(100)
);
create table ckrmresults (
    rl_sampid      NUMBER,
    rl_lotnbr      VARCHAR2(50),
    rl_batch       VARCHAR2(50),
    rl_commodity   VARCHAR2(50),
    rl_commonname  VARCHAR2(50),
    rl_subcontract VARCHAR2(10),
    rl_strain      VARCHAR2(50),
    rl_printsplst  VARCHAR2(100),
    rl_enduserrec  VARCHAR2(50),
    rl_custid      NUMBER,
    rl_program     VARCHAR2(20),
    rl_userarea15  VARCHAR2(20),
    rl_recddt      DATE,
    rl_progorder   NUMBER
);
create table cksamples_all (
    rl_sampid   NUMBER,
    rl_sampstat VARCHAR2(10)
);
create table cksampleclass_all (
    sampleid  NUMBER,
    classcode VARCHAR2(20)
);
create table ckclass_code_tables (
    cclasscode          VARCHAR2(20),
    cclasstype          VARCHAR2(20),
    cclassdsc           VARCHAR2(100),
    ckapsprotocolstatus VARCHAR2(1)
);
create table ckrmmatrixstrain_all (
    sampleid          NUMBER,
    classcode         NUMBER,
    rl_strainuserarea VARCHAR2(100)
);
create table ckrmboard (
    rl_sampid   NUMBER,
    rl_chkstep  NUMBER,
    rl_validbrd NUMBER
);
create table cksample_custid_extension_all (
    rl_sampid   NUMBER,
    entity_type VARCHAR2(20),
    custcode1   VARCHAR2(50)
);
create table ckarprlimcls (
    cclasstype  VARCHAR2(20),
    progcode    VARCHAR2(20),
    cclasscode  NUMBER,
    protocatego VARCHAR2(20)
);
create table ckclients (
    client_code        VARCHAR2(20),
    client_entity_name VARCHAR2(100),
    client_nbr         NUMBER,
    client_entity_type VARCHAR2(20),
    user_area53        VARCHAR2(20)
);
create table ckentitylocations (
    kentity     NUMBER,
    elocationid VARCHAR2(20),
    sentityid   VARCHAR2(20)
);
create table ckclasses_all (
    cclass_code         VARCHAR2(20),
    ckapsprotocolstatus VARCHAR2(1)
);

-- Investorbranchchange
create table md_investor_mapping_branch (
    firmnumber           NUMBER,
    arc1subrcd           VARCHAR2(20),
    acctno               VARCHAR2(20),
    investorcode         VARCHAR2(20),
    investorname         VARCHAR2(100),
    logdatetime          DATE,
    deleted              NUMBER,
    markfordeletion      NUMBER,
    investorscreen       VARCHAR2(50),
    investorclientname_u VARCHAR2(100),
    investorcode_u       VARCHAR2(20)
);
create table md_investor_mapping_branch_hist (
    firmnumber           NUMBER,
    arc1subrcd           VARCHAR2(20),
    acctno               VARCHAR2(20),
    investorcode         VARCHAR2(20),
    investorname         VARCHAR2(100),
    logdatetime          DATE,
    deleted              NUMBER,
    markfordeletion      NUMBER,
    investorscreen       VARCHAR2(50),
    investorclientname_u VARCHAR2(100),
    investorcode_u       VARCHAR2(20)
);
create table acno (
    acctno               VARCHAR2(20),
    accat                NUMBER,
    investorclientname_u VARCHAR2(100),
    investorcode_u       VARCHAR2(20)
);
create table rootbranch (
    rootbranch VARCHAR2(20)
);

-- CompanyMtfHaircut (the firm's own list is <firm number>_companies: here firm F101)
create table f101_companies (
    scrip_cd                    VARCHAR2(20),
    easie_liquidation_period    NUMBER,
    promo_pa                    NUMBER,
    client_pa                   NUMBER,
    mf_share_scrip_flg          VARCHAR2(1),
    base_mtf_cash_margin_rate   NUMBER,
    base_mtf_fno_margin_rate    NUMBER,
    isin_code                   VARCHAR2(20),
    scrip_group_name            VARCHAR2(20),
    del_qty_per                 NUMBER,
    deliverable_value           NUMBER,
    upside_circuit              NUMBER,
    downside_circuit            NUMBER,
    mtf_concentration_mrgn_rate NUMBER,
    mtf_lc_per                  NUMBER,
    mtf_scripwise_limit         NUMBER,
    mtf_poa_mrgn_rate           NUMBER,
    iin_amt_threshold           NUMBER,
    annualised_per_avg_cvar     NUMBER,
    min_cash_mtf_lc_per         NUMBER,
    cvar_esl_flg                VARCHAR2(1),
    company_esl_flg             VARCHAR2(1),
    sector_esl_flg              VARCHAR2(1),
    asm_gsm_flg                 NUMBER,
    ispromomtf                  NUMBER,
    mtfenabledefault            NUMBER,
    max_cash_mtf_lc_per         NUMBER,
    max_cash_mtf_lc_amt         NUMBER,
    max_fno_mtf_lc_per          NUMBER,
    asm_stage                   VARCHAR2(10),
    gsm_stage                   VARCHAR2(10)
);
create table companies (
    scrip_cd           VARCHAR2(20),
    mtfenabledefault   NUMBER,
    mtfdefaultfromdate DATE,
    mtfdefaulttodate   DATE,
    eff_to_dt          DATE,
    fno_stk            VARCHAR2(1)
);
create table fno_companies (
    scrip_cd           VARCHAR2(20),
    mtfenabledefault   NUMBER,
    mtfdefaultfromdate DATE,
    mtfdefaulttodate   DATE,
    eff_to_dt          DATE,
    fno_stk            VARCHAR2(1)
);

-- IsinHaircut
create table stock_exchange_share_market (
    company_code   VARCHAR2(20),
    firm_number    NUMBER,
    ims_limit      VARCHAR2(1),
    ofac_id        VARCHAR2(10),
    securitystatus VARCHAR2(1),
    countersymbol  VARCHAR2(20)
);
create table company (
    company_code     VARCHAR2(20),
    isin_code        VARCHAR2(20),
    l1_haircut_perc  NUMBER,
    l2_haircut_perc  NUMBER,
    l3_haircut_perc  NUMBER,
    item310          NUMBER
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
    updated_at    DATE,
    cfcl_primarykey VARCHAR2(20),
    ctcl_dbassign   DATE
);
create table firmacct (
    firm_id        VARCHAR2(10),
    acctid         VARCHAR2(20),
    acctno         VARCHAR2(20),
    masteracct     VARCHAR2(20),
    account_value1 VARCHAR2(50)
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
    now           DATE,
    dateexp       DATE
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
    userjoined    VARCHAR2(20),
    dateexp       DATE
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
    userjoined    VARCHAR2(20),
    dateexp       DATE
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
    onetimerecord NUMBER,
    dateexp       DATE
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
    dateexp   DATE
);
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
