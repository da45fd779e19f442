#!/usr/bin/env bash
# Starts the monitoring agent in console mode with the stand-ins it talks to, all on 127.0.0.1:
#   the cloud API on 18200 and the sink API on 18201 (stubs/CloudSinkServer, seeded with this machine's unit),
#   the unit's internal switch on 18180 (stubs/SwitchServer) and the MPRO switch console on 18181 (stubs/MproSwitch).
# The web API and dashboard answer on https://localhost:18128/ (a self-signed certificate, made once by https-cert.sh).
# Builds first when a build is missing or older than the sources. Ctrl+C stops the agent, then the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
AGENT_DIR=Valrator.Monitor.MonitorAgent
AGENT=$AGENT_DIR/bin/Debug/net48/Valrator.Monitor.MonitorAgent.exe
CLOUDSINK=stubs/CloudSinkServer/bin/Debug/net48/CloudSinkServer.exe
SWITCH=stubs/SwitchServer/bin/Debug/net48/SwitchServer.exe
MPRO=stubs/MproSwitch/bin/Debug/net48/MproSwitch.exe
CLOUD_PORT=18200 SINK_PORT=18201 SWITCH_PORT=18180 MPRO_PORT=18181

if [ ! -f "$AGENT" ] || [ ! -f "$CLOUDSINK" ] || [ ! -f "$SWITCH" ] || [ ! -f "$MPRO" ] ||
   [ -n "$(find Valrator.* stubs \( -name '*.cs' -o -name '*.csproj' -o -name '*.config' -o -name '*.json' \) \
           -not -path '*/bin/*' -not -path '*/obj/*' -newer "$AGENT" -print -quit)" ]; then
  for project in $AGENT_DIR/Valrator.Monitor.MonitorAgent.csproj stubs/CloudSinkServer/CloudSinkServer.csproj \
                 stubs/SwitchServer/SwitchServer.csproj stubs/MproSwitch/MproSwitch.csproj; do
    dotnet build "$project" -nologo -v q
  done
  touch "$AGENT"
fi

sh https-cert.sh 18128

LOGS=$(dirname "$AGENT")/logs
mkdir -p "$LOGS"
pids=()
trap '[ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null || true' EXIT

mono "$CLOUDSINK" $CLOUD_PORT $SINK_PORT $AGENT_DIR/cloudsink-run-seed.json >"$LOGS/cloudsink.log" 2>&1 &
pids+=($!)
# The switch stand-ins serve until their input ends: they read a pipe that nobody writes to.
fifo=$(mktemp -u)
mkfifo "$fifo"
exec 3<>"$fifo"
rm "$fifo"
mono "$SWITCH" $SWITCH_PORT <&3 3<&- >"$LOGS/switch.log" 2>&1 &
pids+=($!)
mono "$MPRO" $MPRO_PORT <&3 3<&- >"$LOGS/mpro-switch.log" 2>&1 &
pids+=($!)
exec 3<&-

for port in $SINK_PORT $SWITCH_PORT $MPRO_PORT; do
  for _ in $(seq 1 60); do
    (exec 9<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
    sleep 0.5
  done
done
echo "Stand-ins on 127.0.0.1: cloud $CLOUD_PORT, sink $SINK_PORT, switch $SWITCH_PORT, MPRO console $MPRO_PORT (output in $LOGS)"

mono "$AGENT" -console
