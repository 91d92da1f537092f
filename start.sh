#!/usr/bin/env bash
# Starts the PickUp web API replacement on loopback, points the app at it and runs the app on the Android
# stand-in in this terminal. PICKUP_SEED names another seed file; PICKUP_DATA the app's data folder.
set -euo pipefail
cd "$(dirname "$0")"
url=http://127.0.0.1:5080
export PICKUP_DATA="${PICKUP_DATA:-$HOME/.pelsalio-pickup}"

dotnet build -v q -nologo stubs/Launcher/Launcher.csproj >&2
dotnet build -v q -nologo stubs/PickUpServer/PickUpServer.csproj >&2
dotnet stubs/PickUpServer/bin/Debug/net10.0/PickUpServer.dll --urls "$url" ${PICKUP_SEED:+--seed "$PICKUP_SEED"} >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null "$url/api/Transporters"; do
    kill -0 $server 2>/dev/null || { echo "PickUpServer did not start" >&2; exit 1; }
    sleep 0.2
done

# The app's API URL preference.
mkdir -p "$PICKUP_DATA"
python3 - "$PICKUP_DATA/preferences.json" "$url" <<'PY'
import json, os, sys
path, url = sys.argv[1:]
prefs = json.load(open(path)) if os.path.exists(path) else {}
prefs["ApiUrl"] = url
json.dump(prefs, open(path, "w"))
PY

dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
