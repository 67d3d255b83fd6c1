#!/bin/sh
# Stand-in for the device's get-usb-drive-device.sh (a script of the device's system, not here), put in
# /usr/local/bin by runs and tests inside their own mount namespace only.
# Usage: get-usb-drive-device.sh <serial>. It prints the block device of the USB drive with that serial number, or
# fails when there is none. There is no USB drive here: the drive with serial number S is the disk image
# $USB_DRIVES_STANDIN/S.img (USB_DRIVES_STANDIN names a folder, in the program's environment), which mount mounts
# as root through a loop device.
image=$USB_DRIVES_STANDIN/$1.img
if [ -z "$USB_DRIVES_STANDIN" ] || [ -z "$1" ] || [ ! -f "$image" ]; then
    echo "get-usb-drive-device.sh: no USB drive with serial number '$1'" >&2
    exit 1
fi
echo "$image"
