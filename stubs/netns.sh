#!/usr/bin/env bash
# Runs CMD inside the project's own network namespaces, so that DeviceSearcher's broadcasts never
# reach this machine's network: two namespaces joined by a veth pair on 198.51.100.0/24, the device
# stand-in (stubs/device.py) in one, CMD in the other with the win32 stand-in (stubs/win32.c)
# preloaded. Needs root.  Usage: stubs/netns.sh CMD [ARG...]
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
host=cylalio-host
device=cylalio-device

cleanup() {
    if ip netns list | grep -qw "$device"; then
        ip netns pids "$device" | xargs -r kill 2>/dev/null || true
        ip netns del "$device"
    fi
    if ip netns list | grep -qw "$host"; then
        ip netns del "$host"
    fi
}
cleanup
trap cleanup EXIT

if [ ! "$stubs/win32.so" -nt "$stubs/win32.c" ]; then
    gcc -shared -fPIC -O2 -o "$stubs/win32.so" "$stubs/win32.c" -ldl
fi

ip netns add "$host"
ip netns add "$device"
ip link add veth-host netns "$host" type veth peer name veth-device netns "$device"
ip -n "$host" addr add 198.51.100.1/24 dev veth-host
ip -n "$device" addr add 198.51.100.2/24 dev veth-device
for ns in "$host" "$device"; do
    ip -n "$ns" link set lo up
done
ip -n "$host" link set veth-host up
ip -n "$device" link set veth-device up

ip netns exec "$device" python3 "$stubs/device.py" &
for _ in $(seq 50); do
    ip netns exec "$device" ss -uln | grep -q ':9041 ' && break
    sleep 0.1
done

ip netns exec "$host" env LD_PRELOAD="$stubs/win32.so" CYLALIO_NETNS=1 "$@"
