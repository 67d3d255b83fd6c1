#!/bin/sh
# Stand-in for the device's clean_logs.sh (a script of the device's system, not here), put in
# /usr/local/bin by runs and tests inside their own mount namespace only.
# Usage: clean_logs.sh delete_all|delete_expired. It deletes the log files under /rw/log and the packages
# under /usr/share/apache2/htdocs/files/logs and .../files/audits: all of them, or those older than 30 days.
case "$1" in
    delete_all) age= ;;
    delete_expired) age="-mtime +30" ;;
    *) echo "clean_logs.sh: unknown criteria '$1'" >&2; exit 1 ;;
esac
for folder in /rw/log /usr/share/apache2/htdocs/files/logs /usr/share/apache2/htdocs/files/audits; do
    if [ -d "$folder" ]; then
        find "$folder" -type f $age -delete || exit 1
    fi
done
