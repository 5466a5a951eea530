#!/usr/bin/env bash
# Stand-in for SQL Server: starts a PostgreSQL server on localhost:54329 (data in /var/tmp/invbatchproc-db),
# for README's runs, .ci/run and the tests. Run it as root; it does nothing when the server is already up.
set -e
port=54329
data=/var/tmp/invbatchproc-db
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || { apt-get update; apt-get install -y postgresql; }
bin=$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | tail -n 1)")
"$bin/pg_isready" -q -h localhost -p $port && exit 0
if [ ! -d $data ]; then
  install -d -o postgres $data
  su postgres -c "$bin/initdb -A trust -U postgres -D $data" >/dev/null
fi
su postgres -c "$bin/pg_ctl -D $data -o '-p $port -k /tmp -c listen_addresses=localhost' -l $data/log -w start"
