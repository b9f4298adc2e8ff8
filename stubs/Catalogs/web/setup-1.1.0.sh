#!/bin/sh
# Sample package of the web catalog: prints and records the arguments it got.
echo "setup-1.1.0.sh started with: $*"
echo "$*" > "$0.args"
