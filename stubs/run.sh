#!/usr/bin/env bash
# Starts the stand-ins (the server stand-in on 127.0.0.1, the livekit_ffi stand-in) and the program against them, with
# the program's -newData launch arguments. The server stops when the program exits. Extra arguments go to the program.
set -euo pipefail
cd "$(dirname "$0")/.."
accounts=${ACCOUNTS_PORT:-18130} ai=${AI_PORT:-18131} calls=${CALLS_PORT:-18132}
# The in-app web view loads Apple's sign-in pages from the stand-in server.
export WEBVIEW_HOSTS="appleid.apple.com=http://127.0.0.1:$accounts"

stubs/LiveKit/ffi/build.sh
dotnet build stubs/Server/Server.csproj -nologo -v:q -clp:ErrorsOnly
dotnet build IxvoTia/IxvoTia.csproj -nologo -v:q -clp:ErrorsOnly

dotnet stubs/Server/bin/Debug/net10.0/Server.dll --accounts "$accounts" --ai "$ai" --calls "$calls" &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
  curl -s -o /dev/null "http://127.0.0.1:$accounts/" && break
  sleep 0.1
done

# Without a session bus (as under Xvfb) the program gets one of its own: notifications can be turned on, and the bus
# starts the notification server (dunst) for their banners.
bus=()
[ -n "${DBUS_SESSION_BUS_ADDRESS:-}" ] || bus=(dbus-run-session --)
"${bus[@]}" IxvoTia/bin/Debug/net10.0/IxvoTia -newData -newDataAccountURL "http://127.0.0.1:$accounts" \
  -newDataAIURL "http://127.0.0.1:$ai" -newDataCallsURL "http://127.0.0.1:$calls" "$@"
