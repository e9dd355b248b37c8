#!/usr/bin/env bash
# Starts the local stand-ins for Azure in the background and waits until they answer:
# Azurite (blob storage on 127.0.0.1:10000, table storage on 127.0.0.1:10002) holding the two storage accounts of
# stubs/AzureData.config, and AzureStandIn (sign-in and the resource manager on https://localhost:44300), whose
# certificate is written to stubs/.run/localhost.pem for SSL_CERT_FILE. Called again, it restarts both empty.
set -e
cd "$(dirname "$0")"
export AZURITE_ACCOUNTS="imsformstrge4f2a9:E58mwj/qeX/wnnqm6hS9Pi1oU3jUqCaIDwZA5qeQBg0=;imsappstrge4f2a9:tf9BiLSKOavAdZnPZuZTMYgrIBm/gjRatXsXm5/zTxM="
mkdir -p .run
for pidfile in .run/*.pid; do
    [ -f "$pidfile" ] || continue
    kill "$(cat "$pidfile")" 2>/dev/null && tail --pid="$(cat "$pidfile")" -f /dev/null || true
    rm -f "$pidfile" .run/localhost.pem
done
npm ci --no-audit --no-fund --silent
dotnet build AzureStandIn -v q -nologo
nohup node_modules/.bin/azurite --silent --inMemoryPersistence --disableTelemetry --blobHost 127.0.0.1 --tableHost 127.0.0.1 --queueHost 127.0.0.1 > .run/azurite.log 2>&1 < /dev/null &
echo $! > .run/azurite.pid
nohup dotnet AzureStandIn/bin/Debug/net10.0/AzureStandIn.dll --urls https://localhost:44300 --CertFile "$PWD/.run/localhost.pem" > .run/standin.log 2>&1 < /dev/null &
echo $! > .run/standin.pid
for i in $(seq 60); do
    if curl -s -o /dev/null http://127.0.0.1:10000/ && curl -s -o /dev/null http://127.0.0.1:10002/ && [ -s .run/localhost.pem ] \
        && curl -s -o /dev/null --cacert .run/localhost.pem https://localhost:44300/; then
        exit 0
    fi
    sleep 1
done
echo "The stand-ins did not answer: see stubs/.run/azurite.log and stubs/.run/standin.log" >&2
exit 1
