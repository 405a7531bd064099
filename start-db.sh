#!/usr/bin/env bash
# Starts this machine's PostgreSQL, creates the role and the database valrelio_workflow where they
# are missing, and loads the schema. src/dataservice.json points the library at them.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v pg_lsclusters > /dev/null; then
    apt-get update
    apt-get install -y postgresql
fi

read -r version cluster port rest < <(pg_lsclusters -h | head -n 1)
if ! pg_isready -q -p "$port"; then
    # A machine restored from a snapshot can keep the socket lock of a server that no longer runs,
    # and its PID may now be another process's, which blocks the start.
    lock="/var/run/postgresql/.s.PGSQL.$port.lock"
    if [ -f "$lock" ] && ! ps -p "$(head -n 1 "$lock")" -o comm= | grep -q postgres; then
        rm -f "$lock" "/var/run/postgresql/.s.PGSQL.$port"
    fi
    pg_ctlcluster "$version" "$cluster" start
fi

as_postgres() {
    runuser -u postgres -- psql -q -p "$port" -v ON_ERROR_STOP=1 -tAc "$1"
}
if [ -z "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname='valrelio'")" ]; then
    as_postgres "CREATE ROLE valrelio LOGIN PASSWORD 'valrelio'"
fi
if [ -z "$(as_postgres "SELECT 1 FROM pg_database WHERE datname='valrelio_workflow'")" ]; then
    as_postgres "CREATE DATABASE valrelio_workflow OWNER valrelio"
fi
PGPASSWORD=valrelio psql -q -h localhost -p "$port" -U valrelio -d valrelio_workflow -v ON_ERROR_STOP=1 \
    -c "SET client_min_messages=warning" -f src/schema.sql
