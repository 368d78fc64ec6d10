#!/usr/bin/env bash
# Installs and starts what the tests and the example need, and can be run again at any time:
# Debian's libmediainfo0v5 (for stubs/MediaInfo.DotNetWrapper) and rabbitmq-server with the
# virtual host /squared open to guest, then the stand-ins in stubs/EsbServices for the directory,
# resource-group and big-data services, which are (re)started in the background.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
dpkg -s libmediainfo0v5 >/dev/null 2>&1 || missing="$missing libmediainfo0v5"
command -v rabbitmq-server >/dev/null 2>&1 || missing="$missing rabbitmq-server"
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

rabbitmqctl -q status >/dev/null 2>&1 || rabbitmq-server -detached
# await_startup gives up at once while the new node is not yet reachable, so it is asked again.
for i in $(seq 1 60); do
  rabbitmqctl -q await_startup >/dev/null 2>&1 && break
  sleep 1
done
rabbitmqctl -q await_startup
rabbitmqctl -q list_vhosts | grep -qx /squared || rabbitmqctl -q add_vhost /squared
rabbitmqctl -q set_permissions -p /squared guest ".*" ".*" ".*"

dotnet build EsbServices -v q -nologo -clp:ErrorsOnly

# Counts the stand-ins' queues on the broker: each stand-in answers once its queue is there.
queues() {
  rabbitmqctl -q list_queues -p /squared name \
    | grep -cxE 'directoryService|resourceGroupService1_controlQ|bigDataService1_controlQ' || true
}
# Waits up to a minute for the count to be $1.
await_queues() {
  for i in $(seq 1 60); do
    [ "$(queues)" = "$1" ] && return 0
    sleep 1
  done
  echo "stand-ins did not reach $1 queues: see /tmp/melrelio/*.log" >&2
  return 1
}
# In the background with all its output in its log, so that nothing holds this script's output.
start() {
  (cd EsbServices && exec nohup dotnet bin/Debug/net10.0/EsbServices.dll "$1" services.json) \
    >"/tmp/melrelio/$1.log" 2>&1 </dev/null &
}

pkill -f "EsbServices.dll (directory|resourcegroup|bigdata)" || true
await_queues 0
mkdir -p /tmp/melrelio
# The directory first: the providers ask it for the protocol version as they connect.
start directory
await_queues 1
start resourcegroup
start bigdata
await_queues 3
echo "broker and stand-ins are up"
