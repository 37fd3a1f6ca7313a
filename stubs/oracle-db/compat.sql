-- Stand-in for the Oracle server: what PostgreSQL 15 + orafce needs beyond orafce to answer these
-- jobs' SQL as Oracle does. Loaded once by stubs/oracle-db/start.
alter database zalvolin set search_path = public, oracle, pg_catalog;
alter database zalvolin set orafce.varchar2_null_safe_concat = on;
create domain public.number as numeric;
-- Oracle's || takes NULL as an empty string: orafce does so for VARCHAR2 when asked, the operators below
-- for text, and for text next to other types (numbers, dates).
create function public.oracle_concat(text, text) returns text language sql immutable as $$ select concat($1, $2) $$;
create operator public.|| (leftarg = text, rightarg = text, function = public.oracle_concat);
create function public.oracle_concat(text, anynonarray) returns text language sql immutable as $$ select concat($1, $2) $$;
create function public.oracle_concat(anynonarray, text) returns text language sql immutable as $$ select concat($1, $2) $$;
create operator public.|| (leftarg = text, rightarg = anynonarray, function = public.oracle_concat);
create operator public.|| (leftarg = anynonarray, rightarg = text, function = public.oracle_concat);
-- Oracle's TRUNC(date) is a DATE, and date - date is the exact number of days between them.
create function public.trunc(oracle.date) returns oracle.date language sql immutable as $$ select date_trunc('day', $1)::oracle.date $$;
create function public.oracle_days_between(oracle.date, oracle.date) returns numeric language sql immutable as $$ select extract(epoch from ($1::timestamp - $2::timestamp)) / 86400 $$;
create operator public.- (leftarg = oracle.date, rightarg = oracle.date, function = public.oracle_days_between);
-- Oracle turns a number into text where text is wanted (TO_DATE(20240102, 'YYYYMMDD')) and compares text with a number as numbers.
create function public.to_date(numeric, text) returns oracle.date language sql immutable as $$ select oracle.to_date($1::text, $2) $$;
create function public.oracle_text_eq_number(text, numeric) returns boolean language sql immutable as $$ select $1::numeric = $2 $$;
create operator public.= (leftarg = text, rightarg = numeric, function = public.oracle_text_eq_number);
-- Oracle's TO_DATE of a DATE goes through the default date format (DD-MON-RR), which keeps the day only.
create function public.to_date(timestamp) returns oracle.date language sql immutable strict as $$ select date_trunc('day', $1)::oracle.date $$;
-- Oracle's NVL of character, number and date values: orafce's own overloads leave VARCHAR2 with a literal
-- or bound text, NUMBER with a decimal or DATE with a bound timestamp unresolved, and give no character
-- result for a VARCHAR2 with a number.
create function public.nvl(oracle.varchar2, oracle.varchar2) returns oracle.varchar2 language sql immutable as $$ select coalesce($1, $2) $$;
create function public.nvl(oracle.varchar2, integer) returns oracle.varchar2 language sql immutable as $$ select coalesce($1, $2::text::oracle.varchar2) $$;
create function public.nvl(numeric, numeric) returns numeric language sql immutable as $$ select coalesce($1, $2) $$;
create function public.nvl(timestamp, timestamp) returns timestamp language sql immutable as $$ select coalesce($1, $2) $$;
