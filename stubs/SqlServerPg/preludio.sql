-- Reemplazo de SQL Server (ver README): lo que PostgreSQL necesita para leer el T-SQL del proyecto.
-- Se carga una vez, como superusuario, en una base vacia; luego se carga src/Modelo/Esquema.sql.
CREATE SCHEMA dbo;
SET search_path = dbo;

CREATE DOMAIN datetime AS timestamp;
CREATE DOMAIN datetime2 AS timestamp;

CREATE FUNCTION len(text) RETURNS int AS $$ SELECT length(rtrim($1)) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement AS $$ SELECT coalesce($1, $2) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION year(timestamp) RETURNS int AS $$ SELECT extract(year FROM $1)::int $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION month(timestamp) RETURNS int AS $$ SELECT extract(month FROM $1)::int $$ LANGUAGE sql IMMUTABLE;
-- Solo la parte 'day', la unica que el proyecto usa: cuantos cambios de dia hay entre las dos fechas.
CREATE FUNCTION datediff(text, timestamp, timestamp) RETURNS int AS $$ SELECT $3::date - $2::date $$ LANGUAGE sql IMMUTABLE;

-- SQL Server compara un texto con un numero convirtiendo el texto (DAY_ = 3, DESCRIPTION = REASON_ID).
CREATE CAST (varchar AS numeric) WITH INOUT AS IMPLICIT;
