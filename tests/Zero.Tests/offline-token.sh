#!/usr/bin/env bash
# Starts the campus app as a guest in a network namespace with only loopback (the device offline),
# then again once a network interface is up, with the same push token. Args: GoogleServices.dll
# FormsHost.dll data-folder port token. Prints what the server receives.
ip link set lo up
dotnet "$1" "$4" &
server=$!
sleep 3
printf 'tap 2\n' | dotnet "$2" --server "http://127.0.0.1:$4" --data "$3" --token "$5" > /dev/null
ip link add veth0 type veth peer name veth1; ip link set veth0 up; ip link set veth1 up
printf 'show\n' | dotnet "$2" --server "http://127.0.0.1:$4" --data "$3" --token "$5" > /dev/null
kill $server
