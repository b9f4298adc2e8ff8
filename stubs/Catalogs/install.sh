#!/bin/sh
# Sample installer of the local catalog: prints and records the arguments it got.
echo "install.sh 1.0.0 started with: $*"
echo "$*" > "$0.args"
