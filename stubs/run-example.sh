#!/usr/bin/env bash
# Starts a socat cable and a stand-in for each of the three devices, runs the example against
# their host ends, and stops them after.
set -eu
cd "$(dirname "$0")/.."
dotnet build stubs --nologo -v q
dotnet build example --nologo -v q
dir=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$dir"' EXIT
for device in sensor table tunnel; do
  socat pty,raw,echo=0,link="$dir/$device-host" pty,raw,echo=0,link="$dir/$device-device" &
done
for device in sensor table tunnel; do
  while [ ! -e "$dir/$device-host" ] || [ ! -e "$dir/$device-device" ]; do sleep 0.1; done
  dotnet stubs/bin/Debug/net10.0/Stubs.dll "$device" "$dir/$device-device" &
done
sleep 2
dotnet example/bin/Debug/net10.0/Example.dll "$dir/sensor-host" "$dir/table-host" "$dir/tunnel-host"
