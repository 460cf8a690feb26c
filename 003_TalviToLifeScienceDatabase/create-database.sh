#!/bin/bash
# Creates the LifeScience audit database on the local PostgreSQL 15 (Debian's postgresql):
# starts the cluster, makes the role and database (default talvito / talvito / lifescience)
# and applies LifeScienceSchema.sql. Run as root.
set -e
user=${1:-talvito}; password=${2:-talvito}; database=${3:-lifescience}
cd "$(dirname "$0")"
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
su postgres -c "psql -q" <<SQL
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$user') THEN
    CREATE ROLE $user LOGIN PASSWORD '$password';
  END IF;
END \$\$;
SQL
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$database'\"" | grep -q 1 \
    || su postgres -c "createdb -O $user $database"
PGPASSWORD=$password psql -q -h localhost -U "$user" -d "$database" -f LifeScienceSchema.sql
