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
rabbitmqctl -q await_startup
rabbitmqctl -q list_vhosts | grep -qx /squared || rabbitmqctl -q add_vhost /squared
rabbitmqctl -q set_permissions -p /squared guest ".*" ".*" ".*"

dotnet build EsbServices -v q -nologo
pkill -f "EsbServices.dll (directory|resourcegroup|bigdata)" || true
mkdir -p /tmp/melrelio
for service in directory resourcegroup bigdata; do
  (cd EsbServices && nohup dotnet bin/Debug/net10.0/EsbServices.dll "$service" services.json \
    >"/tmp/melrelio/$service.log" 2>&1 &)
done

# The stand-ins answer once their queues are on the broker.
for i in $(seq 1 60); do
  queues=$(rabbitmqctl -q list_queues -p /squared name)
  if grep -qx directoryService <<<"$queues" \
    && grep -qx resourceGroupService1_controlQ <<<"$queues" \
    && grep -qx bigDataService1_controlQ <<<"$queues"; then
    echo "broker and stand-ins are up"
    exit 0
  fi
  sleep 1
done
echo "stand-ins did not start: see /tmp/melrelio/*.log" >&2
exit 1
