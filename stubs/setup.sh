#!/usr/bin/env bash
# Sets up and starts the stand-ins that Long_Absentee needs here, and builds everything; safe to run
# again. PostgreSQL stands in for the Oracle server (through stubs/Oracle.DataAccess), and
# stubs/Mail_Service for the mail web service, writing each mail into stubs/mail as an .eml file.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD

dpkg -s mono-complete postgresql >/dev/null 2>&1 ||
    { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete postgresql; }

# The role and database that operation's connection string names.
cluster=$(pg_lsclusters -h | awk 'NR == 1 { print $1, $2 }')
pg_ctlcluster $cluster status >/dev/null || pg_ctlcluster $cluster start
as_postgres() { (cd / && runuser -u postgres -- psql -qtA -c "$1"); }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'TLOGHRMS'")" = 1 ] ||
    as_postgres "CREATE ROLE \"TLOGHRMS\" LOGIN PASSWORD '<password>'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'MYHRMS'")" = 1 ] ||
    as_postgres "CREATE DATABASE \"MYHRMS\" OWNER \"TLOGHRMS\""
for sql in stubs/Oracle.DataAccess/oracle.sql src/Long_Absentee/schema.sql; do
    PGPASSWORD='<password>' PGOPTIONS='-c client_min_messages=warning' \
        psql -q -v ON_ERROR_STOP=1 -h localhost -U TLOGHRMS -d MYHRMS -f "$sql"
done

dotnet build Long_Absentee.slnx -nologo -v quiet

# The mail stand-in answers on the address that the program's App.config names; it logs a first
# line once it listens.
log=$root/stubs/Mail_Service/Mail_Service.log
if ! pgrep -f "$root/stubs/Mail_Service/bin" >/dev/null; then
    nohup mono "$root/stubs/Mail_Service/bin/Debug/net48/Mail_Service.exe" \
        "$(grep -o 'http://localhost[^"]*' src/Long_Absentee/App.config)" "$root/stubs/mail" >"$log" 2>&1 &
fi
for _ in $(seq 50); do
    grep -q '^Mail_Service: ' "$log" && exit 0
    sleep 0.2
done
echo "the mail stand-in did not start: see $log" >&2
exit 1
