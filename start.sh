#!/usr/bin/env bash
# Starts MariaDB, loads the database from db/ when it isn't there (afresh with FRESH=1), starts the
# SQL Server stand-in on the port that src/Web.config names, and the web host. ./stop.sh stops what this started.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p .run
listening() { for _ in $(seq 100); do (exec 3<>"/dev/tcp/${1%:*}/${1##*:}") 2>/dev/null && return; sleep 0.2; done; }
if ! mysqladmin ping --silent 2>/dev/null; then
  service mariadb start >/dev/null
  touch .run/mariadb
fi
if [ -n "${FRESH:-}" ] || ! mariadb -e "USE Warfarin" 2>/dev/null; then
  mariadb -e "DROP DATABASE IF EXISTS Warfarin; CREATE DATABASE Warfarin;
    CREATE USER IF NOT EXISTS warfarin@localhost IDENTIFIED BY 'warfarin'; GRANT ALL ON Warfarin.* TO warfarin@localhost;"
  cat db/schema.sql db/sample.sql | mariadb Warfarin
fi

port=$(sed -n 's/.*Data Source=127.0.0.1,\([0-9]*\);.*/\1/p' src/Web.config)
dotnet build stubs/SqlServer -v q -nologo >/dev/null
nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$port" >.run/sqlserver.log 2>&1 &
echo $! >.run/sqlserver.pid
listening "127.0.0.1:$port"

# the web host: Mono's FastCGI server with src/ as the application's root, behind nginx
dotnet build src -v q -nologo >/dev/null
fastcgi=$(sed -n 's/.*fastcgi_pass \(.*\);/\1/p' nginx.conf)
nohup fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=tcp:"$fastcgi" >.run/fastcgi.log 2>&1 &
echo $! >.run/fastcgi.pid
listening "$fastcgi"
nginx -p "$PWD" -c nginx.conf
echo "Open http://$(sed -n 's/.*listen \(.*\);/\1/p' nginx.conf)/SuccessWarfarinWeb_UI/DoseList.aspx?PatientID=1&FullName=John%20Brown"
