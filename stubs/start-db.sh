#!/usr/bin/env bash
# Stand-in for SQL Server: starts a PostgreSQL server on localhost:54329 for README's runs, .ci/run and the tests.
# Run it as root; it does nothing when the server is already up. Each start makes a new data folder
# /var/tmp/invbatchproc-db.*, so a folder or lock file left by a server of another run is never reused.
set -e
port=54329
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || { apt-get update; apt-get install -y postgresql; }
bin=$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | tail -n 1)")
"$bin/pg_isready" -q -h localhost -p $port && exit 0
data=$(mktemp -d /var/tmp/invbatchproc-db.XXXXXX)
chown postgres $data
su postgres -c "$bin/initdb -A trust -U postgres -D $data" >/dev/null
su postgres -c "$bin/pg_ctl -D $data -o '-p $port -k $data -c listen_addresses=localhost' -l $data/log -w start"
