#!/usr/bin/env bash
# Builds GridHelper into example/bin and serves the example page with Mono's ASP.NET
# (fastcgi-mono-server4) behind nginx on 127.0.0.1. Prints the page's URL once both listen, then runs until stopped.
# Usage: bash example/start.sh [port]   (default 8080; Mono listens on port + 1)
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD port=${1:-8080}
fcgi=$((port + 1)) run=$(mktemp -d)
trap 'exit' INT TERM
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
dotnet build src/GridHelper.csproj -nologo -v q >&2
cat > "$run/nginx.conf" <<EOF
daemon off;
user root;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    include /etc/nginx/mime.types;
    access_log off;
    server {
        listen 127.0.0.1:$port;
        root $root/example;
        location = /jquery.min.js { alias $root/node_modules/jquery/dist/jquery.min.js; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
EOF
fastcgi-mono-server4 /applications=/:"$root/example" /socket=tcp:127.0.0.1:$fcgi >&2 &
mono=$!
nginx -c "$run/nginx.conf" &
web=$!
until (: < /dev/tcp/127.0.0.1/$fcgi && : < /dev/tcp/127.0.0.1/$port) 2>/dev/null; do
    kill -0 $mono $web 2>/dev/null || exit 1
    sleep 0.2
done
echo "http://127.0.0.1:$port/Default.aspx"
wait
