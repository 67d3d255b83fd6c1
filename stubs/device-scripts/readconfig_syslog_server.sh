#!/bin/sh
# Stand-in for the device's readconfig_syslog_server.sh (a script of the device's system, not here), put in
# /usr/local/bin by runs and tests inside their own mount namespace only. It prints the remote syslog server
# settings that configure_syslog_server.sh wrote to /rw/config/syslog-ng/server.conf (nothing when disabled).
conf=/rw/config/syslog-ng/server.conf
if [ -f "$conf" ]; then
    cat "$conf" || exit 1
fi
