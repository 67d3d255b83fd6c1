#!/bin/sh
# Stand-in for the device's configure_syslog_server.sh (a script of the device's system, not here), put in
# /usr/local/bin by runs and tests inside their own mount namespace only. It sends nothing anywhere.
# Usage: configure_syslog_server.sh [--ipv6] --server-ip|--server-hostname ADDRESS [--server-port PORT] [--bsd]
# [--rule any LEVEL CATEGORY], or -d to disable the remote server. It writes the settings to
# /rw/config/syslog-ng/server.conf, key=value a line, as readconfig_syslog_server.sh prints them; -d removes it.
conf=/rw/config/syslog-ng/server.conf
mkdir -p "${conf%/*}" || exit 1
address= port=514 ipv6=0 bsd=0 rule=
while [ $# -gt 0 ]; do
    case "$1" in
        -d) rm -f "$conf"; exit ;;
        --server-ip|--server-hostname) address=$2; shift ;;
        --server-port) port=$2; shift ;;
        --ipv6) ipv6=1 ;;
        --bsd) bsd=1 ;;
        --rule) rule="$2 $3 $4"; shift 3 ;;
        *) echo "configure_syslog_server.sh: unknown option '$1'" >&2; exit 1 ;;
    esac
    shift
done
[ -n "$address" ] || { echo "configure_syslog_server.sh: no server given" >&2; exit 1; }
printf 'serveraddr=%s\nserverport=%s\nipv6=%s\nbsd=%s\n' "$address" "$port" "$ipv6" "$bsd" > "$conf" || exit 1
if [ -n "$rule" ]; then
    echo "rule=$rule" >> "$conf"
fi
