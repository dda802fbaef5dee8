#!/usr/bin/env bash
# Builds and starts the program on 127.0.0.1 with what it needs (see README):
#   ./run.sh start   Redis, the stand-ins of stubs/, and the host (nginx + fastcgi-mono-server4) on :8080
#   ./run.sh stop    stops what start started
#   ./run.sh test    start, then the tests under tests/
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
STATE=/tmp/wxwebapi
APP_PORT=8080
# The code expects a Chinese Windows server: GB2312 as Encoding.Default, and its date format.
# Mono's thread pool starts at one thread per CPU; requests that block on Redis would starve the Redis
# client's own writes of threads, so the host gets 16 per CPU from the start.
HOSTENV="LANG=zh_CN.GB2312 LC_ALL=zh_CN.GB2312 MONO_IOMAP=all MONO_THREADS_PER_CPU=16"

build() {
  export DOTNET_CLI_UI_LANGUAGE=en
  dotnet build "$ROOT/src/wxWebAPI.csproj" -c Release -nologo -v q
  for s in SqlServer Platform; do
    dotnet build "$ROOT/stubs/$s" -c Release -nologo -v q -o "$STATE/$s"
  done
}

wait_port() {
  for i in $(seq 1 120); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done
  echo "port $1 did not open" >&2; return 1
}

start() {
  mkdir -p "$STATE"
  build
  redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save '' --appendonly no --pidfile "$STATE/redis.pid" --logfile "$STATE/redis.log"
  if [ -f "$STATE/SqlServer/SqlServer.dll" ]; then
    nohup dotnet "$STATE/SqlServer/SqlServer.dll" --port 14330 --schema "$ROOT/src/App_Data/schema.sql" > "$STATE/sqlserver.log" 2>&1 &
    echo $! > "$STATE/sqlserver.pid"; wait_port 14330
  fi
  if [ -f "$STATE/Platform/Platform.dll" ]; then
    nohup dotnet "$STATE/Platform/Platform.dll" --urls http://127.0.0.1:8090 > "$STATE/platform.log" 2>&1 &
    echo $! > "$STATE/platform.pid"; wait_port 8090
  fi
  nohup env $HOSTENV fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 > "$STATE/fastcgi.log" 2>&1 &
  echo $! > "$STATE/fastcgi.pid"
  cat > "$STATE/nginx.conf" <<CONF
pid $STATE/nginx.pid;
error_log $STATE/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $STATE/nginx-body;
  server {
    listen 127.0.0.1:$APP_PORT;
    root $ROOT/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
  nginx -c "$STATE/nginx.conf"
  wait_port 9000; wait_port $APP_PORT
  echo "serving on http://127.0.0.1:$APP_PORT/api/"
}

stop() {
  for p in nginx fastcgi platform sqlserver redis; do
    [ -f "$STATE/$p.pid" ] && kill "$(cat "$STATE/$p.pid")" 2>/dev/null || true
    rm -f "$STATE/$p.pid"
  done
}

case "${1:-start}" in
  start) start ;;
  stop) stop ;;
  test) stop; start; trap stop EXIT; DOTNET_CLI_UI_LANGUAGE=en dotnet test "$ROOT/tests" -nologo ;;
esac
