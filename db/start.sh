#!/bin/bash
# Starts a throw-away PostgreSQL 15 cluster for MP2003, creates the database mp2003 with the
# schema src/Schema/mp2003.sql (plus any SQL files given as arguments, loaded in order) and
# prints the connection string on stdout, so that
#     eval "$(db/start.sh)"
# sets MP2003_CONNECTION. Everything else goes to stderr. Run as root (initdb and pg_ctl run as
# the postgres user). A cluster left by an earlier run is stopped and replaced.
#   MP2003_PGDIR   cluster directory (default /tmp/mp2003-pg)
#   MP2003_PGPORT  port on 127.0.0.1 (default 55432)
set -euo pipefail

# Keep stdout for the final export line only.
exec 3>&1 1>&2

PGBIN=/usr/lib/postgresql/15/bin
PGDIR="${MP2003_PGDIR:-/tmp/mp2003-pg}"
PGPORT="${MP2003_PGPORT:-55432}"
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
SCHEMA="$HERE/../src/Schema/mp2003.sql"
MARKER=".mp2003-cluster"

die() { echo "start.sh: $*" >&2; exit 1; }

[ "$(id -u)" -eq 0 ] || die "run as root (initdb and pg_ctl are run as the postgres user through su)"
[[ "$PGPORT" =~ ^[0-9]+$ ]] || die "MP2003_PGPORT must be a port number, not '$PGPORT'"
[ -f "$SCHEMA" ] || die "schema not found: $SCHEMA"
for f in "$@"; do [ -f "$f" ] || die "SQL file not found: $f"; done

# PostgreSQL 15 binaries.
if [ ! -x "$PGBIN/initdb" ]; then
    echo "Installing PostgreSQL (Debian package postgresql)..."
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends postgresql </dev/null
    [ -x "$PGBIN/initdb" ] || die "$PGBIN/initdb is still missing after installing postgresql"
fi
id postgres >/dev/null 2>&1 || die "the postgres user does not exist"

# Runs a command line as postgres; arguments are quoted for the inner shell.
as_postgres() {
    su postgres -s /bin/bash -c "$(printf '%q ' "$@")" </dev/null 3>&-
}

# A cluster from an earlier run: stop it and remove its directory.
if [ -e "$PGDIR" ]; then
    if [ -d "$PGDIR" ] && [ -f "$PGDIR/$MARKER" ]; then
        if [ -f "$PGDIR/data/postmaster.pid" ]; then
            echo "Stopping the earlier cluster in $PGDIR..."
            as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" -m fast -w stop || true
            # A server still running must not lose its directory.
            if [ -f "$PGDIR/data/postmaster.pid" ]; then
                pid="$(head -n 1 "$PGDIR/data/postmaster.pid")"
                if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
                    die "the earlier server (pid $pid) did not stop"
                fi
            fi
        fi
        rm -rf "$PGDIR"
    elif [ -d "$PGDIR" ] && [ -z "$(ls -A "$PGDIR")" ]; then
        rmdir "$PGDIR"
    else
        die "$PGDIR exists and is not a cluster made by this script; choose another MP2003_PGDIR"
    fi
fi

mkdir -p "$PGDIR"
touch "$PGDIR/$MARKER"
chown postgres:postgres "$PGDIR"
chmod 700 "$PGDIR"
as_postgres test -w "$PGDIR" || die "the postgres user cannot reach $PGDIR (a parent directory is closed to it)"

echo "Creating the cluster in $PGDIR..."
as_postgres "$PGBIN/initdb" -D "$PGDIR/data" -U postgres -A trust -E UTF8 --locale=C --no-sync >/dev/null

mkdir -p "$PGDIR/sock"
chown postgres:postgres "$PGDIR/sock"
cat >> "$PGDIR/data/postgresql.conf" <<CONF

# MP2003 throw-away cluster
listen_addresses = '127.0.0.1'
port = $PGPORT
unix_socket_directories = '$PGDIR/sock'
fsync = off
synchronous_commit = off
full_page_writes = off
max_connections = 300
CONF

echo "Starting PostgreSQL on 127.0.0.1:$PGPORT..."
if ! as_postgres "$PGBIN/pg_ctl" -D "$PGDIR/data" -l "$PGDIR/server.log" -w -t 60 start >/dev/null; then
    tail -n 20 "$PGDIR/server.log" >&2 || true
    die "the server did not start (see $PGDIR/server.log)"
fi

psql_run() {
    "$PGBIN/psql" -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PGPORT" -U postgres "$@" </dev/null 3>&-
}

psql_run -d postgres -c "CREATE DATABASE mp2003"
echo "Loading $SCHEMA..."
psql_run -d mp2003 -f "$SCHEMA"
for f in "$@"; do
    echo "Loading $f..."
    psql_run -d mp2003 -f "$f"
done

echo "PostgreSQL is ready; stop it with db/stop.sh."
echo "export MP2003_CONNECTION=\"Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=mp2003\"" >&3
