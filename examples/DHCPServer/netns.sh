#!/bin/bash
# Makes (up) or removes (down) two network namespaces joined by a veth pair, so that the DHCP
# server and its client talk to each other and never to the machine's own interfaces:
# brv-dhcp-srv holds 10.77.0.1 (the server's Interface in DHCP-Server-Config.xml),
# brv-dhcp-cli holds the client's link, 10.77.0.250. Needs root.
set -e
case "$1" in
  up)
    "$0" down 2>/dev/null || true
    ip netns add brv-dhcp-srv
    ip netns add brv-dhcp-cli
    ip link add brv-dhcp0 type veth peer name brv-dhcp1
    ip link set brv-dhcp0 netns brv-dhcp-srv
    ip link set brv-dhcp1 netns brv-dhcp-cli
    ip -n brv-dhcp-srv addr add 10.77.0.1/24 dev brv-dhcp0
    ip -n brv-dhcp-cli addr add 10.77.0.250/24 dev brv-dhcp1
    for ns in brv-dhcp-srv brv-dhcp-cli; do ip -n $ns link set lo up; done
    ip -n brv-dhcp-srv link set brv-dhcp0 up
    ip -n brv-dhcp-cli link set brv-dhcp1 up
    ;;
  down)
    ip netns del brv-dhcp-srv 2>/dev/null || true
    ip netns del brv-dhcp-cli 2>/dev/null || true
    ;;
  *)
    echo "usage: $0 up|down" >&2; exit 1 ;;
esac
