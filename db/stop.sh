#!/bin/bash
# Stops the throw-away cluster started by db/start.sh and removes its directory.
#   MP2003_PGDIR   cluster directory (default /tmp/mp2003-pg)
set -euo pipefail

PGBIN=/usr/lib/postgresql/15/bin
PGDIR="${MP2003_PGDIR:-/tmp/mp2003-pg}"
MARKER=".mp2003-cluster"

die() { echo "stop.sh: $*" >&2; exit 1; }

if [ ! -e "$PGDIR" ]; then
    echo "No cluster in $PGDIR." >&2
    exit 0
fi
[ -f "$PGDIR/$MARKER" ] || die "$PGDIR is not a cluster made by db/start.sh; left as it is"

if [ -f "$PGDIR/data/postmaster.pid" ]; then
    echo "Stopping the cluster in $PGDIR..." >&2
    su postgres -s /bin/bash -c "$(printf '%q ' "$PGBIN/pg_ctl" -D "$PGDIR/data" -m fast -w stop)" </dev/null >&2 || true
    # A server still running after pg_ctl stop must not lose its directory.
    if [ -f "$PGDIR/data/postmaster.pid" ]; then
        pid="$(head -n 1 "$PGDIR/data/postmaster.pid")"
        if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
            die "the server (pid $pid) did not stop"
        fi
    fi
fi

rm -rf "$PGDIR"
echo "Removed $PGDIR." >&2
