#!/bin/bash
# Builds the stand-ins, starts PostgreSQL, fastcgi-mono-server4 and nginx, and serves the site on 127.0.0.1:8080.
#   ./run.sh        serves it until Ctrl-C
#   ./run.sh test   serves it while the tests run, then stops
set -e
cd "$(dirname "$0")"
dotnet build BackEnd.csproj -nologo -v q
service postgresql start
su postgres -c "psql -qc \"CREATE ROLE backend LOGIN PASSWORD 'backend'\"" 2>/dev/null || true
if su postgres -c "psql -qc 'CREATE DATABASE backend OWNER backend'" 2>/dev/null; then
    PGPASSWORD=backend psql -q -h 127.0.0.1 -U backend -d backend -f src/App_Data/schema.sql
fi
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf &
timeout 300 bash -c "until curl -sfo /dev/null http://127.0.0.1:8080/BillingInfo.aspx; do sleep 1; done"
echo "Serving http://127.0.0.1:8080/BillingInfo.aspx"
if [ "$1" = test ]; then dotnet test tests; else wait; fi
