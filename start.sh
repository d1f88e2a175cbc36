#!/usr/bin/env bash
# Usage: ./start.sh [port 8080] [web root src/] [FastCGI port 9000]: serves the built site, creating its database if missing.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}; root=$(realpath "${2:-$here/src}"); fcgi=${3:-9000}
[ -f "$root/App_Data/ClothMarket.db" ] || sqlite3 "$root/App_Data/ClothMarket.db" < "$root/App_Data/schema.sql"
run=$(mktemp -d)
sed "s|PORT|$port|; s|ROOT|$root|; s|FCGI|$fcgi|" "$here/nginx.conf" > "$run/nginx.conf"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:"$fcgi" &
nginx -p "$run" -c "$run/nginx.conf" -g 'daemon off;' &
wait
