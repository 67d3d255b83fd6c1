#!/bin/sh
# Lays the device's own folders over the machine's, inside the caller's mount namespace, which must be one of its own
# (unshare -m): the machine's folders stay as they are. As on the device:
# - /usr/local/bin: the device's scripts (their stand-ins, stubs/device-scripts);
# - the web folder, fresh, under the two names the programs use: /usr/share/apache2/htdocs and /usr/share/nginx/htdocs
#   (log packages are written to its files/, and listed and served from there);
# - /usr/local/QUALETRO: the default monitor preview image a transmitter shows in privacy mode (a blank placeholder).
set -eu
root=$(cd "$(dirname "$0")" && pwd)
mkdir -p /usr/share/apache2 /usr/share/nginx /usr/local/QUALETRO
mount --bind "$root/stubs/device-scripts" /usr/local/bin
mount --bind "$root/Solnerel.Tx/QUALETRO" /usr/local/QUALETRO
mount -t tmpfs none /usr/share/apache2 && mkdir -p /usr/share/apache2/htdocs/files
mount --bind /usr/share/apache2 /usr/share/nginx
