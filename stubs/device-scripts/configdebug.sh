#!/bin/sh
# Stand-in for the device's configdebug.sh (a script of the device's system, not here), put in
# /usr/local/bin by runs and tests inside their own mount namespace only.
# Usage: configdebug.sh [options...]. It records the debug options given, as one line, in
# /rw/config/debugcontrol (none: an empty line, no debug option).
mkdir -p /rw/config && echo "$*" > /rw/config/debugcontrol
