#!/bin/sh
# Stand-in for the device's compress_logs.sh (a script of the device's system, not here), put in
# /usr/local/bin by runs and tests inside their own mount namespace only.
# Usage: compress_logs.sh logs|public_logs|audits [password]. It packs the device's log folder (/rw/log, its
# audit/ folder aside; audits: /rw/log/audit) with tar and gzip into the web folder where the programs look
# for the package (/usr/share/apache2/htdocs/files/logs; audits: .../files/audits), encrypts it with the
# password when one is given (openssl, AES-256), and prints the package's file name. Without a password it also
# leaves the logs zipped in /tmp/zip/logs (audits: /tmp/zip/audits), alone there, as the device's script does for
# the OSD's Get logs, which copies that folder's *.zip to a USB drive.
case "$1" in
    logs|public_logs) folder=logs source=/rw/log ;;
    audits) folder=audits source=/rw/log/audit ;;
    *) echo "compress_logs.sh: unknown log type '$1'" >&2; exit 1 ;;
esac
files=/usr/share/apache2/htdocs/files/$folder
name=$1_$(date +%Y%m%d_%H%M%S).tar.gz
mkdir -p "$source" "$files" || exit 1
if [ -n "$2" ]; then
    name=$name.enc
    tar -czf - -C "$source" --exclude=./audit . |
        PACKAGE_PASSWORD=$2 openssl enc -aes-256-cbc -pbkdf2 -pass env:PACKAGE_PASSWORD -out "$files/$name" || exit 1
else
    tar -czf "$files/$name" -C "$source" --exclude=./audit . || exit 1
    rm -rf "/tmp/zip/$folder" && mkdir -p "/tmp/zip/$folder" && cd "$source/.." &&
        zip -qr "/tmp/zip/$folder/${name%.tar.gz}.zip" "${source##*/}" -x log/audit\* || exit 1
fi
echo "$name"
