#!/bin/bash
# Stands in for IIS: stubs/webhost.sh start|stop runs nginx + fastcgi-mono-server4 for the site (001_ECSyncBSUI,
# http://127.0.0.1:8088/) and the shop/licence-server stand-ins (stubs/shop, http://127.0.0.1:810/). Pids and logs in run/.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/run
export MONO_IOMAP=all

stop() {
    for p in nginx fcgi-site fcgi-shop; do
        if [ -f "$RUN/$p.pid" ]; then kill "$(cat "$RUN/$p.pid")" 2>/dev/null; rm -f "$RUN/$p.pid"; fi
    done
    rm -f "$RUN/site.sock" "$RUN/shop.sock"
}

fcgi() { # name webroot
    rm -f "$RUN/$1.sock"
    nohup fastcgi-mono-server4 /applications=/:"$2" /socket=unix:"$RUN/$1.sock" /printlog=true \
        >"$RUN/fcgi-$1.log" 2>&1 &
    echo $! >"$RUN/fcgi-$1.pid"
}

case "$1" in
start)
    stop
    mkdir -p "$RUN" "$ROOT/001_ECSyncBSUI/Log" "$ROOT/001_ECSyncBSUI/App_Data" "$ROOT/stubs/shop/App_Data"
    fcgi site "$ROOT/001_ECSyncBSUI"
    fcgi shop "$ROOT/stubs/shop"
    for i in $(seq 50); do [ -S "$RUN/site.sock" ] && [ -S "$RUN/shop.sock" ] && break; sleep 0.2; done
    chmod 666 "$RUN"/*.sock 2>/dev/null
    sed "s|@RUN@|$RUN|g" "$ROOT/stubs/nginx.conf.in" >"$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" -p "$RUN" || exit 1
    echo "site http://127.0.0.1:8088/  shop http://127.0.0.1:810/  (logs in $RUN)"
    ;;
stop) stop ;;
*) echo "usage: $0 start|stop"; exit 2 ;;
esac
