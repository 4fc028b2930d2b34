#!/usr/bin/env bash
# Makes sure PostgreSQL 15 runs on this machine with the role that the example's connection
# string names (appsettings.json); installs it when it is missing.
set -euo pipefail
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql-15
fi
[ -d /etc/postgresql/15/main ] || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
su postgres -c "psql -v ON_ERROR_STOP=1 -q" <<'SQL'
SELECT 'CREATE ROLE briraria LOGIN CREATEDB CREATEROLE PASSWORD ''briraria'''
WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'briraria')\gexec
SQL
