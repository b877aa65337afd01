#!/usr/bin/env bash
# Starts or stops the security store: MariaDB from .db/ on 127.0.0.1:${MARIADB_PORT:-3307} with
# sql_mode=MSSQL, loaded anew from src/Security/Schema.sql, and the SQL Server stand-in on
# 127.0.0.1:${SQLSERVER_PORT:-1433}. Needs a build (build.sh). Usage: ./db.sh start|stop
set -eu
cd "$(dirname "$0")"
dir=$PWD/.db
case "${1:-}" in
start)
    "$0" stop
    rm -rf "$dir" && mkdir -p "$dir"
    mariadb-install-db --no-defaults --datadir="$dir/data" --user="$(whoami)" --auth-root-authentication-method=normal > "$dir/install.log"
    mariadbd --no-defaults --datadir="$dir/data" --socket="$dir/mysql.sock" --pid-file="$dir/mariadb.pid" \
        --bind-address=127.0.0.1 --port="${MARIADB_PORT:-3307}" --sql-mode=MSSQL --user="$(whoami)" > "$dir/mariadb.log" 2>&1 &
    for _ in $(seq 60); do [ -S "$dir/mysql.sock" ] && break; sleep 0.5; done
    mariadb --no-defaults --socket="$dir/mysql.sock" -uroot < src/Security/Schema.sql
    mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "${SQLSERVER_PORT:-1433}" "${MARIADB_PORT:-3307}" > "$dir/sqlserver.log" 2>&1 &
    echo $! > "$dir/sqlserver.pid"
    for _ in $(seq 60); do grep -q Listening "$dir/sqlserver.log" && break; sleep 0.5; done
    ;;
stop)
    for file in "$dir"/*.pid; do
        [ -f "$file" ] || continue
        pid=$(cat "$file")
        kill "$pid" 2> /dev/null || true
        for _ in $(seq 100); do kill -0 "$pid" 2> /dev/null || break; sleep 0.2; done
        rm -f "$file"
    done
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
