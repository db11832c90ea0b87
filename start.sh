#!/usr/bin/env bash
# Sets the site going on this machine: installs what it lacks, builds, sets up the database and starts the servers.
# The page is then at http://127.0.0.1:8080/Admin/BL/StartFitEmail.aspx
set -e
cd "$(dirname "$0")"
site=$(pwd)

if ! type -P mcs fastcgi-mono-server4 nginx pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light postgresql-15
fi

dotnet build src
mcs -out:fitSendEmail.exe stubs/fitSendEmail.cs

pg_ctlcluster 15 main start || true
sql() { runuser -u postgres -- psql -qAtc "$1"; }
[ -n "$(sql "select 1 from pg_roles where rolname = 'fitemail'")" ] || sql "create role fitemail login password 'fitemail'"
[ -n "$(sql "select 1 from pg_database where datname = 'fitemail'")" ] || sql "create database fitemail owner fitemail"
PGPASSWORD=fitemail psql -h 127.0.0.1 -U fitemail -d fitemail -qf schema.sql

fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > fastcgi.log 2>&1 &
echo $! > fastcgi.pid
nginx -p "$site" -c nginx.conf
for i in {1..60}; do (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null && break; sleep 1; done
