-- Stand-ins for the product database's own functions that the jobs' SQL names and whose bodies this
-- repository lacks; written for PostgreSQL and loaded by stubs/oracle-db/start after db/schema.sql.

-- Named by Invexchangeenabled (.4); it gives the branch number back as the firm number.
create function fgetfirmnum(tnBranchnum NUMBER) returns VARCHAR2 language sql stable
    as $$ select tnBranchnum::VARCHAR2 $$;

-- Named by InvautoSqroffenabled (.5); it gives the user id back for either kind of value.
create function getbillonaffectedacc(tcKind VARCHAR2, tcUserid VARCHAR2) returns VARCHAR2 language sql stable
    as $$ select tcUserid $$;
