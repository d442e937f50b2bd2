#!/bin/bash
# Starts a throw-away PostgreSQL 15 cluster for MP2003, creates the database mp2003 with the
# schema src/Schema/mp2003.sql (plus any SQL files given as arguments, loaded in order) and
# prints the connection string on stdout, so that
#     eval "$(db/start.sh)"
# sets MP2003_CONNECTION. Everything else goes to stderr. Run as root: initdb and pg_ctl run as
# the postgres user. A cluster left by an earlier run is stopped and replaced.
#   MP2003_PGDIR   cluster directory (default /tmp/mp2003-pg)
#   MP2003_PGPORT  port on 127.0.0.1 (default 55432)
set -euo pipefail

# Keep stdout for the final export line only.
exec 3>&1 1>&2

PGBIN=/usr/lib/postgresql/15/bin
PGDIR="${MP2003_PGDIR:-/tmp/mp2003-pg}"
PGPORT="${MP2003_PGPORT:-55432}"
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"

if [ ! -x "$PGBIN/initdb" ]; then
    echo "Installing PostgreSQL (Debian package postgresql)..."
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends postgresql </dev/null
fi

# Runs a command as postgres; fd 3 is closed so that the server does not hold the caller's
# captured stdout open.
as_postgres() {
    su postgres -s /bin/bash -c "$(printf '%q ' "$@")" </dev/null 3>&-
}
psql_run() {
    "$PGBIN/psql" -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PGPORT" -U postgres "$@" </dev/null 3>&-
}

"$HERE/stop.sh" 3>&-
mkdir -p "$PGDIR/sock"
chown -R postgres:postgres "$PGDIR"
chmod 700 "$PGDIR"

echo "Creating the cluster in $PGDIR..."
as_postgres "$PGBIN/initdb" -D "$PGDIR/data" -U postgres -A trust -E UTF8 --locale=C --no-sync >/dev/null
cat >> "$PGDIR/data/postgresql.conf" <<CONF

# MP2003 throw-away cluster
listen_addresses = '127.0.0.1'
port = $PGPORT
unix_socket_directories = '$PGDIR/sock'
fsync = off
synchronous_commit = off
full_page_writes = off
CONF

echo "Starting PostgreSQL on 127.0.0.1:$PGPORT..."
as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" -l "$PGDIR/server.log" -w -t 60 start >/dev/null

psql_run -d postgres -c "CREATE DATABASE mp2003"
for f in "$HERE/../src/Schema/mp2003.sql" "$@"; do
    echo "Loading $f..."
    psql_run -d mp2003 -f "$f"
done

echo "PostgreSQL is ready; stop it with db/stop.sh."
echo "export MP2003_CONNECTION=\"Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=mp2003\"" >&3
