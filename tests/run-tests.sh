#!/usr/bin/env bash
# The one test command. PostgreSQL stands in for the MES (Oracle) and ProductAnalyse (SQL Server) databases:
# installs it from Debian's packages if missing, starts it on 127.0.0.1, creates the two databases afresh with
# the schema in stubs/db, then builds everything against the PostgreSQL stand-ins (-p:DbStandIn=true) and runs
# every test. The tests and stand-ins read MES_DB_CONNECTION / PA_DB_CONNECTION (Npgsql connection strings);
# unset, they point at the databases made here.
set -euo pipefail
cd "$(dirname "$0")/.."

SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
as_postgres() { if [ -z "$SUDO" ]; then runuser -u postgres -- "$@"; else sudo -u postgres "$@"; fi; }

if ! command -v pg_ctlcluster >/dev/null; then
  $SUDO apt-get update
  $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
if [ -z "$(pg_lsclusters -h)" ]; then
  $SUDO pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
fi
read -r ver name port status _ < <(pg_lsclusters -h | head -1)
[ "$status" = online ] || $SUDO pg_ctlcluster "$ver" "$name" start

as_postgres psql -X -q -v ON_ERROR_STOP=1 -p "$port" -d postgres <<'SQL'
DO $$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'analysetool') THEN CREATE ROLE analysetool; END IF; END$$;
ALTER ROLE analysetool LOGIN PASSWORD 'analysetool';
DROP DATABASE IF EXISTS analysetool_mes WITH (FORCE);
DROP DATABASE IF EXISTS analysetool_pa WITH (FORCE);
CREATE DATABASE analysetool_mes OWNER analysetool;
CREATE DATABASE analysetool_pa OWNER analysetool;
SQL
for db in mes:stubs/db/mes-tables.sql pa:stubs/db/pa-tables.sql; do
  PGPASSWORD=analysetool psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$port" -U analysetool \
    -d "analysetool_${db%%:*}" -f "${db#*:}"
done
export MES_DB_CONNECTION="${MES_DB_CONNECTION:-Host=127.0.0.1;Port=$port;Database=analysetool_mes;Username=analysetool;Password=analysetool}"
export PA_DB_CONNECTION="${PA_DB_CONNECTION:-Host=127.0.0.1;Port=$port;Database=analysetool_pa;Username=analysetool;Password=analysetool}"

dotnet test tests/AnalyseTool.Tests/AnalyseTool.Tests.csproj -p:DbStandIn=true -nologo
