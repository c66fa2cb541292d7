-- Part of the Oracle stand-in: Oracle's built-in TRUNC(date), which PostgreSQL lacks.
CREATE OR REPLACE FUNCTION trunc(timestamp) RETURNS date AS 'SELECT $1::date' LANGUAGE sql IMMUTABLE;
