-- Stand-in for the Oracle server: what PostgreSQL 15 + orafce needs beyond orafce to answer these
-- jobs' SQL as Oracle does. Loaded once by stubs/oracle-db/start.
alter database zalvolin set search_path = public, oracle, pg_catalog;
alter database zalvolin set orafce.varchar2_null_safe_concat = on;
create domain public.number as numeric;
-- Oracle's || takes NULL as an empty string: orafce does so for VARCHAR2 when asked, the operator below for text.
create function public.oracle_concat(text, text) returns text language sql immutable as $$ select concat($1, $2) $$;
create operator public.|| (leftarg = text, rightarg = text, function = public.oracle_concat);
-- NVL of a VARCHAR2 and a text literal, which orafce's own NVLs leave ambiguous.
create function public.nvl(text, text) returns text language sql immutable as $$ select coalesce($1, $2) $$;
