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
