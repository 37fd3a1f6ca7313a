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
    firmnumber   NUMBER,
    arc1subrcd   VARCHAR2(20),
    acctno       VARCHAR2(20),
    investorcode VARCHAR2(20),
    investorname VARCHAR2(100),
    logdatetime  DATE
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
