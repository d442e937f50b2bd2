#!/bin/bash
# Stops the throw-away cluster started by db/start.sh and removes its directory.
#   MP2003_PGDIR   cluster directory (default /tmp/mp2003-pg)
set -uo pipefail

PGDIR="${MP2003_PGDIR:-/tmp/mp2003-pg}"

if [ -f "$PGDIR/data/postmaster.pid" ]; then
    echo "Stopping the cluster in $PGDIR..." >&2
    su postgres -s /bin/bash -c "$(printf '%q ' /usr/lib/postgresql/15/bin/pg_ctl -D "$PGDIR/data" -m fast -w stop)" </dev/null >&2
fi
rm -rf "$PGDIR"
