#!/usr/bin/env bash
# Starts MariaDB, loads the database from db/ when it isn't there (afresh with FRESH=1), and starts the
# SQL Server stand-in on the port that src/Web.config names. ./stop.sh stops what this started.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p .run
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
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
