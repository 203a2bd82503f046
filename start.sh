#!/usr/bin/env bash
# Builds Back end and hosts it: Mono's FastCGI server behind nginx.
# HTTP on 127.0.0.1:$HTTP_PORT (8080), HTTPS on 127.0.0.1:$HTTPS_PORT (8443). Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
HTTP_PORT=${HTTP_PORT:-8080}
HTTPS_PORT=${HTTPS_PORT:-8443}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
ROOT=$PWD/src
SCRATCH=${SCRATCH:-$(mktemp -d /tmp/teldelix.XXXXXX)}
export MONO_IOMAP=all

dotnet build src/TeldeLix.csproj -nologo -v q
mkdir -p "$ROOT/App_Data"
[ -f "$ROOT/App_Data/store.xml" ] || cp store.example.xml "$ROOT/App_Data/store.xml"
[ -f "$SCRATCH/server.crt" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
    -keyout "$SCRATCH/server.key" -out "$SCRATCH/server.crt" 2>/dev/null
sed -e "s#@SCRATCH@#$SCRATCH#g" -e "s#@ROOT@#$ROOT#g" -e "s#@HTTP_PORT@#$HTTP_PORT#g" \
    -e "s#@HTTPS_PORT@#$HTTPS_PORT#g" -e "s#@FASTCGI_PORT@#$FASTCGI_PORT#g" nginx.conf > "$SCRATCH/nginx.conf"

fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$SCRATCH/fastcgi.log" 2>&1 &
FASTCGI=$!
nginx -p "$SCRATCH" -c "$SCRATCH/nginx.conf" &
NGINX=$!
trap 'kill $NGINX $FASTCGI 2>/dev/null; wait 2>/dev/null' EXIT INT TERM
echo "Back end on http://127.0.0.1:$HTTP_PORT/ and https://127.0.0.1:$HTTPS_PORT/ (logs in $SCRATCH)"
wait
