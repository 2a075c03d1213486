#!/usr/bin/env bash
# Starts the program here: the stand-ins from stubs/ on 127.0.0.1 (the advert service and SQL
# Server, which first creates the tables of a .sql file), a config beside the program that points
# its settings at them, then the program under Mono (under Xvfb where there is no display).
# The stand-ins stop when the program exits.
# Usage: bash start.sh [tables.sql]   (default: stubs/example.sql)
set -eu
cd "$(dirname "$0")"
TABLES=$(realpath "${1:-stubs/example.sql}")
ADVERT_PORT=${ADVERT_PORT:-62131}
SQL_PORT=${SQL_PORT:-14330}
OUT=src/AutoStoredProcCreator/bin/Release/net48

dotnet build src/AutoStoredProcCreator -c Release -nologo -v q
python3 stubs/advert_service.py "$ADVERT_PORT" & ADVERT=$!
python3 stubs/sql_server.py "$SQL_PORT" "$TABLES" & SQL=$!
trap 'kill $ADVERT $SQL 2>/dev/null' EXIT
for port in "$ADVERT_PORT" "$SQL_PORT"; do
    for i in $(seq 50); do
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
        [ "$i" -lt 50 ] || { echo "a stand-in did not start on port $port" >&2; exit 1; }
        sleep 0.2
    done
done

cat > "$OUT/Auto_Stored_Proc_Creator.exe.config" <<CONFIG
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <appSettings>
    <add key="dbconn" value="server=127.0.0.1,$SQL_PORT;database=Example;uid=sa;pwd=stand-in;max pool size=2000;Connect Timeout=30" />
    <add key="ping_host_1" value="127.0.0.1" />
    <add key="ping_host_2" value="127.0.0.1" />
    <add key="advert_service_url" value="http://127.0.0.1:$ADVERT_PORT/" />
  </appSettings>
</configuration>
CONFIG

if [ -n "${DISPLAY:-}" ]; then
    mono "$OUT/Auto_Stored_Proc_Creator.exe"
else
    xvfb-run -a -s "-screen 0 1024x800x24" mono "$OUT/Auto_Stored_Proc_Creator.exe"
fi
