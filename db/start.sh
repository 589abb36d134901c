#!/usr/bin/env bash
# Starts a local PostgreSQL on 127.0.0.1:5432 when none answers there (its data in $PGDATA_DIR, or
# else in a new directory under /tmp), then creates the database
# cfe and loads db/schema.sql into it (its tables are created only where they are missing).
set -euo pipefail
cd "$(dirname "$0")"
PATH=$PATH:$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | tail -n 1)
if ! pg_isready -q -h 127.0.0.1 -p 5432 2>/dev/null; then
   if ! command -v initdb >/dev/null; then
      apt-get update -q && apt-get install -y -q postgresql
      PATH=$PATH:$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
   fi
   data=${PGDATA_DIR:-$(mktemp -d /tmp/agentodoscfe-pgdata.XXXXXX)}
   as=()
   if [ "$(id -u)" = 0 ]; then
      id postgres >/dev/null 2>&1 || useradd -r -m postgres
      mkdir -p "$data" && chown postgres "$data"
      as=(runuser -u postgres --)
   fi
   [ -f "$data/PG_VERSION" ] || "${as[@]}" initdb -D "$data" -U postgres -A trust >/dev/null
   "${as[@]}" pg_ctl -D "$data" -l "$data/server.log" -w -o "-h 127.0.0.1 -p 5432 -k $data" start >/dev/null
fi
export PGHOST=127.0.0.1 PGPORT=5432 PGUSER=postgres PGOPTIONS='-c client_min_messages=warning'
psql -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'cfe'" | grep -q 1 || createdb cfe
psql -d cfe -q -v ON_ERROR_STOP=1 -f schema.sql
