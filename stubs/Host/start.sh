#!/bin/bash
# Starts the program: the storage emulator (azurite), the server stand-in (its lines, e.g. the
# codes and mails it would send, show with "[server] ") and the app on the headless phone with
# its text driver on this terminal. Options go to the phone: see `bash stubs/Host/start.sh --help`.
set -e
cd "$(dirname "$0")/../.."
export ZALTAZO_URL=${ZALTAZO_URL:-http://127.0.0.1:5080/}
[ -x stubs/azurite/node_modules/.bin/azurite-blob ] || npm ci --prefix stubs/azurite --no-audit --no-fund >/dev/null
dotnet build stubs/Server -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Host -nologo -v q -clp:ErrorsOnly
stubs/azurite/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --silent \
    --location "${AZURITE_LOCATION:-/tmp/zaltazo-azurite}" --skipApiVersionCheck --disableTelemetry &
azurite=$!
trap 'kill $server $azurite 2>/dev/null' EXIT
until curl -s -o /dev/null http://127.0.0.1:10000/; do kill -0 $azurite; sleep 0.3; done
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "${ZALTAZO_URL%/}" > >(sed -u 's/^/[server] /') 2>&1 &
server=$!
until curl -s -o /dev/null "$ZALTAZO_URL"; do kill -0 $server; sleep 0.3; done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll "$@"
