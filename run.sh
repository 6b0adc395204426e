#!/bin/bash
# bash run.sh start: installs what is missing, starts MariaDB, creates the database, builds and serves the page.
# bash run.sh test:  the same on a fresh database with the test data, then runs the tests.
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
URL=http://127.0.0.1:8080/newProductTopSaleReport.aspx

missing=""
for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server fonts-tlwg-loma-otf; do
    dpkg -s $p >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing
fi

service mariadb start
if [ "$1" = test ]; then
    mysql -e "DROP DATABASE IF EXISTS pos"
fi
if ! mysql -e "USE pos" 2>/dev/null; then
    mysql -e "CREATE DATABASE pos CHARACTER SET utf8mb4; CREATE USER IF NOT EXISTS 'pos'@'localhost' IDENTIFIED BY 'pos'; GRANT ALL ON pos.* TO 'pos'@'localhost';"
    mysql pos < db/schema.sql
fi

dotnet build lib/BackOffice.csproj
dotnet build stubs/WebChart/WebChart.csproj

[ -f /tmp/topsale-nginx.pid ] && kill "$(cat /tmp/topsale-nginx.pid)" 2>/dev/null || true
pkill -f fastcgi-mono-server4 || true
sleep 1
mkdir -p /tmp/topsale-nginx-body /tmp/topsale-nginx-fastcgi
nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 > /tmp/topsale-fastcgi.log 2>&1 &
nginx -p "$ROOT/" -c host/nginx.conf
for i in $(seq 1 60); do
    curl -sf -o /dev/null "$URL" && break
    sleep 2
done

if [ "$1" = test ]; then
    mysql pos < tests/data.sql
    PAGE_URL=$URL dotnet test tests/PageTests.csproj
else
    echo "The page is served at $URL"
fi
