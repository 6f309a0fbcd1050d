#!/usr/bin/env bash
# Starts the blob service for the tests: Azurite 3.34.0 (from package-lock.json) on 127.0.0.1.
# Usage: stubs/azurite/start.sh [PORT] [DATA_DIR]
#   PORT      listening port (default 10000)
#   DATA_DIR  workspace folder (default: a new temporary folder)
# The account comes from AZURITE_ACCOUNTS ("name:base64key"); when unset a test account is used.
# Prints KEY=VALUE lines (AZURITE_PID, AZURITE_ACCOUNTS, AZBACKUP_BLOB_ENDPOINT, ...) for eval;
# the PID is also written to DATA_DIR/azurite.pid. Stop it with: kill "$AZURITE_PID".
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
port="${1:-10000}"
location="${2:-$(mktemp -d /tmp/azurite.XXXXXX)}"
mkdir -p "$location"

# Test account: name azbackuptest, key = base64 of "azbackup-test-account-key".
export AZURITE_ACCOUNTS="${AZURITE_ACCOUNTS:-azbackuptest:YXpiYWNrdXAtdGVzdC1hY2NvdW50LWtleQ==}"

if [ ! -x "$here/node_modules/.bin/azurite-blob" ]; then
  (cd "$here" && npm ci --no-audit --no-fund >&2)
fi

nohup "$here/node_modules/.bin/azurite-blob" \
  --blobHost 127.0.0.1 --blobPort "$port" --disableTelemetry \
  --location "$location" --skipApiVersionCheck --loose \
  >"$location/azurite.log" 2>&1 &
pid=$!
echo "$pid" >"$location/azurite.pid"

# Wait until the port answers (up to 30 s).
for _ in $(seq 1 300); do
  if ! kill -0 "$pid" 2>/dev/null; then
    echo "azurite exited; see $location/azurite.log" >&2
    cat "$location/azurite.log" >&2
    exit 1
  fi
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    account="${AZURITE_ACCOUNTS%%:*}"
    echo "AZURITE_PID=$pid"
    echo "AZURITE_DIR=$location"
    echo "AZURITE_ACCOUNTS=$AZURITE_ACCOUNTS"
    echo "AZBACKUP_BLOB_ENDPOINT='http://127.0.0.1:$port/{0}'"
    echo "AZURITE_CONNECTION_STRING=\"DefaultEndpointsProtocol=http;AccountName=$account;AccountKey=${AZURITE_ACCOUNTS#*:};BlobEndpoint=http://127.0.0.1:$port/$account\""
    exit 0
  fi
  sleep 0.1
done
echo "azurite did not answer on 127.0.0.1:$port; see $location/azurite.log" >&2
kill "$pid" 2>/dev/null || true
exit 1
