#!/bin/sh
# Starts a Tx and a Rx on this machine (as root, after the build), each in network, mount and pid namespaces of its
# own with its own /rw and /tmp, joined by two veth pairs as the device's two wired ports:
#   eth0: Tx 198.51.100.1/24, Rx 198.51.100.2/24;  eth1: Tx 10.0.0.100/24, Rx 10.0.0.99/24 (point-to-point).
# In the Tx's namespaces, as on the device, the system's web server (Debian's nginx, nginx.conf) serves 443 and 80 in
# front of the Tx's web API on 127.0.0.1:8080, and its UPnP service answers the Rx's scan. The Rx runs under Xvfb as
# its README start does. Their logs come out here, each line marked tx: or rx:. Ctrl-C stops both.
# Reach a side with `nsenter -t <pid> -n -m -p <command>`, the pids printed at start.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
case ${1:-} in
tx|rx)
    # Inside one side's namespaces: its ports, its /rw and /tmp, then its program.
    ip link set lo up
    ip addr add "$2" dev eth0 && ip addr add "$3" dev eth1 && ip link set eth0 up && ip link set eth1 up
    mount -t tmpfs none /rw && mkdir -p /rw/config /rw/firmware && mount -t tmpfs none /tmp
    export PATH="$root/stubs/connman:$PATH"
    if [ "$1" = rx ]; then
        cd "$root/006_SolnerelRx/bin/Debug/net10.0"
        XMSL_STANDIN_BOARD=rx MONO_UPNP_SSDP_ADDRESS=127.0.0.1 exec xvfb-run -a dotnet Solnerel.Rx.dll
    fi
    openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=tx -days 365 -keyout /tmp/nginx.key -out /tmp/nginx.crt 2>/dev/null
    nginx -c "$here/nginx.conf"
    # The device's UPnP service, as far as the Rx's scan asks it: a unicast M-SEARCH on 11900 is answered with this
    # unit's serial number (the one the Tx keeps in /rw/firmware) and address.
    (urn=urn:schemas-upnp-org:device:mono-upnp-solnerel-tx-device:1.1
     until serial=$(sed -n 's/^\(Fallback\)\{0,1\}SerialNumber=//p' /rw/firmware/info3.gg 2>/dev/null | grep .); do sleep 1; done
     printf 'HTTP/1.1 200 OK\r\nST: %s\r\nEXT:\r\nUSN: uuid:%s::%s\r\nLOCATION: http://%s/\r\n\r\n' \
         $urn "$serial" $urn "${2%/*}" >/tmp/ssdp-answer
     exec socat UDP4-RECVFROM:11900,fork SYSTEM:'head -c 1 >/dev/null; cat /tmp/ssdp-answer') &
    cd "$root/009_SolnerelTx/bin/Debug/net10.0"
    exec dotnet Solnerel.Tx.dll
esac
# Each side's first process holds its namespaces; killing it ends all of that side.
unshare -n -m -p -f --mount-proc sleep infinity & txholder=$!
unshare -n -m -p -f --mount-proc sleep infinity & rxholder=$!
sleep 0.5
tx=$(pgrep -P $txholder) rx=$(pgrep -P $rxholder)
trap 'kill -KILL $tx $rx; wait' EXIT
trap 'exit 130' INT TERM
echo "Tx namespaces: $tx  Rx namespaces: $rx"
ip link add eth0 netns $tx address 02:00:00:00:00:11 type veth peer name eth0 netns $rx address 02:00:00:00:00:21
ip link add eth1 netns $tx address 02:00:00:00:00:12 type veth peer name eth1 netns $rx address 02:00:00:00:00:22
nsenter -t $tx -n -m -p "$here/run-rx-tx.sh" tx 198.51.100.1/24 10.0.0.100/24 2>&1 | sed -u 's/^/tx: /' &
nsenter -t $rx -n -m -p "$here/run-rx-tx.sh" rx 198.51.100.2/24 10.0.0.99/24 2>&1 | sed -u 's/^/rx: /' &
wait
