#!/bin/sh
# Starts a Tx and a Rx on this machine (as root, after the build), each in network, mount and pid namespaces of its
# own with its own /rw and /tmp, joined by two veth pairs as the device's two wired ports:
#   eth0: Tx 198.51.100.1/24, Rx 198.51.100.2/24;  eth1: Tx 10.0.0.100/24, Rx 10.0.0.202/24 (the point-to-point
#   addresses the programs name: the Tx's second port, and the Rx's second port that offers point-to-point).
# In each side's namespaces, as on the device, the system's web server (Debian's nginx, nginx.conf) serves 443 and 80
# in front of the program's web API on 127.0.0.1:8080; in the Tx's, its UPnP service (stubs/upnp) answers too. The Rx runs under Xvfb as its
# README start does; with the argument p2p, its SSDP searches on the second port instead of loopback, as a Rx cabled
# straight to a Tx. Their logs come out here, each line marked tx: or rx:. Ctrl-C stops both.
# Reach a side with `nsenter -t <pid> -n -m -p <command>`, the pids printed at start.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
case ${1:-} in
tx|rx)
    # Inside one side's namespaces: its ports, its /rw and /tmp, the device's folders (device-folders.sh), then its program.
    ip link set lo up
    ip addr add "$2" dev eth0 && ip addr add "$3" dev eth1 && ip link set eth0 up && ip link set eth1 up
    # A checkout under /tmp stays in sight: it is moved aside while the side's own /tmp is mounted, then back.
    mount -t tmpfs none /rw && mkdir -p /rw/config /rw/firmware /rw/checkout && mount --bind "$root" /rw/checkout
    mount -t tmpfs none /tmp && mkdir -p "$root" && mount --move /rw/checkout "$root" && rmdir /rw/checkout
    "$root/device-folders.sh"
    export PATH="$root/stubs/connman:$PATH"
    # The unit's physical events (stubs/xmsl): each side follows its own file, the one named with .tx or .rx added.
    [ -z "${XMSL_STANDIN_EVENTS:-}" ] || export XMSL_STANDIN_EVENTS="$XMSL_STANDIN_EVENTS.$1"
    openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=$1 -days 365 -keyout /tmp/nginx.key -out /tmp/nginx.crt 2>/dev/null
    nginx -c "$here/nginx.conf"
    if [ "$1" = rx ]; then
        cd "$root/Solnerel.Rx/bin/Debug/net10.0"
        # SSDP on loopback, as the README's start, but with p2p: then on the second port, as a Rx cabled to a Tx.
        [ "${4:-}" = p2p ] && ip route add 239.255.255.250 dev eth1 || export MONO_UPNP_SSDP_ADDRESS=127.0.0.1
        XMSL_STANDIN_BOARD=rx exec xvfb-run -a dotnet Solnerel.Rx.dll
    fi
    (until serial=$(sed -n 's/^\(Fallback\)\{0,1\}SerialNumber=//p' /rw/firmware/info3.gg 2>/dev/null | grep .); do sleep 1; done
     exec "$root/stubs/upnp/upnpd" urn:schemas-upnp-org:device:mono-upnp-solnerel-tx-device:1.1 "$serial") &
    cd "$root/Solnerel.Tx/bin/Debug/net10.0"
    exec dotnet Solnerel.Tx.dll
esac
# Each side's first process holds its namespaces; killing it ends all of that side.
unshare -n -m -p -f --mount-proc sleep infinity & txholder=$!
unshare -n -m -p -f --mount-proc sleep infinity & rxholder=$!
sleep 0.5
tx=$(cat /proc/$txholder/task/$txholder/children) rx=$(cat /proc/$rxholder/task/$rxholder/children)
trap 'kill -KILL $tx $rx; wait' EXIT
trap 'exit 130' INT TERM
echo "Tx namespaces: $tx  Rx namespaces: $rx"
ip link add eth0 netns $tx address 02:00:00:00:00:11 type veth peer name eth0 netns $rx address 02:00:00:00:00:21
ip link add eth1 netns $tx address 02:00:00:00:00:12 type veth peer name eth1 netns $rx address 02:00:00:00:00:22
nsenter -t $tx -n -m -p "$here/run-rx-tx.sh" tx 198.51.100.1/24 10.0.0.100/24 2>&1 | sed -u 's/^/tx: /' &
nsenter -t $rx -n -m -p "$here/run-rx-tx.sh" rx 198.51.100.2/24 10.0.0.202/24 ${1:-} 2>&1 | sed -u 's/^/rx: /' &
wait
