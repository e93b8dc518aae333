#!/usr/bin/env bash
# Runs the campus app in a network namespace with only loopback (the device offline), sends a
# complaint, and brings a network interface up a few seconds later. Args: GoogleServices.dll
# FormsHost.dll data-folder port.
ip link set lo up
dotnet "$1" "$4" > /dev/null 2>&1 &
server=$!
sleep 3
( sleep 6; ip link add veth0 type veth peer name veth1; ip link set veth0 up; ip link set veth1 up ) &
{ printf 'tap 2\nmenu\nselect 1 3\ntap 1\ntype 2 Cold\ntype 3 Dinner\npick 4 Mess\npick 5 Other\ntap 1\ntap 1\nanswer Send all\n'; sleep 16; printf 'show\n'; } \
  | dotnet "$2" --server "http://127.0.0.1:$4" --data "$3"
kill $server
